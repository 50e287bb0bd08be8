/*
 * Holds the list of stage settings and the current stage index, which is saved under STAGE.
 * Setting up a stage saves the index first. It then passes that stage's gaps, start positions and
 * counts to the power-up and obstacle managers. The stage's speed and distance limit go to the
 * control center, and its revive cost goes to the in-game purchase manager. SetupInitialStage
 * resumes from the saved index, and SetupNextStage moves it forward.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    ObscuredInt currentStageIndex;

    public List<Stage> Stages;

    public void PlaySound() {
        SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT);
    }

    public void PlayAlternateSound() {
        SFXManager.instance.PlaySound(Variables.SoundEffects.MENURETURN);
    }

    public void SetupInitialStage() {
         
        currentStageIndex = ObscuredPrefs.GetInt("STAGE", 0);
        SetupCurrentStage(Stages[currentStageIndex]);
    }

    public void SetupNextStage() {

        // The index stops at the last stage, so with three stages index 2 stays 2 and the last
        // stage is set up again.
        if (currentStageIndex + 1 < Stages.Count) currentStageIndex++;
        SetupCurrentStage(Stages[currentStageIndex]);

    }

    public void SetupCurrentStage(Stage currentStage) {
        API.SendLog(43, "LevelManager.cs");
        // The index is saved before any manager is configured.
        ObscuredPrefs.SetInt("STAGE", currentStageIndex);
        ObscuredPrefs.Save();

        if (currentStageIndex < Stages.Count) {
            
            // Each manager is found by searching the scene, so one instance of each must be
            // present.
            PowerUpManager powerUpManager = FindObjectOfType<PowerUpManager>();
            powerUpManager.InitialSetup(currentStage.PowerUpGap, currentStage.PowerUpStartPosition, currentStage.PowerUpStartCount);

            ObstacleManager obstacleManager = FindObjectOfType<ObstacleManager>();
            obstacleManager.InitialSetup(currentStage.ObstacleGap, currentStage.ObstacleStartPosition, currentStage.ObstacleStartCount, currentStage.ObstaclePrefabList);

            ControlCenter controlCenter = FindObjectOfType<ControlCenter>();
            controlCenter.acceleration = currentStage.CarSpeed;
            controlCenter.levelLimit = currentStage.DistanceThreshold;

            InAppPurchaseManager_InGame inAppPurchaseManager = FindObjectOfType<InAppPurchaseManager_InGame>();
            inAppPurchaseManager.reviveCost = currentStage.ReviveCost;

        }

        API.SendLog(55, "LevelManager.cs");

    }

    /// <summary>
    /// Returns the same threshold that SetupCurrentStage handed to ControlCenter.levelLimit.
    /// </summary>
    public float GetThreshold() {
        return Stages[currentStageIndex].DistanceThreshold;
    }

    public bool IsLastStage() {
        // True only for index Count - 1, e.g. index 4 when there are five stages.
        if (currentStageIndex + 1 == Stages.Count) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Per-stage tuning values that can be edited in the inspector, held in obscured types.
    /// </summary>
    [System.Serializable]
    public class Stage {
        public ObscuredInt PowerUpStartCount;
        public ObscuredInt ObstacleStartCount;
        public ObscuredInt DistanceThreshold;
        public ObscuredInt ReviveCost;
        public ObscuredFloat PowerUpGap;
        public ObscuredFloat ObstacleGap;
        public ObscuredFloat PowerUpStartPosition;
        public ObscuredFloat ObstacleStartPosition;
        public ObscuredFloat CarSpeed;

        public List<ObstacleManager.ObstaclePrefab> ObstaclePrefabList;
    }
}
