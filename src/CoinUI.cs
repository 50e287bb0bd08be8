/*
 * Moves this coin toward a world point, then shrinks and deactivates it so CoinPickupUIManager can
 * reuse it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoinUI : MonoBehaviour
{
    public Vector3 endPoint;
    public void DoAnimate(Vector3 end)
    {
        endPoint = end;
        StartCoroutine(Animate());
    }
    IEnumerator Animate()
    {
        while(Vector3.Distance(transform.position, endPoint) > 0.001f)
        {
            // Unscaled time keeps the coin moving at 20 units per second even while timeScale
            // pauses the game.
            transform.position = Vector3.MoveTowards(transform.position, endPoint, 20f * Time.unscaledDeltaTime);
            yield return null;
        }

        while(transform.localScale.x > 0f)
        {
            // Each frame subtracts 1 / (200 × frame time). At 0.016 s that is 0.3125, so scale 1
            // falls below zero after four frames.
            transform.localScale -= Vector3.one / (200 * Time.unscaledDeltaTime);
            yield return null;
        }

        gameObject.SetActive(false);
        yield return null;
    }
    
}
