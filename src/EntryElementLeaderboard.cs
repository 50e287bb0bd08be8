/*
 * Drives one leaderboard row. On start it activates one background panel, chosen by the row's
 * position among its siblings. Each physics step it then hides or shows the name, score and rank
 * texts, depending on whether the row's viewport height lies outside a band that depends on the
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class EntryElementLeaderboard : MonoBehaviour {

    public Image Icon;
    public Text Name;
    public Text Hiscore;
    public Text Rank;
    public System.Collections.Generic.List<GameObject> PanelAlternatives;
    private float lowpoint;
    private float highpoint;

    void Start () {
        if (PanelAlternatives.Count > 0) {
            // Cycles through the panels by sibling index; for example, with three alternatives a
            // row at index 4 activates panel 1.
            PanelAlternatives[transform.GetSiblingIndex () % PanelAlternatives.Count].SetActive (true);
        }

        switch (SceneManager.GetActiveScene ().name) {
            case "Game":
                lowpoint = -10f;
                highpoint = 1.0f;
                break;
            default:
                lowpoint = -0.5f;
                highpoint = 1.5f;
                break;
        }
    }

    void FixedUpdate () {
        // Viewport y runs from 0 at the bottom to 1 at the top, so the band reaches 10 screens
        // below in the Game scene.
        if (Camera.main.WorldToViewportPoint (transform.position).y < lowpoint || Camera.main.WorldToViewportPoint (transform.position).y > highpoint) {
            // The texts are switched only on a change, so they are not reassigned every step.
            if (Name.enabled) {
                Name.enabled = false;
                Hiscore.enabled = false;
                Rank.enabled = false;
            }
        } else {
            if (!Name.enabled) {
                Name.enabled = true;
                Hiscore.enabled = true;
                Rank.enabled = true;
            }
        }
    }
}
