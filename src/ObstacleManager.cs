/*
 * Lays obstacle sets along the z axis at a fixed gap. Each set's type is chosen by weighted
 * chance, and inactive pooled instances are reused before new ones are instantiated. InitialSetup
 * builds the weighted table and places the first sets. After that, each ObstacleSet that falls
 * behind the camera deactivates itself and calls SpawnObstacleSet, so the number of live sets
 * holds steady as play moves on. Setup swaps in a new gap and prefab list mid-run, and EndLevel
 * places the tunnel, notifies the environment and power-up managers, and stops further spawning.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class ObstacleManager : MonoBehaviour
{
    [Serializable]
    public class ObstaclePrefab
    {
        public Variables.ObstacleType obstacleType;
        public GameObject obstaclePrefab;
        /// <summary>
        /// Weight: the type appears this many times in the drop table, so 0 or less means it is
        /// never chosen.
        /// </summary>
        public ObscuredInt dropRate;
    }

    public List<ObstaclePrefab> ObstaclePrefabList;
    /// <summary>
    /// Holds one entry per unit of drop rate. For example, rates 3 and 1 give a four-entry table in
    /// which the first type is picked with chance 3 in 4.
    /// </summary>
    private List<Variables.ObstacleType> DropTable = new List<Variables.ObstacleType>();
    /// <summary>
    /// The next placement point; its z advances by the gap after each spawn.
    /// </summary>
    private ObscuredVector3 _spawnPoint = new ObscuredVector3(0, 0, 200);

    private ObscuredFloat startPoint;
    public ObscuredInt _initialSpawn;
    private ObscuredFloat _obstacleGap;

    private ObscuredBool endLevel = false;
    public GameObject Tunnel;
    private GameObject toSpawn;
    private Variables.ObstacleType spawnType;

    private List<ObstacleSet> ObstaclePool = new List<ObstacleSet>();

    public List<ParticleSystem> BonusParticles = new List<ParticleSystem>();

    public int debug_obstaclecount;

    public void InitialSetup(float gap, float start, int initialspawn, List<ObstaclePrefab> prefablist)
    {
        _spawnPoint.z = start;
        _obstacleGap = gap;
        _initialSpawn = initialspawn;
        ObstaclePrefabList = prefablist;

        // The table must be filled before the loop, since SpawnObstacleSet indexes it.
        ConstructDropTable();

        for (int i = 0; i < _initialSpawn; ++i)
        {
            SpawnObstacleSet();
        }
    }

    public void ToggleBonusEffect(bool toggle)
    {
        StartCoroutine(PlayBonus(toggle));
    }

    private IEnumerator PlayBonus(bool toggle)
    {
        foreach(ParticleSystem particle in BonusParticles)
        {
            if (toggle)
            {
                particle.GetComponent<Renderer>().enabled = true;
                particle.Play();
            }
            else
            {
                particle.GetComponent<Renderer>().enabled = false;
            }
        }
        yield return null;
    }

    public void Setup(float gap, List<ObstaclePrefab> prefablist)
    {
        _obstacleGap = gap;
        ObstaclePrefabList = prefablist;
        // Clearing first keeps the old list's weights from piling onto the new ones.
        DropTable.Clear();
        ConstructDropTable();
    }

    private void ConstructDropTable()
    {
        foreach (ObstaclePrefab prefab in ObstaclePrefabList)
        {
            for (int i = 0; i < prefab.dropRate; ++i)
                DropTable.Add(prefab.obstacleType);
        }
    }

    public void EndLevel(ObscuredFloat spawnPosition)
    {
        if(endLevel == false)
        {
            endLevel = true;
            toSpawn = GameObject.Instantiate(Tunnel, Vector3.zero, Quaternion.identity);
            ObscuredVector3 tunnelPosition = Vector3.zero;
            tunnelPosition.z = spawnPosition;
            toSpawn.transform.position = tunnelPosition;

            // Both managers get a cut-off 100 units before the tunnel, and child sets whose z lies
            // past that cut-off are deactivated without a replacement being spawned.
            FindObjectOfType<EnvironmentManager>().EndLevel(tunnelPosition.z - 100);
            FindObjectOfType<PowerUpManager>().EndLevel(tunnelPosition.z - 100);

            foreach(Transform obstacle in this.transform)
            {
                if (obstacle.position.z > tunnelPosition.z - 100)
                {
                    obstacle.gameObject.SetActive(false);
                }
            }


        }
    }

    public void SpawnObstacleSet()
    {
        if (endLevel == false)
        {
            debug_obstaclecount++;
            toSpawn = null;
            // The int overload of Range excludes the upper bound, so every table index can be
            // drawn.
            spawnType = DropTable[UnityEngine.Random.Range(0, DropTable.Count)];
            // Reuses the first inactive pooled set of the rolled type; OnSpawnTrigger restores its
            // coins and obstacles.
            foreach (ObstacleSet obstacle in ObstaclePool)
            {
                if (obstacle.gameObject.activeSelf == false)
                {
                    if (obstacle.obstacleType == spawnType)
                    {
                        toSpawn = obstacle.gameObject;
                        toSpawn.SetActive(true);
                        obstacle.OnSpawnTrigger();
                        break;
                    }
                }

            }

            // New instances are parented here so that EndLevel's child scan finds them, and they
            // are pooled for later reuse. Their own Start does the first setup.
            if (toSpawn == null)
            {
                toSpawn = GameObject.Instantiate(GetObstaclePrefab(spawnType), Vector3.zero, Quaternion.identity);
                toSpawn.transform.parent = this.gameObject.transform;
                ObstaclePool.Add(toSpawn.GetComponent<ObstacleSet>());
            }

            // The x position is random within -8 to 8. With start 200 and gap 50, the first three
            // sets land at z 200, 250 and 300.
            _spawnPoint.x = UnityEngine.Random.Range(-8f, 8f);
            toSpawn.transform.position = _spawnPoint;
            _spawnPoint.z += _obstacleGap;
        }
    }

    private GameObject GetObstaclePrefab(Variables.ObstacleType type)
    {
        foreach(ObstaclePrefab prefab in ObstaclePrefabList)
        {
            if(prefab.obstacleType == type)
            {
                return prefab.obstaclePrefab;
            }
        }

        return null;
    }
}
