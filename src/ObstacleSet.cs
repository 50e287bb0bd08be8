/*
 * Base class for a pooled group of obstacles and coins driven by ObstacleManager. Start records
 * each coin's local position, registers coin bonus particles with the manager, shows one random
 * coin container and then calls the ExtendedStart hook. FixedUpdate retires the set once it is
 * more than 100 units behind the main camera, deactivating it and asking the manager for a
 * replacement. OnSpawnTrigger restores coins and obstacles when the manager reuses the set, and
 * subclasses hook in through ExtendedStart, OnSpawn, OnUpdate and OnDespawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class ObstacleSet : MonoBehaviour
{
    public ObstacleManager owner;
    public Variables.ObstacleType obstacleType;
    private ObscuredVector3 respawnPoint;
    public List<Transform> CoinContainers;
    public List<Transform> RandomCoinContainers;
    public List<Rigidbody> ObstacleContainer;

    public List<GameObject> points = new List<GameObject>();
    /// <summary>
    /// Filled once in Start. OnSpawnTrigger puts every coin back at these positions, so coins moved
    /// during play return to place.
    /// </summary>
    private Dictionary<GameObject, Vector3> InitialPointsPositions = new Dictionary<GameObject, Vector3>();

    void Start()
    {
        owner = FindObjectOfType<ObstacleManager>();
        // Coins are the direct children of each container, and each one needs a CoinTrigger
        // component.
        if(this.CoinContainers.Count > 0)
        {
            foreach (Transform container in this.CoinContainers)
            {
                foreach (Transform coin in container)
                {
                    points.Add(coin.gameObject);

                    if (coin.GetComponent<CoinTrigger>().scoreBonus != null)
                    {
                        owner.BonusParticles.Add(coin.GetComponent<CoinTrigger>().scoreBonus);
                    }
                }
            }
        }


        foreach (GameObject point in points)
        {
            InitialPointsPositions[point] = point.transform.localPosition;
        }

        // Hides every random container, then shows one picked with equal chance.
        foreach (Transform container in RandomCoinContainers)
        {
            container.gameObject.SetActive(false);
        }
        if (RandomCoinContainers.Count > 0)
        {
            RandomCoinContainers[UnityEngine.Random.Range(0, RandomCoinContainers.Count)].gameObject.SetActive(true);
        }

        ExtendedStart();
    }

    protected virtual void ExtendedStart()
    {

    }

    void FixedUpdate()
    {
        // A set is behind the camera when its z is more than 100 below the camera's; with the
        // camera at 500, a set at 399 is retired.
        if (transform.position.z - Camera.main.transform.position.z < -100)
        {
            // The set is deactivated before the spawn request, so the manager may pick this very
            // set back out of the pool.
            OnDespawn();
            this.gameObject.SetActive(false);
            owner.SpawnObstacleSet();
        }
        else OnUpdate();
    }

    public void OnSpawnTrigger()
    {
        foreach (KeyValuePair<GameObject, Vector3> pair in InitialPointsPositions)
        {
            pair.Key.SetActive(true);
            pair.Key.transform.localPosition = pair.Value;
        }

        foreach (Transform container in RandomCoinContainers)
        {
            container.gameObject.SetActive(false);
        }
        if (RandomCoinContainers.Count > 0)
        {
            RandomCoinContainers[UnityEngine.Random.Range(0, RandomCoinContainers.Count)].gameObject.SetActive(true);
        }

        // Each obstacle returns to its parent's origin as a kinematic body with collisions on, and
        // its animator's knocked flag is cleared.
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

        // The subclass hook runs after the base reset.
        OnSpawn();
    }

    protected virtual void OnSpawn()
    {

    }

    protected virtual void OnUpdate()
    {
    }

    protected virtual void OnDespawn()
    {
    }

    protected void RespawnPoint(Transform point, Vector3 respawnPoint)
    {
        point.localPosition = respawnPoint;
    }
}
