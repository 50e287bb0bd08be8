/*
 * Marks a pickup with its power-up type and duration, and recycles it once it falls more than 100
 * units behind the main camera. Recycling deactivates the pickup and asks the PowerUpManager found
 * at Start for a replacement. Once that manager's level has ended, pickups are no longer recycled.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class PowerUp : MonoBehaviour
{
    private PowerUpManager owner;
    public Variables.PowerUpType powerUpType;
    public ObscuredFloat duration;


    // Use this for initialization
    void Start ()
    {
        owner = FindObjectOfType<PowerUpManager>();
    }

    void FixedUpdate ()
    {
        if(owner.getEndLevel() == false)
        {
            if (transform.position.z - Camera.main.transform.position.z < -100)
            {
                PowerUpDisable();
            }
        }
    }

    public void PowerUpDisable()
    {
        this.gameObject.SetActive(false);
        owner.SpawnPowerUp();
    }
}
