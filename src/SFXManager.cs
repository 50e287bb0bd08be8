/*
 * Plays background music and pooled sound effects for the whole game through one persistent
 * SFXManager instance. Effects go to the first Channel whose AudioSource is idle and not looping;
 * if none is free, the effect is dropped. Music fades in, waits until two seconds before the clip
 * ends, and fades out, then starts again while BGMLoop is set, so each loop is one fade cycle. The
 * ObscuredPrefs "BGM" and "SFX" flags, which ProcessStart defaults to true, gate both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class BGMReference
{
    public Variables.BackgroundMusic BGM;

    public AudioClip Clip;
}

[System.Serializable]
public class SFXReference
{
    public Variables.SoundEffects SFX;

    public AudioClip Clip;
}

/// <summary>
/// Wraps one pooled AudioSource; a channel given a looping clip stays busy until DoRelease clears
/// loop.
/// </summary>
[System.Serializable]
public class Channel
{
    public AudioSource Source;

    private CodeStage.AntiCheat.ObscuredTypes.ObscuredBool Available = true;

    /// <summary>
    /// Recomputes Available from the source itself, so a finished one-shot clip frees the channel
    /// without any release call.
    /// </summary>
    public bool CheckAvailable()
    {
        if (Source.isPlaying || Source.loop)
            Available = false;
        else
            Available = true;
        return Available;
    }

    /// <summary>
    /// Does nothing unless Available; callers run CheckAvailable first, so loop is already false
    /// when a non-dedicated clip is set.
    /// </summary>
    public void Setup(AudioClip clip, bool dedicate)
    {
        if (Available)
        {
            if (dedicate)
                Source.loop = true;
            Source.clip = clip;
            Available = false;
        }
    }

    public void DoRelease()
    {
        Source.loop = false;
        Available = true;
        if (Source.isPlaying)
            Source.Stop();
    }
}

public class SFXManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies, for example from reloading a scene that
    /// holds one, destroy themselves.
    /// </summary>
    public static SFXManager instance = null;

    /// <summary>
    /// Counts coins played within 0.5 s of each other and sets the rising pitch in PlayCoinSound.
    /// </summary>
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt coinCounter = 0;

    public void SetLoop(bool loop)
    {
        BGMLoop = loop;
    }

    public enum FadeMode
    {
        FADEIN,
        NOFADE,
        FADEOUT
    }

    public AudioClip ErrorClip;

    private CodeStage.AntiCheat.ObscuredTypes.ObscuredBool mute;
    private CodeStage.AntiCheat.ObscuredTypes.ObscuredBool BGMLoop;

    /// <summary>
    /// Upper volume that the music fade-in climbs to in steps of 0.1.
    /// </summary>
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat maxBGMVolume;

    private CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat coinTimeStamp;

    public AudioSource BGM;

    private Coroutine fadeRoutine;

    public List<Channel> channels;

    public List<BGMReference> bgmReferences;

    public List<SFXReference> sfxReferences;

    private Coroutine bgmPlaylistRoutine;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("LAUNCH", true);
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
            DontDestroyOnLoad(gameObject);
        }
        else
            Destroy(gameObject);
    }

    public void ProcessStart()
    {
        // setup BGM & SFX
        if (!CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("BGM"))
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("BGM", true);
        }
        if (!CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("SFX"))
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("SFX", true);
        }

        // load menu bgm
        BGM.clip = GetBGM(Variables.BackgroundMusic.MENU);
        SetLoop(true);
        LoadBGM();
    }

    /// <summary>
    /// Chooses the clip by level index and re-enables looping; it starts no fade itself.
    /// </summary>
    private void OnLevelWasLoaded(int levelindex)
    {
        BGMLoop = true;
        if (levelindex == Variables.LevelNames.Game)
        {
            BGM.clip = GetBGM(Variables.BackgroundMusic.GAME);
        }
        else
        {
            BGM.clip = GetBGM(Variables.BackgroundMusic.MENU);
        }
    }

    public void LoadBGM()
    {
        if (fadeRoutine != null)
            StopCoroutine(fadeRoutine);

        // A missing BGM key counts as enabled; when music is disabled, any running fade has still
        // been stopped above.
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("BGM", true))
        {
            fadeRoutine = StartCoroutine(FadeBGM(true));
        }
    }

    public void UnloadBGM()
    {
        if (fadeRoutine != null)
            StopCoroutine(fadeRoutine);
        fadeRoutine = StartCoroutine(FadeBGM(false));
    }

    /// <summary>
    /// Steps run on real time, 0.1 of volume every 0.1 s. For example, rising from 0 to a
    /// maxBGMVolume of 1 takes about a second, and a 60 s clip then plays for 58 s before fading
    /// out.
    /// </summary>
    private IEnumerator FadeBGM(bool isFadeIn)
    {
        float time = Time.realtimeSinceStartup + 0.1f;
        if (isFadeIn)
        {
            BGM.Play();
            while (BGM.volume < maxBGMVolume)
            {
                while (Time.realtimeSinceStartup < time) { yield return null; }
                time = Time.realtimeSinceStartup + 0.1f;
                BGM.volume += 0.1f;
            }

            // The wait ends two seconds before the clip's end, leaving room for the fade-out.
            time = Time.realtimeSinceStartup + (BGM.clip.length - 2);
            // UnloadBGM and LoadBGM stop this routine; a cleared fadeRoutine also ends the wait
            // early.
            while (Time.realtimeSinceStartup < time && fadeRoutine != null) { yield return null; }

            // Still the current routine, so the cycle continues with a fade-out.
            if (fadeRoutine != null)
                UnloadBGM();
        }
        else
        {
            while (BGM.volume > 0f)
            {
                while (Time.realtimeSinceStartup < time) { yield return null; }
                time = Time.realtimeSinceStartup + 0.1f;
                BGM.volume -= 0.1f;
            }
            // Cleared before looping, so the fade-in LoadBGM starts keeps its reference.
            fadeRoutine = null;
            // With BGMLoop set, the fade-out leads straight into a new fade-in, which restarts the
            // clip through Play.
            if (BGMLoop)
                LoadBGM();
        }

        yield return null;
    }

    /// <summary>
    /// Pitch rises by 0.05 for each coin played less than 0.5 s after the previous one; for
    /// example, the third quick coin plays at pitch 1.10, and a longer gap resets it to 1.
    /// </summary>
    public void PlayCoinSound(bool bonus, bool dedicate, FadeMode mode, float startVolume, float endVolume)
    {
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("SFX", true))
        {
            foreach (Channel c in channels)
            {
                if (c.CheckAvailable())
                {
                    if (Time.realtimeSinceStartup > coinTimeStamp)
                        coinCounter = 0;

                    if (bonus)
                        c.Setup(GetClip(Variables.SoundEffects.STARCOLLECTBONUS), dedicate);
                    else
                        c.Setup(GetClip(Variables.SoundEffects.STARCOLLECT), dedicate);
                    c.Source.pitch = 1f + (((int)coinCounter) * 0.05f);
                    coinCounter++;
                    c.Source.volume = startVolume;
                    StartCoroutine(Fade(c.Source, mode, endVolume));

                    c.Source.Play();
                    coinTimeStamp = (Time.realtimeSinceStartup + 0.5f);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Uses only the first free channel; when every channel is busy, the sound is skipped silently.
    /// </summary>
    public void PlaySound(Variables.SoundEffects sfx, bool dedicate = false, FadeMode mode = FadeMode.NOFADE, float startVolume = 1f, float endVolume = 1f)
    {
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("SFX", true))
        {
            foreach (Channel c in channels)
            {
                if (c.CheckAvailable())
                {
                    c.Source.pitch = 1f;
                    c.Setup(GetClip(sfx), dedicate);
                    c.Source.volume = startVolume;
                    // NOFADE ends at once, leaving startVolume as the playing volume.
                    StartCoroutine(Fade(c.Source, mode, endVolume));

                    c.Source.Play();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Unknown effects fall back to ErrorClip rather than null.
    /// </summary>
    private AudioClip GetClip(Variables.SoundEffects sfx)
    {
        foreach (SFXReference referencedsfx in sfxReferences)
        {
            if (referencedsfx.SFX == sfx)
                return referencedsfx.Clip;
        }

        return ErrorClip;
    }

    private AudioClip GetBGM(Variables.BackgroundMusic bgm)
    {
        foreach (BGMReference referencedbgm in bgmReferences)
        {
            if (referencedbgm.BGM == bgm)
                return referencedbgm.Clip;
        }

        return ErrorClip;
    }

    /// <summary>
    /// FADEIN raises the volume by 0.1 every 0.1 real seconds until it reaches targetvolume;
    /// FADEOUT lowers it to 0 and ignores targetvolume.
    /// </summary>
    private IEnumerator Fade(AudioSource source, FadeMode mode, float targetvolume)
    {
        float time = Time.realtimeSinceStartup + 0.1f;

        switch (mode)
        {
            case FadeMode.FADEIN:
                while (source.volume < targetvolume)
                {
                    while (Time.realtimeSinceStartup < time) { yield return null; }
                    time = Time.realtimeSinceStartup + 0.1f;
                    source.volume += 0.1f;
                }
                break;
            case FadeMode.FADEOUT:
                while (source.volume > 0f)
                {
                    while (Time.realtimeSinceStartup < time) { yield return null; }
                    time = Time.realtimeSinceStartup + 0.1f;
                    source.volume -= 0.1f;
                }
                break;
        }
    }

    /// <summary>
    /// Matches channels by the clip GetClip returns, so an unmapped effect matches channels playing
    /// ErrorClip. With releaseAll false, only the first match is stopped.
    /// </summary>
    public void ReleaseChannel(Variables.SoundEffects sfx, bool releaseAll)
    {
        foreach (Channel c in channels)
        {
            if (c.Source.clip != null && c.Source.clip.Equals(GetClip(sfx)))
            {
                c.DoRelease();
                if (!releaseAll)
                    break;
            }
        }
    }
}
