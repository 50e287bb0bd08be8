/*
 * Plays an AudioSource on start and fades its volume in or out by 0.1 every 0.1 seconds, driven by
 * the stored BGM flag. Only one fade runs at a time: each new fade stops the coroutine held in
 * fadeRoutine, and that field is cleared when a fade finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuBGM : MonoBehaviour
{
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredBool mute;
    
    public AudioSource BGM;

    private Coroutine fadeRoutine;
    
    private void Start()
    {
        BGM.Play();
        LoadBGM();
    }

    private void LoadBGM()
    {
        // Fades in only when the stored BGM flag is false; a true flag leaves the volume as it
        // stands.
        if (!CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("BGM"))
        {
            if (fadeRoutine != null)
                StopCoroutine(fadeRoutine);
            fadeRoutine = StartCoroutine(FadeBGM(true));
        }
    }

    public void UnloadBGM()
    {
        if (BGM.volume > 0)
        {
            if (fadeRoutine != null)
                StopCoroutine(fadeRoutine);
            fadeRoutine = StartCoroutine(FadeBGM(false));
        }
    }

    private IEnumerator FadeBGM(bool isFadeIn)
    {
        if (isFadeIn)
        {
            while (BGM.volume < 1f)
            {
                // WaitForSeconds uses scaled time, so a timeScale of 0 holds the fade where it is.
                yield return new WaitForSeconds(0.1f);
                BGM.volume += 0.1f;
            }
        }
        else
        {
            while (BGM.volume > 0f)
            {
                yield return new WaitForSeconds(0.1f);
                BGM.volume -= 0.1f;
            }
        }

        fadeRoutine = null;
    }

    public void UpdateMute()
    {
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("BGM"))
        {
            UnloadBGM();
        }
        else
        {
            LoadBGM();
        }
    }
}
