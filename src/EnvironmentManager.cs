/*
 * Sets up the first level's scene and places pooled roadside objects along a forward-moving
 * cursor. InitialSequence applies the skybox, creates the terrain 200 units back and puts the
 * cursor at startPoint on z. Each SpawnEnvironmentalObjectSet call reuses an inactive pooled
 * object or creates a new one, places it left or right of centre with random jitter, and moves the
 * cursor forward by a random gap. EndLevel hides marked children past a given z.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentManager : MonoBehaviour
{
    #region subclasses

    /// <summary>
    /// Bounds for the random forward gap between spawned objects, passed to Random.Range.
    /// </summary>
    [System.Serializable]
    public class RandomTreeGap
    {
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat minValue;
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat maxValue;
    }

    /// <summary>
    /// Offset is the side distance from centre and RandomOffset the half-width of the random spread
    /// around it.
    /// </summary>
    [System.Serializable]
    public class Level
    {
        public GameObject EndTunnel;
        public GameObject LevelTerrainPrefab;
        public Material Skybox;
        public TimeOfDay CurrentTimeOfDay;
        public Color FogColor;
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat Offset;
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat RandomOffset;
        public RandomTreeGap randomTreeGap;
    }

    [System.Serializable]
    public enum TimeOfDay
    {
        DAY,
        NIGHT,
    }

    #endregion

    #region Persistent Data

    /// <summary>
    /// Index into LevelAssetsList; reset to 0 at startup, so the list needs at least one entry.
    /// </summary>
    private int CURRENTLEVEL = 0;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat startPoint;
    /// <summary>
    /// Spawn cursor: x is rewritten on every spawn, while z only grows.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredVector3 spawnPoint;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt initialSpawn;
    private List<GameObject> TreePool = new List<GameObject>();
    private GameObject TreePrefab;
    private GameObject toSpawn;
    public List<Light> VehicularLights;
    public Light AmbientLight;

    #endregion

    #region Level Assets

    public List<Level> LevelAssetsList;

    #endregion

    private void Start()
    {
        API.SendLog(51, "EnvironmentManager.cs");

        InitialSequence();
    }

    private void InitialSequence()
    {
        API.SendLog(63, "EnvironmentManager.cs");

        // Puts the cursor at (0, 0, startPoint).
        spawnPoint = Vector3.forward * startPoint;
        CURRENTLEVEL = 0;
        RenderSettings.skybox = LevelAssetsList[CURRENTLEVEL].Skybox;
        var terrain = Instantiate(LevelAssetsList[CURRENTLEVEL]
                                      .LevelTerrainPrefab);
        terrain.transform.SetParent(transform);
        terrain.transform.localPosition = Vector3.zero + Vector3.back * 200;

        API.SendLog(74, "EnvironmentManager.cs");
    }

    public void EndLevel(CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat endposition)
    {
        // Only direct children are checked, by world z; children without EnvironmentObject, such
        // as terrain lacking it, stay active. Pooled objects hidden here can be reused by the next
        // spawn.
        foreach (Transform child in transform)
        {
            if (child.position.z > endposition
                && child.gameObject.GetComponent<EnvironmentObject>() !=
                null)
            {
                child.gameObject.SetActive(false);
            }
        }
    }

    public void SpawnEnvironmentalObjectSet(bool spawnLeft)
    {
        toSpawn = null;

        // The first inactive pooled object is reused and shown again.
        foreach (var tree in TreePool)
        {
            if (!tree.activeSelf)
            {
                toSpawn = tree;
                toSpawn.SetActive(true);
                break;
            }
        }
        // Grows the pool when every pooled object is already in use.
        if (toSpawn == null)
        {
            toSpawn = Instantiate(TreePrefab, Vector3.zero, Quaternion.identity);
            toSpawn.transform.parent = this.gameObject.transform;
            TreePool.Add(toSpawn);
        }

        // Example: Offset 30 and RandomOffset 5 give x in -35..-25 on the left and 25..35 on the
        // right.
        if (spawnLeft)
        {
            spawnPoint.x = Random.Range(-LevelAssetsList[CURRENTLEVEL].RandomOffset,
                                        LevelAssetsList[CURRENTLEVEL].RandomOffset)
                           - LevelAssetsList[CURRENTLEVEL].Offset;
        }
        else
        {
            spawnPoint.x = Random.Range(-LevelAssetsList[CURRENTLEVEL].RandomOffset,
                                        LevelAssetsList[CURRENTLEVEL].RandomOffset)
                           + LevelAssetsList[CURRENTLEVEL].Offset;
        }

        // Example: cursor z 100 with a gap of 20..40 places this object at z 120..140, and the
        // next one starts from there.
        spawnPoint.z += Random.Range(LevelAssetsList[CURRENTLEVEL].randomTreeGap.minValue,
                                     LevelAssetsList[CURRENTLEVEL].randomTreeGap.maxValue);
        toSpawn.transform.position = spawnPoint;
    }
}
