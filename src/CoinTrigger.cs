/*
 * Runs a collectible coin that drops a shadow on the ground, can be pulled toward a target, and
 * scores when the player touches it. Start places the shadow at y = 0 below the coin and parents
 * it so it follows the coin. Magnetize stores the target and a fixed step size, and FixedUpdate
 * then moves the coin by that step each physics tick. OnTriggerEnter clears the magnet, hides the
 * coin, adds score through ScoreManager and plays the coin sound.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class CoinTrigger : MonoBehaviour
{
    Transform target;
    Coroutine moveRoutine;
    public ParticleSystem scoreBonus;
    private ScoreManager scoreManagerReference;
    private ObscuredBool move = false;
    private ObscuredFloat magnetspeed;
    public GameObject CoinShadowPrefab;

    void Start()
    {
        scoreManagerReference = FindObjectOfType<ScoreManager>();
        Vector3 shadowPos = transform.position;
        shadowPos.y = 0f;
        var coinShadow = Instantiate(CoinShadowPrefab, shadowPos, Quaternion.identity);
        coinShadow.transform.SetParent(this.transform);
    }
	
	void FixedUpdate ()
    {
		// Movement stops within 1 unit of the target or while the player is dead, and MoveTowards
		// never moves past the target.
		if (target!=null && move && Vector3.Distance(transform.position, target.position) > 1f && !FindObjectOfType<ControlCenter>().isDead())
        {
            transform.position = Vector3.MoveTowards(transform.position, target.position, magnetspeed);
        }
    }

    public void Magnetize (Transform _target)
    {
        target = _target;
        move = true;
        // The speed is taken once, when the magnet starts: an acceleration of 3 gives 15 units per
        // physics step.
        magnetspeed = FindObjectOfType<ControlCenter>().acceleration * 5;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            // A player in the "deadblend" state collects nothing.
            if (!other.attachedRigidbody.transform.GetComponent<ControlCenter>().playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("deadblend"))
            {
                target = null;
                move = false;
                this.gameObject.SetActive(false);
                scoreManagerReference.IncrementScore();
                // IsBonus is true only while the multiplier is doubled, and that choice sets the
                // sound's first argument.
                if (scoreManagerReference.IsBonus())
                {
                    SFXManager.instance.PlayCoinSound(true, false, SFXManager.FadeMode.NOFADE, 0.25f, 0.25f);
                }
                else
                {
                    SFXManager.instance.PlayCoinSound(false, false, SFXManager.FadeMode.NOFADE, 0.25f, 0.25f);
                }
            }

        }
    }
}
