using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using UnityEngine;

public class Impaler : MonoBehaviour
{
    public GameObject twinkle;
    public GameObject rockcrush;
    public float forceStrength;

    bool impaling;

    public bool vibrate;

    private void OnTriggerEnter(Collider collider) {
        switch (collider.tag)
        {
            case "ObstacleSweeper":
                collider.attachedRigidbody.detectCollisions = false;
                StartCoroutine(Impale(collider.attachedRigidbody));
                SFXManager.instance.PlaySound(Variables.SoundEffects.ENEMY_FLY);
                if (vibrate)
                {
#if UNITY_IOS || UNITY_ANDROID
                    Handheld.Vibrate();
#endif
                }
                CheckImpaler();
                break;
            case "ObstacleSweeperStone":
                collider.attachedRigidbody.detectCollisions = false;
                SFXManager.instance.PlaySound(Variables.SoundEffects.ROCK_CRUSH);
                collider.attachedRigidbody.transform.GetComponent<Animator>().SetBool("knocked", true);
                collider.attachedRigidbody.transform.GetComponentInChildren<ParticleSystem>().Emit(1);
                if (vibrate)
                {
#if UNITY_IOS || UNITY_ANDROID
                    Handheld.Vibrate();
#endif
                }
                CheckImpaler();
                break;
            default:
                break;
        }
        
    }

    void CheckImpaler() {
        ControlCenter controlCenter = FindObjectOfType<ControlCenter>();
        if (!controlCenter.BoostEffect.activeSelf)
            controlCenter.ToggleShield(false);
    }

    IEnumerator Impale(Rigidbody rigidbody)
    {
        if (!impaling && rigidbody.velocity == Vector3.zero)
        {
            impaling = true;
            Vector3 thrustVector = (rigidbody.transform.position - transform.position).normalized * forceStrength;
            thrustVector.x = Mathf.Clamp(thrustVector.x, -200, 200);
            thrustVector.y = 0.25f * forceStrength;
            thrustVector.z = Mathf.Clamp(thrustVector.z, 1000, 5000);
            rigidbody.isKinematic = false;
            rigidbody.transform.GetComponent<Animator>().SetBool("knocked", true);
            rigidbody.AddForce(thrustVector, ForceMode.VelocityChange);
            yield return null;
            impaling = false;
            float timeout = Time.realtimeSinceStartup + 0.3f;
            while (Time.realtimeSinceStartup < timeout)
                yield return null;
            SpawnTwinkle(rigidbody.transform.position);
        }
        yield return null;
    }

    void SpawnTwinkle(Vector3 spawnPosition) {
        GameObject twinkleInstance = Instantiate(twinkle, Vector3.zero, Quaternion.identity);
        twinkleInstance.transform.SetParent(Camera.main.transform);
        twinkleInstance.transform.position = Camera.main.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(spawnPosition));
    }
}
