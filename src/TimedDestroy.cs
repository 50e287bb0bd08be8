/*
 * Destroys its own GameObject DestroyTimer seconds after Start; WaitForSeconds counts scaled time,
 * so a timeScale of 0 holds it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimedDestroy : MonoBehaviour
{
    public float DestroyTimer;

    void Start()
    {
        StartCoroutine(DestroyRoutine());
    }

    IEnumerator DestroyRoutine()
    {
        yield return new WaitForSeconds(DestroyTimer);

        Destroy(gameObject);
    }
}
