/*
 * An obstacle set with a public Reset that restores every obstacle body as OnSpawnTrigger does. It
 * re-enables the renderer, resets EnemyAI, returns the body to the origin as kinematic with
 * collisions on and clears the knocked flag.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class Stone : ObstacleSet
{
    public void Reset()
    {
        foreach (Rigidbody obj in this.ObstacleContainer)
        {
            if (obj.GetComponentInChildren<SkinnedMeshRenderer>() != null)
            {
                obj.GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
            }

            if (obj.GetComponentInChildren<EnemyAI>() != null)
            {
                obj.GetComponentInChildren<EnemyAI>().Reset();
            }

            obj.transform.localPosition = Vector3.zero;
            obj.detectCollisions = true;
            obj.isKinematic = true;

            obj.transform.GetComponent<Animator>().SetBool("knocked", false);
        }
    }
}
