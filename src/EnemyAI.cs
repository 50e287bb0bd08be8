/*
 * Drives a chasing enemy through a state machine that advances once per physics step. It stays
 * idle until the target is within 200 units, then turns toward it and moves at speed 80, and at
 * 150 units it starts a tackle in which it no longer steers. The tackle ends when the enemy is
 * more than 50 units behind the target on z, where it stops and turns kinematic. Entering a
 * trigger named "Impaler" knocks it away with a clamped impulse, hides its mesh after 0.35 seconds
 * and leaves a twinkle effect under the main camera. Reset restores the physics, animator flags
 * and pose so the same object can run again.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class EnemyAI : MonoBehaviour
{
    /// <summary>
    /// KNOCKED has no per-step behaviour; within this class only Reset moves the enemy out of it.
    /// </summary>
    private enum EnemyState
    {
        IDLE,
        TRACKING,
        TACKLING,
        PAUSED,
        KNOCKED,
    }

    public Animator AttachedAnimator;
    public Rigidbody AttachedRigidbody;
    private Transform trackTarget;
    private Vector3 direction;
    /// <summary>
    /// Velocity captured when the tackle begins; OnCollisionEnter reapplies it on player contact.
    /// </summary>
    private Vector3 tacklingVelocity;
    /// <summary>
    /// Guards Impale against re-entry; it is cleared one frame after the impulse, so it only blocks
    /// repeats within that frame.
    /// </summary>
    private bool impaled = false;
    public GameObject twinkle;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat runspeedMultiplier;
    private EnemyState CurrentEnemyState = EnemyState.IDLE;

    // Use this for initialization
    private void Start()
    {
        // Takes the first ControlCenter found; with none in the scene this line throws.
        trackTarget = FindObjectOfType<ControlCenter>().AttachedRigidbody.transform;
    }

    private void FixedUpdate()
    {
        switch (CurrentEnemyState)
        {
            case EnemyState.IDLE:
                // The 200-unit threshold is wider than the 150-unit tackle threshold, so an
                // approaching enemy tracks before it tackles.
                if (Vector3.Distance(trackTarget.position, transform.position) < 200)
                {
                    AttachedAnimator.SetBool("reset", false);
                    AttachedAnimator.SetBool("track", true);
                    CurrentEnemyState = EnemyState.TRACKING;
                }
                break;
            case EnemyState.TRACKING:
                direction = trackTarget.position - transform.position;
                AttachedRigidbody.transform.rotation = Quaternion.LookRotation(direction);
                // Speed is fixed regardless of distance: a target 100 units ahead on z gives a
                // velocity of (0, 0, 80).
                AttachedRigidbody.velocity = direction.normalized * 80;
                if (Vector3.Distance(trackTarget.position, transform.position)
                    < 150)
                {
                    CurrentEnemyState = EnemyState.TACKLING;
                    AttachedAnimator.SetBool("tackle", true);
                    // From here on velocity is no longer set each step, so the rigidbody carries
                    // this motion under physics.
                    tacklingVelocity = AttachedRigidbody.velocity;
                }
                break;
            case EnemyState.TACKLING:
                // Example: enemy z 940, target z 1000 gives -60 < -50, so it stops; being
                // kinematic keeps it still until Reset clears that.
                if (transform.position.z - trackTarget.position.z < -50)
                {
                    CurrentEnemyState = EnemyState.IDLE;
                    AttachedRigidbody.velocity = Vector3.zero;
                    AttachedRigidbody.isKinematic = true;
                }
                break;
            case EnemyState.KNOCKED:
                break;
        }
    }

    public void Reset()
    {
        // Puts the enemy back in IDLE at its parent's origin, turned 180 degrees about y. It sets
        // "reset" so the animator can return to rest, and that flag is cleared again when tracking
        // starts. The rigidbody gets back the collisions, rotation and movement it lost in a knock
        // or tackle, with the y-position freeze that replaces the None set on impact. The mesh
        // that Impale hid is shown again.
        CurrentEnemyState = EnemyState.IDLE;
        transform.localPosition = Vector3.zero;
        AttachedAnimator.SetBool("reset", true);
        AttachedAnimator.SetBool("track", false);
        AttachedAnimator.SetBool("tackle", false);
        AttachedAnimator.SetBool("knocked", false);
        AttachedRigidbody.velocity = Vector3.zero;
        AttachedRigidbody.isKinematic = false;
        AttachedRigidbody.freezeRotation = false;
        AttachedRigidbody.detectCollisions = true;
        AttachedRigidbody.constraints = RigidbodyConstraints.FreezePositionY;
        AttachedRigidbody.GetComponentInChildren<SkinnedMeshRenderer>()
            .enabled = true;
        transform.rotation = Quaternion.Euler(Vector3.up * 180);
    }

    private void OnTriggerEnter(Collider collider)
    {
        // Matches by exact object name, not tag.
        if (collider.name.Equals("Impaler"))
        {
            CurrentEnemyState = EnemyState.KNOCKED;
            AttachedAnimator.SetBool("knocked", true);
            // Collisions are turned off so the launched body meets nothing more, and the
            // constraints are cleared so the impulse can lift it off the ground.
            AttachedRigidbody.detectCollisions = false;
            AttachedRigidbody.velocity = Vector3.zero;
            AttachedRigidbody.constraints = RigidbodyConstraints.None;
            StartCoroutine(Impale(collider.transform));
            CheckImpaler();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // On player contact, locks rotation and restores the tackle velocity so the enemy carries
        // on past, then stops detecting further collisions.
        if (collision.collider.CompareTag("Player"))
        {
            AttachedRigidbody.freezeRotation = true;
            AttachedRigidbody.velocity = tacklingVelocity;
            AttachedRigidbody.detectCollisions = false;
        }
    }

    /// <summary>
    /// Calls ToggleShield(false) on the ControlCenter unless its BoostEffect object is active.
    /// </summary>
    private void CheckImpaler()
    {
        var controlCenter = FindObjectOfType<ControlCenter>();
        if (!controlCenter.BoostEffect.activeSelf)
        {
            controlCenter.ToggleShield(false);
        }
    }

    /// <summary>
    /// The impulse points from the impaler to the enemy, scaled by the impaler's forceStrength.
    /// Example: strength 3000 along (0.6, 0, 0.8) gives (1800, 0, 2400), which becomes (200, 750,
    /// 2400) after x is clamped and y is set to a quarter of the strength. The z floor of 1000
    /// pushes it forward even when the impaler is ahead.
    /// </summary>
    private IEnumerator Impale(Transform impaler)
    {
        if (!impaled)
        {
            impaled = true;
            SFXManager.instance.PlaySound(Variables.SoundEffects.ENEMY_FLY);
            var thrustVector = (AttachedRigidbody.transform.position
                                - impaler.position).normalized
                               * impaler.GetComponent<Impaler>().forceStrength;
            thrustVector.x = Mathf.Clamp(thrustVector.x, -200, 200);
            thrustVector.y = .25f * impaler.GetComponent<Impaler>().forceStrength;
            thrustVector.z = Mathf.Clamp(thrustVector.z, 1000, 5000);
            AttachedAnimator.SetBool("knocked", true);

            AttachedRigidbody.AddForce(thrustVector, ForceMode.Impulse);
            yield return null;
            impaled = false;
            yield return new WaitForSeconds(.35f);
            // Checked first because the renderer is looked up among children and may be absent.
            if (AttachedRigidbody.GetComponentInChildren<SkinnedMeshRenderer>()
                != null)
            {
                AttachedRigidbody.GetComponentInChildren<SkinnedMeshRenderer>()
                    .enabled = false;
            }
            SpawnTwinkle(AttachedRigidbody.transform.position);
        }
        yield return null;
    }

    private void SpawnTwinkle(Vector3 spawnPosition)
    {
        // Parented to the main camera so the effect follows the view once placed at the enemy's
        // last position.
        var instance = Instantiate(twinkle, Vector3.zero, Quaternion.identity);
        instance.transform.SetParent(Camera.main.transform);
        instance.transform.position = Camera.main.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(spawnPosition));
    }
}
