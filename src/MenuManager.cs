using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    public Animator MenuObject;

    public LeaderboardManager leaderboardManager;
    public SlideInPanelManager creditsManager;
    public SlideInPanelManager settingsManager;
    public InAppPurchaseManager inAppPurchaseManager;
    public SocialManager socialManager;
    public SlideInPanelManager helpManager;

    public GameObject UIBlocker;
    public GameObject GetLinkRewardPanel;

    public Button DirectBuy;
    public List<Button> MenuButtons;
    public List<Animator> ScalingButtons;


    Coroutine menuAnimationRoutine;
    bool idle = true;

    void Start()
    {
        Time.timeScale = 1;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        if (!ObscuredPrefs.GetBool("NEWSESSION", true)) {
            SFXManager.instance.LoadBGM();
            ObscuredPrefs.SetBool("NEWSESSION", true);
        }

        ObscuredPrefs.DeleteKey("USEHEADSTART");
        ObscuredPrefs.DeleteKey("USESAFETYGEAR");
        ObscuredPrefs.DeleteKey("USEMAGNETBOOST");
        ObscuredPrefs.DeleteKey("USEENERGYBOOST");
        ObscuredPrefs.Save();

        if (string.IsNullOrEmpty(ObscuredPrefs.GetString("FACEBOOKID", string.Empty)))
            ToggleGetFBLinkReward(true);

        if (ObscuredPrefs.GetBool("DAILYGEMSCLAIMED", false))
        {
            DataVault.instance.SharedUIElement.ShowMessage("You have received " + Variables.InGameConstants.DailyGemCount.ToString() + " gems as a daily login reward.");
            ObscuredPrefs.SetBool("DAILYGEMSCLAIMED", false);
            ObscuredPrefs.Save();
        }
    }

    public void ToggleGetFBLinkReward(bool toggle) {
        DataVault.instance.SharedUIElement.ToggleGetFBLinkReward(toggle);
    }

    void CleanAndStartAnimationRoutine(IEnumerator routine) {
        if (menuAnimationRoutine != null) {
            StopCoroutine(menuAnimationRoutine);
            menuAnimationRoutine = null;
        }
        menuAnimationRoutine = StartCoroutine(routine);
    }

    public void Play() {
        DataVault.instance.SharedUIElement.ToggleLoading(true);
        StartCoroutine(PlayRoutine());
    }

    IEnumerator PlayRoutine() {
        DataVault.instance.TrackPlayGame();

        ObscuredPrefs.DeleteKey("LEVEL");
        ObscuredPrefs.SetInt("ROUNDID", ObscuredPrefs.GetInt("ROUNDID" , 0) + 1);
        ObscuredPrefs.DeleteKey("REVIVECOUNT");
        ObscuredPrefs.DeleteKey("STAGE");
        ObscuredPrefs.DeleteKey("CURRENTSCORE");
        ObscuredPrefs.DeleteKey("DISTANCETRAVELLED");
        ObscuredPrefs.Save();

        SFXManager.instance.SetLoop(false);
        SFXManager.instance.UnloadBGM();
        yield return new WaitForSeconds(1.5f);
        SFXManager.instance.ReleaseChannel(Variables.SoundEffects.VUVUZELA, true);
        SFXManager.instance.ReleaseChannel(Variables.SoundEffects.FREESTYLE_SFX, true);
        SceneManager.LoadSceneAsync("Game");
    }

    public void Shop() {
        inAppPurchaseManager.TogglePanel(true);
    }

    IEnumerator ShopRoutine() {
        MenuObject.SetTrigger("menu");
        yield return new WaitForSeconds(0.3f);
        inAppPurchaseManager.TogglePanel(true);
        menuAnimationRoutine = null;
    }

    public void Setting() {
        settingsManager.TogglePanel(true);
    }

    IEnumerator SettingsRoutine() {
        MenuObject.SetTrigger("settings");
        yield return new WaitForSeconds(0.3f);
        settingsManager.TogglePanel(true);
        menuAnimationRoutine = null;
    }

    public void Credits() {

        if (menuAnimationRoutine == null)
            CleanAndStartAnimationRoutine(CreditsRoutine());
    }

    IEnumerator CreditsRoutine() {
        MenuObject.SetTrigger("credits");
        yield return new WaitForSeconds(0.3f);
        creditsManager.TogglePanel(true);
        menuAnimationRoutine = null;
    }

    public void Leaderboards() {
        leaderboardManager.LoadLeaderboard(true);
    }

    IEnumerator LeaderboardRoutine() {
        MenuObject.SetTrigger("rankings");
        yield return new WaitForSeconds(0.3f);
        leaderboardManager.LoadLeaderboard(true);
        menuAnimationRoutine = null;
    }

    public void Share() {
        socialManager.TogglePanel(true);
    }

    IEnumerator ShareRoutine() {
        MenuObject.SetTrigger("menu");
        yield return new WaitForSeconds(0.3f);
        socialManager.TogglePanel(true);
        menuAnimationRoutine = null;
    }

    public void Help() {
        if (menuAnimationRoutine == null)
            CleanAndStartAnimationRoutine(HelpRoutine());
    }

    IEnumerator HelpRoutine() {
        MenuObject.SetTrigger("menu");
        yield return new WaitForSeconds(0.3f);
        helpManager.TogglePanel(true);
        menuAnimationRoutine = null;
    }

    public void TnC() {
        Application.OpenURL("https://www.google.com");
    }

    public void Quit() {
        if (menuAnimationRoutine == null)
            CleanAndStartAnimationRoutine(QuitRoutine());
    }

    IEnumerator QuitRoutine() {
        MenuObject.SetTrigger("menu");
        yield return new WaitForSeconds(0.3f);
        if (BackButtonExit.instance != null)
            BackButtonExit.instance.TogglePrompt(true);
#if UNITY_ANDROID
        else
            System.Diagnostics.Process.GetCurrentProcess().Kill();
#endif
        menuAnimationRoutine = null;
    }

    public void Clicked(Variables.MenuAction menuAction) {
        switch (menuAction) {
            case Variables.MenuAction.PLAY:
                Play();
                break;
            case Variables.MenuAction.SHOP:
                Shop();
                break;
            case Variables.MenuAction.CREDITS:
                Credits();
                break;
            case Variables.MenuAction.RANKINGS:
                Leaderboards();
                break;
            case Variables.MenuAction.EXIT:
                Quit();
                break;
            case Variables.MenuAction.SHARE:
                Share();
                break;
            case Variables.MenuAction.HELP:
                Help();
                break;
        }
    }

    public void ToggleMainMenu(bool show) {
        PrepButtons(show, true);
        CleanAndStartAnimationRoutine(AnimateMainMenu(show, true));
    }

    public void ToggleMainMenuNoSound(bool show) {
        PrepButtons(show, false);
        CleanAndStartAnimationRoutine(AnimateMainMenu(show, false));
    }

    void PrepButtons(bool show, bool sound) {
        if (sound) {
            if (show) {
                SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT);
            } else {
                SFXManager.instance.PlaySound(Variables.SoundEffects.MENURETURN);
            }
        }

        foreach (Animator animator in ScalingButtons) {
            animator.SetTrigger("scale");
        }

    }

    IEnumerator AnimateMainMenu(bool show, bool sound) {
        yield return new WaitForSeconds(0.5f);
        MenuObject.SetTrigger("menu");
        DirectBuy.interactable = true;
        menuAnimationRoutine = null;
    }
}
