/*
 * Spawns one road piece as a child at start, shifted 200 units back along the parent's local Z
 * axis.
 */
using UnityEngine;

public class Road : MonoBehaviour
{
    public GameObject RoadPrefab;

    private void Start()
    {
        GameObject road = Instantiate(RoadPrefab, this.transform.position, Quaternion.identity);
        road.transform.parent = this.transform;
        road.transform.localPosition += Vector3.back * 200f;
    }
}
