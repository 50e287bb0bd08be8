/*
 * Kicks a held football toward the goal with physics, then has the main camera chase the ball
 * until it nears the goal, where the goal UI, fireworks and goal sound are switched on once.
 */
using UnityEngine;

public class Goal : MonoBehaviour
{
    public Animator Goalscoring;
    public Animator PlayerAnimator;
    public Transform Football;
    public Transform GoalTransform;
    public Vector3 Offset;
    public GameObject GoalUI;
    public GameObject Fireworks;

    public float KickStrength;

    bool follow;

    Vector3 velocity;

    public void DoScoringAnimation() {
        Football.SetParent(null);
        Football.GetComponent<Rigidbody>().detectCollisions = true;
        Football.GetComponent<Rigidbody>().isKinematic = false;
        // The direction to the goal is tilted up by 0.1 before scaling and is not renormalised, so
        // the ball lifts slightly as it flies.
        Football.GetComponent<Rigidbody>().AddForce(((GoalTransform.position - Football.position).normalized + Vector3.up * 0.1f) * KickStrength, ForceMode.Impulse);
        Football.GetComponent<Rigidbody>().AddTorque((GoalTransform.position - Football.position).normalized * KickStrength);

        // Update only moves the camera and checks for the goal while this is set.
        follow = true;
    }

    void Update()
    {
        if (follow) {
            Camera.main.transform.position = Vector3.SmoothDamp(
                Camera.main.transform.position, 
                Football.position + Offset * 2.5f, 
                ref velocity, 0.25f);
            // The goal counts once the ball's z passes one unit short of the goal's z, e.g. a goal
            // at z 50 fires past 49; clearing follow stops the camera and keeps this from firing
            // again.
            if (Football.position.z > GoalTransform.position.z - 1) {
                GoalUI.SetActive(true);
                Fireworks.SetActive(true);
                SFXManager.instance.PlaySound(Variables.SoundEffects.GOALSCORE);
                follow = false;
            }
        } 
    }

}
