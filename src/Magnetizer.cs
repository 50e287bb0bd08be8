/*
 * Pulls coins that enter its trigger toward the target, except while the player's base animation
 * layer is in the deadblend state.
 */
using UnityEngine;

public class Magnetizer : MonoBehaviour
{
    public Transform target;
    public Animator playerAnimator;

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.tag == "Coin")
            if (!playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("deadblend"))
                collider.GetComponent<CoinTrigger>().Magnetize(this.target);
    }
}
