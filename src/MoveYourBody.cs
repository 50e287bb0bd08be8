/*
 * Each frame moves this object's local position 10% of the way toward the target's x-y offset from
 * origin, with z held at zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveYourBody : MonoBehaviour
{
    public Transform origin;
    public Transform target;

    private void Update() {
        Vector3 v = new Vector3(target.localPosition.x - origin.localPosition.x, target.localPosition.y - origin.localPosition.y, 0);
        transform.localPosition = Vector3.Lerp(transform.localPosition, v, .1f);
        
    }
}
