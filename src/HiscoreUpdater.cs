/*
 * Copies the stored HIGHSCORE, or "0" when none is saved, into the attached Text every frame.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (Text))]
public class HiscoreUpdater : MonoBehaviour {

    private Text text;

    void Start () {
        text = GetComponent<Text> ();
    }

    void Update () {
        text.text = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("HIGHSCORE", "0");
    }
}
