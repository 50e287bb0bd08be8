/*
 * Switches the in-game revive and game-over panels behind a shared UI blocker. ShowRevivePrompt
 * fills the cost labels and the gem balance from other objects in the scene, and GameOver hands
 * the result screen to AccountManager_Ingame's event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ReviveManager : MonoBehaviour
{
    /// <summary>The revive panel.</summary>
    public GameObject RevivePanel;

    /// <summary>The game over panel.</summary>
    public GameObject GameOverPanel;

    public GameObject UIBlocker;

    public List<Text> ReviveCostCounters;

    public Text GemRemaining;

    /// <summary>Triggers the result panel.</summary>
    public void GameOver()
    {
        UIBlocker.SetActive(true);
        FindObjectOfType<AccountManager_Ingame>().GameOverEvent.Invoke();
        // The name check runs only when the stored ACCOUNTSTATUS flag is true; the flag defaults
        // to false.
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("ACCOUNTSTATUS", false))
            FindObjectOfType<AccountManager_Ingame>().CheckUpdateName();
    }

    public void DeactivatePanels()
    {
        UIBlocker.SetActive(false);
        RevivePanel.SetActive(false);
        GameOverPanel.SetActive(false);
    }

    public void ShowRevivePrompt()
    {
        // The revive cost is cast to int before display and written to every counter in
        // ReviveCostCounters.
        UpdateReviveCostCounters((int)FindObjectOfType<InAppPurchaseManager_InGame>().reviveCost);
        UIBlocker.SetActive(true);
        RevivePanel.SetActive(true);
        GameOverPanel.SetActive(false);
        GemRemaining.text = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("premium_leagueofstrikers", 0).ToString();
    }

    private void UpdateReviveCostCounters(int cost)
    {
        foreach (Text counter in ReviveCostCounters)
        {
            counter.text = cost.ToString();
        }
    }
}
