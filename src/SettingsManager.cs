/*
 * Drives the settings buttons for music, sound effects, vibration and control scheme, and keeps
 * each one as an ObscuredPrefs boolean. Start caches ControlCenter in the Game scene or
 * MenuManager in the Menu scene, then SetupPreferences refreshes every setting. Each Toggle method
 * plays a click, flips its stored flag, saves, and calls the matching Setup method. The Setup
 * methods pass through InitializeSettingsUI, which picks the on or off sprite and then runs an
 * apply action.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using PelleVio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsManager : MonoBehaviour
{
    public Sprite BGM_ON;
    public Sprite BGM_OFF;
    public Sprite SFX_ON;
    public Sprite SFX_OFF;
    public Sprite VIB_ON;
    public Sprite VIB_OFF;

    public Image BGMButton;
    public Image SFXButton;
    public Image VIBButton;

    public GameObject UnsubscribeButton;
    ControlCenter controlCenter;
    MenuManager menuManager;
    public Text ControlType;

    // Start is called before the first frame update
    void Start()
    {
        // Only one of the two references is set, and in any other scene both stay null. The Setup
        // methods touch controlCenter only under the "Game" case.
        switch (SceneManager.GetActiveScene().name)
        {
            case "Game":
                controlCenter = FindObjectOfType<ControlCenter>();
                break;
            case "Menu":
                menuManager = FindObjectOfType<MenuManager>();
                break;
        }



        SetupPreferences();
    }

    public void SetupPreferences()
    {
        SetupBGM();
        SetupSFX();
        SetupVIB();
        SetupControls();

        // The unsubscribe button is set up only on the menu.
        if (SceneManager.GetActiveScene().name.Equals("Menu"))
        {
            SetupUnsubscribeButton();
        }
    }
    public void SetupBGM()
    {
        // The music action is empty because ToggleMuteBGM starts and stops the music itself; here
        // only the icon changes.
        InitializeSettingsUI(BGMButton, ObscuredPrefs.GetBool("BGM", true), BGM_ON, BGM_OFF,
            () =>
            {

            });
    }

    public void SetupSFX()
    {
        InitializeSettingsUI(SFXButton, ObscuredPrefs.GetBool("SFX", true), SFX_ON, SFX_OFF,
            () =>
            {
                // Defaults to true as the icon check does, so a missing key shows ON and plays.
                var isMute = !ObscuredPrefs.GetBool("SFX", true);

                // Mute is applied to every channel each time, including the first setup from
                // Start.
                foreach (var channel in SFXManager.instance.channels)
                {
                    channel.Source.mute = isMute;
                }

            });
    }
    public void SetupVIB()
    {
        InitializeSettingsUI(VIBButton, ObscuredPrefs.GetBool("VIBRATION", true), VIB_ON, VIB_OFF,
            () =>
            {
                switch (SceneManager.GetActiveScene().name)
                {
                    case "Game":
                        // In the Game scene, ControlCenter.ToggleVibrate runs on every setup,
                        // including the first one from Start.
                        controlCenter.ToggleVibrate();
                        break;
                    case "Menu":
                        break;
                }

            });
    }
    public void SetupControls()
    {
        // The flag defaults to true, so a missing key shows TILT.
        if (ObscuredPrefs.GetBool("TILT", true))
        {
            ControlType.text = "TILT";
        }
        else
        {
            ControlType.text = "TAP";
        }
        switch (SceneManager.GetActiveScene().name)
        {
            case "Game":
                // As with vibration, ControlCenter.ToggleTilt runs on every setup in the Game
                // scene.
                controlCenter.ToggleTilt();
                break;
            case "Menu":
                break;
        }

    }

    public void SetupUnsubscribeButton()
    {
        print("Setup Unsubscribe : " + ObscuredPrefs.GetBool("ACCOUNTSTATUS", false));
        // The flag defaults to false, and ScoreManager clears it when an upload returns status
        // 320.
        UnsubscribeButton.SetActive(ObscuredPrefs.GetBool("ACCOUNTSTATUS", false));
    }

    void InitializeSettingsUI(Image buttonImage, bool toggle, Sprite onSprite, Sprite offSprite, System.Action action)
    {
        // The sprite is set before the action runs, so the icon updates even if the action throws.
        buttonImage.sprite = toggle ? onSprite : offSprite;
        action();
    }

    public void ToggleMuteSFX()
    {
        SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
        // Defaults to true as the icon shows, so the first press turns sound off.
        if (ObscuredPrefs.GetBool("SFX", true))
        {
            ObscuredPrefs.SetBool("SFX", false);
            ObscuredPrefs.Save();


        }
        else
        {
            ObscuredPrefs.SetBool("SFX", true);
            ObscuredPrefs.Save();
        }
        SetupSFX();
    }

    public void ToggleMuteBGM()
    {
        SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
        if (ObscuredPrefs.GetBool("BGM", true))
        {
            ObscuredPrefs.SetBool("BGM", false);

            ObscuredPrefs.Save();
            // Turning music off clears looping before unloading. Turning it on sets looping before
            // loading.
            SFXManager.instance.SetLoop(false);
            SFXManager.instance.UnloadBGM();


        }
        else
        {
            ObscuredPrefs.SetBool("BGM", true);

            ObscuredPrefs.Save();
            SFXManager.instance.SetLoop(true);

            SFXManager.instance.LoadBGM();


        }
        SetupBGM();
    }

    public void ToggleVibrate()
    {
        SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
        // The flag defaults to true, matching the icon, so the first press turns vibration off.
        if (ObscuredPrefs.GetBool("VIBRATION", true))
        {
            ObscuredPrefs.SetBool("VIBRATION", false);
        }
        else
        {
            ObscuredPrefs.SetBool("VIBRATION", true);
        }
        ObscuredPrefs.Save();
        SetupVIB();

    }

    public void ToggleControls()
    {
        SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
        // The flag defaults to true, so the first press switches to TAP.
        if (ObscuredPrefs.GetBool("TILT", true))
        {
            ObscuredPrefs.SetBool("TILT", false);
        }
        else
        {
            ObscuredPrefs.SetBool("TILT", true);
        }
        ObscuredPrefs.Save();
        SetupControls();
    }

    public void Unsubscribe()
    {

        // The link comes from the contest telco's data and opens outside the app.
        string url = PelleVio.PelleVio.Instance.GetTelcoData(PelleVio.PelleVio.Instance.ContestTelco).unsubscribeLink;
        Application.OpenURL(url);

    }

}
