/*
 * Places power-up pickups along z at a fixed gap. Each pickup's type is chosen by weighted chance
 * from PowerUpList, and inactive pooled instances are reused before new ones are made.
 * InitialSetup builds the drop table, finds the IAP power-up UI manager and places the first
 * pickups, and each PowerUp that falls behind the camera calls SpawnPowerUp again.
 * GetPowerUpDuration gives each power-up's length, and EndLevel hides pickups past a cut-off and
 * stops the recycling.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PowerUpManager : MonoBehaviour
{
    public float PowerupUISize;
    [Serializable]
    public class PowerUpPrefab
    {
        public Variables.PowerUpType powerUpType;
        public GameObject powerUpPrefab;
        /// <summary>
        /// Weight: the type appears this many times in the drop table.
        /// </summary>
        public ObscuredInt dropRate;
        public ObscuredFloat duration;
    }
    public List<PowerUpPrefab> PowerUpList = new List<PowerUpPrefab>();
    private List<Variables.PowerUpType> DropTable = new List<Variables.PowerUpType>();
    /// <summary>
    /// Index into the drop table, rolled for the current spawn.
    /// </summary>
    private ObscuredInt ROLL;

    private ObscuredVector3 _spawnPoint = Vector3.up;

    private ObscuredFloat _powerUpGap;
    private ObscuredFloat _initialSpawn;

    private ObscuredBool endLevel = false;
    private ObscuredInt CURRENTLEVEL;

    private GameObject toSpawn;
    private List<GameObject> PowerUpPool = new List<GameObject>();

    private IAPPowerUpUIManager IAPPowerUpUIManagerReference;


    public ObscuredBool getEndLevel()
    {
        return this.endLevel;
    }

    public void InitialSetup(float gap, float start, int initialspawn)
    {
        _spawnPoint.z = start;
        _powerUpGap = gap;
        _initialSpawn = initialspawn;

        // The table is only appended to here; Setup changes just the gap.
        foreach (PowerUpPrefab prefab in PowerUpList)
        {
            for (int i = 0; i < prefab.dropRate; ++i)
                DropTable.Add(prefab.powerUpType);
        }
        // This reference must be set before durations are requested, since GetPowerUpDuration
        // reads it for BOOST and MAGNETIZE.
        IAPPowerUpUIManagerReference = FindObjectOfType<IAPPowerUpUIManager>();

        for (int i = 0; i < _initialSpawn; ++i)
        {
            SpawnPowerUp();
        }
    }

    public void Setup(float gap)
    {
        _powerUpGap = gap;
    }

    public void SpawnPowerUp()
    {
        ROLL = UnityEngine.Random.Range(0, DropTable.Count);
        toSpawn = null;

        foreach (GameObject powerup in PowerUpPool)
        {
            if (powerup.activeSelf == false)
            {
                if (powerup.GetComponent<PowerUp>().powerUpType == DropTable[ROLL])
                {
                    toSpawn = powerup;
                    break;
                }
            }
        }

        if (toSpawn == null)
        {
            toSpawn = GameObject.Instantiate(GetPowerUpPrefab(DropTable[ROLL]), Vector3.up, Quaternion.identity);
            toSpawn.transform.parent = this.gameObject.transform;
            PowerUpPool.Add(toSpawn);
        }

        // The x position is random from -20 to 20. Because z advances before placement, start 100
        // with gap 80 puts the first pickup at z 180.
        _spawnPoint.x = UnityEngine.Random.Range(-20, 20f);
        _spawnPoint.z += _powerUpGap;
        toSpawn.transform.position = _spawnPoint;
        // The pickup is activated only after it has moved, so it appears at its new spot.
        toSpawn.SetActive(true);
    }

    private GameObject GetPowerUpPrefab(Variables.PowerUpType type)
    {
        foreach (PowerUpPrefab prefab in PowerUpList)
        {
            if (prefab.powerUpType == type)
            {
                return prefab.powerUpPrefab;
            }
        }

        return null;
    }

    /// <summary>
    /// An owned energy drink or magnet boost adds 2 to the base duration; for example, BOOST with
    /// base 5 returns 7. A type missing from the list returns 0.
    /// </summary>
    public ObscuredFloat GetPowerUpDuration(Variables.PowerUpType type)
    {
        foreach (PowerUpPrefab prefab in PowerUpList)
        {
            if (prefab.powerUpType == type)
            {
                if (type == Variables.PowerUpType.BOOST && IAPPowerUpUIManagerReference.GetEnergyDrink())
                {
                    return prefab.duration + 2f;
                }
                if (type == Variables.PowerUpType.MAGNETIZE && IAPPowerUpUIManagerReference.GetMagnetBoost())
                {
                    return prefab.duration + 2f;
                }
                return prefab.duration;
            }
        }

        return 0f;
    }

    public void EndLevel(ObscuredFloat endposition)
    {
        if (endLevel == false)
        {
            endLevel = true;
            // Only direct children are checked, and pickups whose z is past endposition are
            // hidden.
            foreach (Transform t in this.transform)
            {
                if (t.position.z > endposition)
                {
                    t.gameObject.SetActive(false);
                }
            }
        }
    }
}
