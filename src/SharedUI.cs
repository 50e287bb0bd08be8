/*
 * Provides a shared UI layer with panels for loading, errors, retries, reconnecting, purchase
 * notices and the Facebook link reward, plus the menu's 3D player preview. Other scripts reach it
 * through DataVault.instance.SharedUIElement. The retry flow keeps one stored action:
 * ToggleRetryLastAPI replaces it and shows the panel, and RetryLastAPI runs it. LevelLoaded
 * prepares the scene by build index. GetLinkReward steps through Facebook init, login and the
 * reward claim, then posts through its own polling DoAPICall.
 */
using Assets.Modules.Utility_Module;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using Pathfinding.Serialization.JsonFx;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SharedUI : MonoBehaviour
{
    public GameObject SelectControlSchemePanel;
    public GameObject UpdateAppPrompt;
    public Camera PreviewCamera;
    public SkinnedMeshRenderer DressModel;
    public SkinnedMeshRenderer OutfitRenderer;
    public SkinnedMeshRenderer ShoeRenderer;
    public SkinnedMeshRenderer SocksRenderer;
    public List<GameObject> HairTransforms;
    public GameObject Menu3DBackground;
    public GameObject Loading;
    public GameObject PurchaseNotification;
    public GameObject PurchasePendingTab;
    public GameObject PurchaseSuccessTab;
    public GameObject Errorbox;
    public GameObject ReconnectPanel;
    public GameObject RetryAPIPanel;
    public GameObject GetFBLinkReward;
    public Text Errortext;
    public Text OnNonUserSubscribeMessage;
    public UnityEvent OnNewUserSubscribe;
    public UnityEvent OnNonUserSubscribe;
    public UnityEvent OnFailedSubscription;
    public UnityEvent OnConfirmSubscription;

    public UnityEvent RetryAPIEvent;

    public void ToggleMenu3DBackground(bool toggle)
    {
        Menu3DBackground.SetActive(toggle);
    }
    public void DoUpdateApp()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.leagueofstrikers");
    }
    public void ToggleLoading(bool toggle)
    {
        Loading.gameObject.SetActive(toggle);
    }

    public void TogglePurchaseNotification(bool toggle, bool pending)
    {
        if (toggle)
        {
            PurchaseNotification.gameObject.SetActive(toggle);
            // When shown, exactly one tab is visible, chosen by pending; when hidden, both tabs
            // and the notice close.
            PurchasePendingTab.SetActive(pending);
            PurchaseSuccessTab.SetActive(!pending);
        }
        else
        {
            PurchasePendingTab.SetActive(toggle);
            PurchaseSuccessTab.SetActive(toggle);
            PurchaseNotification.gameObject.SetActive(toggle);
        }

    }

    public void ToggleReconnect(bool toggle)
    {
        // The loading overlay is always the opposite of the reconnect panel, and any error box is
        // closed.
        ToggleLoading(!toggle);
        Errorbox.SetActive(false);
        ReconnectPanel.SetActive(toggle);
    }

    public void ToggleGetFBLinkReward(bool toggle)
    {
        GetFBLinkReward.SetActive(toggle);
    }

    public void ShowMessage(string error)
    {
        Errortext.text = error;
        Errorbox.SetActive(true);
    }

    public void HideError()
    {
        Errorbox.SetActive(false);
    }

    void Start()
    {
        try
        {
            // Any exception from playing the sound is logged so that the rest of the scene is not
            // stopped.
            SFXManager.instance.PlaySound(Variables.SoundEffects.VUVUZELA, true, SFXManager.FadeMode.NOFADE, 0.1f, 0.1f);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void LevelLoaded(int buildindex)
    {
        switch (buildindex)
        {
            // The Menu scene turns on the preview camera and background and dresses the model. The
            // Game scene only hides loading and the background.
            case Variables.LevelNames.Menu:
                PreviewCamera.gameObject.SetActive(true);

                ToggleMenu3DBackground(true);

                ToggleLoading(false);

                SetupPlayerModel();

                break;
            case Variables.LevelNames.Game:
                ToggleLoading(false);
                ToggleMenu3DBackground(false);
                break;
        }
    }

    public void SetupPlayerModel()
    {
        foreach (var hairWear in HairTransforms)
        {
            // A hair object stays active only if its material texture is the same object as the
            // applied HAIRBAND texture.
            if (hairWear.GetComponent<SkinnedMeshRenderer>().material.mainTexture == DataVault.instance.AppliedTexture[Variables.EquipmentType.HAIRBAND])
            {
                hairWear.SetActive(true);
            }
            else
            {
                hairWear.SetActive(false);
            }
        }


        // The dictionary indexer throws if an equipment type has no applied texture.
        OutfitRenderer.material.mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.UNIFORM];
        ShoeRenderer.material.mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.SHOES];
        SocksRenderer.material.mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.SOCKS];
    }
    public void Toggle3G(bool toggle)
    {
        ShowMessage("Turn off your wifi connection and turn on your mobile data and ensure that connection is stable.");
    }

    public void ToggleNonUserSubscribe()
    {
        OnNonUserSubscribe.Invoke();
    }

    public void ToggleSubscribe()
    {
        OnNewUserSubscribe.Invoke();
    }

    public void ToggleRetryLastAPI(System.Action action)
    {
        // Only the latest retry action is kept, so an earlier failure's retry is dropped.
        RetryAPIEvent.RemoveAllListeners();
        RetryAPIEvent.AddListener(() =>
        {
            action();
        });

        RetryAPIPanel.SetActive(true);
    }

    public void RetryLastAPI()
    {
        RetryAPIEvent.Invoke();
    }
    public void ConfirmSubscription()
    {
        FindObjectOfType<AccountManager>().LinkTelco();
    }

    public void ToggleOffSubscription()
    {
        OnFailedSubscription.Invoke();
    }

    public void GetLinkReward()
    {
        ToggleGetFBLinkReward(false);
        // The method calls itself again after each step: an uninitialized SDK runs Init and then
        // retries, and a logged-out user logs in and then retries. Only a logged-in user reaches
        // the claim.
        if (FB.IsInitialized)
        {
            ToggleLoading(false);
            if (FB.IsLoggedIn)
            {
                StartCoroutine(DoAPICall("GetFBReward", API.ClaimFBCredits(), (jsonstring) =>
                {
                    // A null result is replaced with a new LinkRewardJSON so the switch still
                    // runs.
                    var response = JsonReader.Deserialize<LinkRewardJSON>(jsonstring) ?? new LinkRewardJSON();
                    switch (response.status)
                    {
                        case "200":
                            ObscuredPrefs.SetString("FACEBOOKID", AccessToken.CurrentAccessToken.UserId);
                            // Status 200 saves the Facebook user id and the credit from the
                            // response, then refreshes the currency display.
                            ObscuredPrefs.SetInt("premium_leagueofstrikers", response.data.credit);
                            ObscuredPrefs.Save();
                            FindObjectOfType<InAppPurchaseManager>().UpdateCurrencyCounters();
                            ShowMessage("Linking success!");
                            break;
                        default:
                            // On failure the user is logged out and the reward prompt returns, so
                            // the user can try again.
                            FB.LogOut();
                            ToggleGetFBLinkReward(true);
                            ShowMessage("Linking failed. Please try again later.");
                            break;
                    }

                }));
            }
            else
            {
                var perms = new List<string>() { "email" };
                ToggleLoading(true);

                FB.LogInWithReadPermissions(perms, result =>
                    {
                        // The callback checks the login state, not the result object, to decide
                        // whether to proceed.
                        if (FB.IsLoggedIn)
                        {
                        GetLinkReward();
                        }
                        else
                        {
                            FB.LogOut();
                            ToggleGetFBLinkReward(true);
                            ShowMessage("Login failed. You need to be logged in to Facebook to proceed.");
                            ToggleLoading(false);
                        }
                    });
            }
        }
        else
        {
            ToggleLoading(true);


            FB.Init(() =>
            {
                GetLinkReward();
            });
        }
    }
    public void OpenTelcoPage()
    {
        Application.OpenURL("http://www.telco.example/en/personal/whats-new.html");
    }

    protected IEnumerator DoAPICall(string debugName, WWWForm form, System.Action<string> CallBackString)
    {
        ToggleLoading(true);
        HideError();
        // The post starts only after a fixed 3-second wait behind the loading overlay.
        yield return new WaitForSeconds(3f);
        string finalresponse = string.Empty;
        DataVault.instance.StartPostCall(API.instance.SERVER_URL, form);
        // Polls in unscaled real time for up to 10 seconds until DataVault holds a response, so a
        // paused timeScale does not stall it.
        float timeout = Time.realtimeSinceStartup + 10;
        while (Time.realtimeSinceStartup < timeout && DataVault.instance.LocalResponse().Equals(string.Empty))
        {
            yield return null;
        }

        // After a timeout DataVault.Timeout runs, and the callback still receives an empty string.
        if (Time.realtimeSinceStartup > timeout && DataVault.instance.LocalResponse().Equals(string.Empty))
        {
            DataVault.instance.Timeout();
        }



        if (!DataVault.instance.LocalResponse().Equals(string.Empty))
        {
            finalresponse = DataVault.instance.LocalResponse();
        }

        ToggleLoading(false);
        CallBackString(finalresponse);

    }
}
