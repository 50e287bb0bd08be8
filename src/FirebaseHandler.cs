/*
 * Keeps one persistent instance that sets up Firebase Cloud Messaging, checks the Android device
 * for root, and posts token and campaign data to the game server. Start verifies Firebase
 * dependencies, repairing them asynchronously if needed, then subscribes to token and message
 * events. A changed FCM token is saved in ObscuredPrefs, and LinkFirebase sends it with the stored
 * TOKEN value. A message whose deeplink is Campaign stores its campaign ID and posts a claim at
 * once. Both posts go through DoAPICall, which shows the shared loading indicator until the
 * response arrives.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Firebase;
using Firebase.Messaging;
using System.Threading.Tasks;
using CodeStage.AntiCheat.ObscuredTypes;
using Assets.Modules.Utility_Module;
using Pathfinding.Serialization.JsonFx;

public class FirebaseHandler : MonoBehaviour
{
    public GameObject caughtPanel;

    public GameObject firebaseCampaignPanel;

    public SFXManager mSFXManager;

    private bool isGameRunning = false;

    public bool isRootOrJailbreak;

    /// <summary>
    /// Set by the first instance to wake. Later copies destroy themselves in Awake, so Instance
    /// refers to the surviving object across scene loads.
    /// </summary>
    private static FirebaseHandler instance;
    public static FirebaseHandler Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// DontDestroyOnLoad keeps the first instance alive across scenes. A duplicate, such as one
    /// from a reloaded scene, destroys its whole GameObject, so other components on that object go
    /// too.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);            
        }
        else
        {
            if (this != instance)
                Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Starts as UnavailableOther and is overwritten by each dependency check in Start.
    /// </summary>
    DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

    // Start is called before the first frame update
    void Start()
    {
        // When dependencies are missing, FixDependenciesAsync runs and Start goes on to the root
        // check without waiting. The event subscription may therefore happen after Start returns,
        // and it does not happen at all if the recheck still fails.
        dependencyStatus = FirebaseApp.CheckDependencies();
        if (dependencyStatus != DependencyStatus.Available)
        {
            FirebaseApp.FixDependenciesAsync().ContinueWith(delegate (Task task)
            {
                dependencyStatus = FirebaseApp.CheckDependencies();
                if (dependencyStatus == DependencyStatus.Available)
                {
                    InitializeFirebase();
                }
                else
                {
                    Debug.LogError("Could not resolve all Firebase dependencies: " + dependencyStatus);
                }
            });
        }
        else
        {
            InitializeFirebase();
        }

        // A rooted result shows caughtPanel and skips ProcessStart on the sound manager; otherwise
        // the sound manager is started. Each branch tolerates an unassigned reference.
        isRootOrJailbreak = check_RootDevices();
        if (isRootOrJailbreak)
        {
            if (caughtPanel != null)
            {
                caughtPanel.SetActive(true);
            }
        }
        else
        {
            if (mSFXManager != null)
            {
                mSFXManager.ProcessStart();
            }
        }

        // The result is stored under isRoot in either case, so a false result overwrites an
        // earlier true.
        ObscuredPrefs.SetBool("isRoot", isRootOrJailbreak);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Asks an Android Java class's singleton whether the device is rooted. Where the Java bridge,
    /// the class or the method cannot be reached, the exception is swallowed and false is returned.
    /// </summary>
    bool check_RootDevices()
    {
        try
        {
            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

            AndroidJavaClass cls = new AndroidJavaClass("com.melrevex.telcomanager.RootDetection");

            AndroidJavaObject inst = cls.CallStatic<AndroidJavaObject>("instance");

            bool callBool = inst.Call<bool>("isDeviceRooted");

            return callBool;
        }
        catch (Exception)
        {
            return false;
        }
    }

    bool check_jailbroken()
    {
        string[] paths = {    "/Applications/Cydia.app",
"/private/var/lib/cydia",
"/private/var/tmp/cydia.log",
"/System/Library/LaunchDaemons/com.saurik.Cydia.Startup.plist",
"/usr/libexec/sftp-server",
"/usr/bin/sshd",
"/usr/sbin/sshd",
"/Applications/FakeCarrier.app",
"/Applications/SBSettings.app",
"/Applications/WinterBoard.app"};

        bool jailbroken = false;
        for (int i = 0; i < paths.Length; i++)
        {
            if (System.IO.File.Exists(paths[i]))
            {
                jailbroken = true;
            }
        }
        return jailbroken;
    }

    /// <summary>
    /// Subscribes the two handlers. It is reached once from Start or its continuation; a second
    /// call would register each handler twice.
    /// </summary>
    private void InitializeFirebase()
    {
        FirebaseMessaging.TokenReceived += OnTokenReceived;
        FirebaseMessaging.MessageReceived += OnMessageReceived;
    }

    /// <summary>
    /// Posts the campaign only when isFirebaseCampaign is set and campaignID already holds a value.
    /// Otherwise it does nothing.
    /// </summary>
    public void firebaseProcess()
    {
        if (isFirebaseCampaign)
        {
            if (!String.IsNullOrEmpty(campaignID))
            {
                PostBackFirebaseCampaign();
            }
        }
    }

    /// <summary>
    /// Logs the token only in debug builds. A token that differs from the one saved under
    /// FIREBASETOK;EN replaces it and is saved at once, so LinkFirebase later sends the newest
    /// token.
    /// </summary>
    public void OnTokenReceived(object sender, TokenReceivedEventArgs e)
    {
        if (Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log("FCM key = " + e.Token);
        }

        if (!e.Token.Equals(ObscuredPrefs.GetString("FIREBASETOK;EN")))
        {
            ObscuredPrefs.SetString("FIREBASETOK;EN", e.Token);
            ObscuredPrefs.Save();

            needLinkFirebase = true;
        }        
    }

    private bool needLinkFirebase = false;

    /// <summary>
    /// Filled from a Campaign message and read by GetFirebaseCampaignForm, so it must be set before
    /// PostBackFirebaseCampaign builds its form.
    /// </summary>
    private string campaignID;

    public bool isFirebaseCampaign = false;

    public string firebaseAction = String.Empty;

    /// <summary>
    /// Only messages carrying a deeplink are handled, and firebaseAction keeps the latest deeplink
    /// value even when it is not Campaign. A Campaign message is posted only if it has a CampaignId
    /// and a TOKEN value is stored; otherwise campaignID stays unchanged.
    /// </summary>
    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        if (e.Message.Data.ContainsKey("deeplink"))
        {
            firebaseAction = e.Message.Data["deeplink"];

            if (firebaseAction.Equals("Campaign"))
            {
                if (e.Message.Data.ContainsKey("CampaignId"))
                {
                    if (!String.IsNullOrEmpty(ObscuredPrefs.GetString("TOKEN")))
                    {
                        campaignID = e.Message.Data["CampaignId"];                        

                        PostBackFirebaseCampaign();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing unless both the stored TOKEN and the FCM token are non-empty. Exceptions thrown
    /// while building or sending the request are printed, not rethrown.
    /// </summary>
    public void LinkFirebase()
    {
        try
        {
            string token = ObscuredPrefs.GetString("TOKEN");
            string FCM = ObscuredPrefs.GetString("FIREBASETOK;EN");

            if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(FCM))
            {
                DoAPICall(                
                    "Link Firebase",
                    GenerateFirebaseForm(token, FCM),
                    (response) =>
                    {
                        GenericJSON jsonResult = new GenericJSON();
                        try
                        {
                            jsonResult = JsonReader.Deserialize<GenericJSON>(response);
                        }
                        catch
                        {
                            // A response that cannot be parsed becomes status 999 with the raw
                            // text kept in result, so it lands in the default failure branch.
                            jsonResult.status = "999";
                            jsonResult.result = response;
                            jsonResult.description = "API Call Failed";
                        }
                        switch (jsonResult.status)
                        {
                            case "200":
                                Debug.Log("Successful Link Firebase");
                                break;
                            default:
                                Debug.Log("Failed Link Firebase : " + response);
                                break;
                        }
                    }
                );
            }
        }
        catch (Exception e)
        {
            UnityEngine.MonoBehaviour.print(e.Message);
        }
    }

    void PostBackFirebaseCampaign()
    {
        // The TOKEN value is read fresh, and campaignID is sent as it stands at call time. Only
        // statuses 200, 320 and 330 get their own log lines; any other status logs the raw
        // response.
        string token = ObscuredPrefs.GetString("TOKEN");

        DoAPICall(
            "Post Firebase Campaign",
            GetFirebaseCampaignForm(token),
            (response) =>
            {
                GenericJSON jsonResult = new GenericJSON();
                try
                {
                    jsonResult = JsonReader.Deserialize<GenericJSON>(response);
                }
                catch
                {
                    jsonResult.status = "999";
                    jsonResult.result = response;
                    jsonResult.description = "API Call Failed";
                }
                switch (jsonResult.status)
                {
                    case "200":
                        Debug.Log("Post Firebase Campaign Success");
                        break;
                    case "320":
                        Debug.Log("Post Firebase Campaign Failed" + " : [320] Campaign Not Available");
                        break;
                    case "330":
                        Debug.Log("Post Firebase Campaign Failed" + " : [330] Already Claim");
                        break;
                    default:
                        Debug.Log("Post Firebase Campaign Failed" + " : " + response);
                        break;
                }
            }
        );
    }

    //FORM CONSTRUCTORS
    private WWWForm GenerateFirebaseForm(string token, string FCM)
    {
        // Builds the link request. The action field c is do_link_firebase, and the device model is
        // sanitised before sending.
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("token", token);
        wwwForm.AddField("c", "do_link_firebase");
        // Strips every character outside ASCII letters and digits and lowercases the rest, so a
        // model "AB-12 x" becomes "ab12x". A model with no such characters is sent as "empty".
        var device_model = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]").Replace(UnityEngine.SystemInfo.deviceModel, string.Empty).ToLowerInvariant();
        if (string.IsNullOrEmpty(device_model))
        {
            wwwForm.AddField("device_model", "empty");
        }
        else
        {
            wwwForm.AddField("device_model", device_model);
        }
        wwwForm.AddField("game_id", API.instance.GAME_ID);
        wwwForm.AddField("firebase_id", FCM);

        return wwwForm;
    }

    private WWWForm GetFirebaseCampaignForm(string token)
    {
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("game_id", API.instance.GAME_ID);
        // Same sanitising as the link form. The campaign form carries no c field and adds
        // campaign_id instead.
        var device_model = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]").Replace(UnityEngine.SystemInfo.deviceModel, string.Empty).ToLowerInvariant();
        if (string.IsNullOrEmpty(device_model))
        {
            wwwForm.AddField("device_model", "empty");
        }
        else
        {
            wwwForm.AddField("device_model", device_model);
        }
        wwwForm.AddField("token", token);
        wwwForm.AddField("campaign_id", campaignID);
        return wwwForm;
    }

    //API HANDLER
    #region API
    protected void DoAPICall(string debugName, WWWForm form, UnityAction<string> CallBackString)
    {
        // The loading indicator is turned on and any error is hidden before the post. The
        // indicator is turned off inside the response callback, before the caller's callback
        // receives the raw response string.
        DataVault.instance.SharedUIElement.ToggleLoading(true);
        DataVault.instance.SharedUIElement.HideError();
        UnirxConnection.getInstance().callPostConnection(API.instance.SERVER_URL, debugName, form,
            (resultResponse) =>
            {
                DataVault.instance.SharedUIElement.ToggleLoading(false);
                CallBackString(resultResponse);
            }
        );
    }
    #endregion API

}
