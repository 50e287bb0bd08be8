/*
 * Sets the referenced animator's playback speed back to 1 whenever ResetSpeed is called, for
 * example from an animation event.
 */
using UnityEngine;

public class PlayerAnimationEvents : MonoBehaviour
{
    public Animator animator;

    public void ResetSpeed()
    {
        animator.speed = 1f;
    }
}
