/*
 * Keeps this object on the y = 0 plane directly in line with a target each frame, and restarts its
 * follow loop whenever a new target is assigned.
 */
using System.Collections;
using UnityEngine;

public class HorizontalTracker : MonoBehaviour
{
    public Transform target;

    Vector3 velocity;

    void Start()
    {
        if (target != null) {
            StartCoroutine(UpdateRoutine());
        }
    }

    public void AssignTarget(Transform _target) {
        // Stopping first ensures only one loop writes the position.
        StopAllCoroutines();
        target = _target;

        if (target != null) {
            StartCoroutine(UpdateRoutine());
        }
    }

    IEnumerator UpdateRoutine() {
        while (true) {
            // Drops the height, so a target at (3, 5, 7) puts this object at (3, 0, 7).
            transform.position = target.position - Vector3.up * target.position.y;
            yield return null;
        }
    }
}
