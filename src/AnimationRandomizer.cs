/*
 * Sets a random animation variant on this object's Animator.
 */
using UnityEngine;

public class AnimationRandomizer : MonoBehaviour
{
    Animator animator;
    Coroutine randomizer;

    public void SelectRandomAnimation()
    {
        // The integer overload excludes its upper bound, so selection is 1, 2 or 3.
        int selection = Random.Range(1, 4);
        gameObject.GetComponent<Animator>().SetInteger("selection", selection);
    }
}
