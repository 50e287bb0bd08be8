/*
 * Shows "Level" followed by the saved LEVEL value, or 1 when it is unset, and hides itself when
 * EndAnimation is called.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class LevelTransition : MonoBehaviour
{
    public Text LevelText;


    void Start()    {
        LevelText.text = "Level " + ObscuredPrefs.GetInt("LEVEL", 1);

    }

    public void EndAnimation() {
        this.gameObject.SetActive(false);
    }
}
