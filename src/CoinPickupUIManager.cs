/*
 * Shows a coin icon flying to target on each pickup. It reuses the first inactive child left by an
 * earlier animation, or instantiates coinUIPrefab under this object when every child is active.
 */
using UnityEngine;

public class CoinPickupUIManager : MonoBehaviour
{
    public Transform target;
    public GameObject coinUIPrefab;
    GameObject toSpawn;

    Vector3 spawnPosition = new Vector3(0, -200, 0);

    public void Pickup()
    {
        toSpawn = null;
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf)
            {
                continue;
            }
            child.gameObject.SetActive(true);
            toSpawn = child.gameObject;
            break;
        }

        if(toSpawn == null)
        {
            toSpawn = Instantiate(coinUIPrefab, Vector3.zero, Quaternion.identity);
            toSpawn.transform.SetParent(transform);
        }
        // The scale is reset because CoinUI shrinks each coin to zero scale before hiding it.
        // Every coin then starts from local (0, -200, 0).
        toSpawn.transform.localScale = Vector3.one;
        toSpawn.transform.localPosition = spawnPosition;
        toSpawn.GetComponent<CoinUI>().DoAnimate(target.position);
    }
}
