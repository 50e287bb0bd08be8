using System.Collections.Generic;
using UnityEngine;

public class TrafficCone : ObstacleSet
{
    /// <summary>
    /// Local positions and rotations captured once at start, so cones knocked about during play can
    /// be put back before reuse.
    /// </summary>
    private Dictionary<Transform, Vector3> ConeInitialPositions = new Dictionary<Transform, Vector3>();
    private Dictionary<Transform, Quaternion> ConeInitialRotations = new Dictionary<Transform, Quaternion>();

    protected override void ExtendedStart()
    {
        foreach (Rigidbody body in this.transform.GetComponentsInChildren<Rigidbody>())
        {
            ConeInitialPositions[body.transform] = body.transform.localPosition;
            ConeInitialRotations[body.transform] = body.transform.localRotation;
        }
    }

    /// <summary>
    /// Runs before the set is deactivated and returned to the pool.
    /// </summary>
    protected override void OnDespawn()
    {
        foreach (KeyValuePair<Transform, Vector3> pair in ConeInitialPositions)
        {
            pair.Key.localPosition = pair.Value;
            pair.Key.localRotation = ConeInitialRotations[pair.Key];
        }
    }
}
