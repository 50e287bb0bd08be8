/*
 * Keeps one persistent DataVault across scenes and acts as the hub for startup, equipment
 * textures, network calls through an Android plugin, and analytics. Startup runs PrepStartProcess,
 * which either continues straight to StartProcess or waits for SelectControlScheme. StartProcess
 * resets per-run prefs and calls SetupEquipment, which fills AppliedTexture and then loads the
 * next scene. HTTP posts are handed to the plugin by StartPostCall, which first clears
 * localresponse. The reply arrives through onResponse, and callers poll LocalResponse until it is
 * non-empty or they give up and call Timeout.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Pathfinding.Serialization.JsonFx;
using CodeStage.AntiCheat.ObscuredTypes;

public class DataVault : MonoBehaviour
{
    #region DLLImport Call

    [DllImport("__Internal")]
    private static extern bool isConnectedToWiFi();

    [DllImport("__Internal")]
    private static extern bool isConnectedToMobile();

    [DllImport("__Internal")]
    private static extern bool isNetworkStable();
    #endregion

    [SerializeField]
    public string version_number;
    /// <summary>
    /// These plugin handles are set only in InitializeAndroidPlugin. Check3G, StartPostCall and
    /// Timeout all dereference _pluginObject, so they need Awake to have run on the surviving
    /// instance.
    /// </summary>
    private AndroidJavaClass _unityClass;
    private AndroidJavaClass _pluginClass;
    private AndroidJavaObject _pluginObject;
    private AndroidJavaObject _pluginContext;
    /// <summary>
    /// Holds the first DataVault to wake. Any later copy destroys itself in Awake, so every caller
    /// reaches this one object.
    /// </summary>
    public static DataVault instance;

    /// <summary>
    /// Returns the plugin object for OBJECT or the activity context for CONTEXT. Any other enum
    /// value returns null.
    /// </summary>
    public AndroidJavaObject androidObject(Variables.AndroidObjectType objectType)
    {
        switch(objectType)
        {
            case Variables.AndroidObjectType.OBJECT:
                return _pluginObject;
            case Variables.AndroidObjectType.CONTEXT:
                return _pluginContext;            
        }

        return null;
    }

    public List<StoreEntry> ActiveStores;
    public Variables.Providers ContestProvider;
    public ObscuredBool isGameLord;
    /// <summary>
    /// When set, PrepStartProcess wipes every ObscuredPrefs key before reading TILT. The
    /// control-scheme panel then appears again and all saved equipment falls back to the defaults.
    /// </summary>
    public ObscuredBool ClearData;
    /// <summary>
    /// Holds the last plugin reply. The empty string means no reply yet, which is the signal the
    /// poll in SocialManager_Ingame.DoAPICall waits on.
    /// </summary>
    ObscuredString localresponse;
    public List<EquipmentAssetList> EquipmentAssetListReference;
    public List<PurchasablePowerupsDefinition> PurchasablePowerupsDefinitionReference;
    /// <summary>
    /// Rebuilt from scratch in SetupEquipment on every StartProcess, with one entry per equipment
    /// slot.
    /// </summary>
    public Dictionary<Variables.EquipmentType, Texture> AppliedTexture;
    public Texture DefaultJersey;
    public Texture DefaultHairband;
    public Texture DefaultSocks;
    public Texture DefaultShoes;
    public Sprite PremiumCurrencyIcon;

    public SharedUI SharedUIElement;

    /// <summary>
    /// The first instance survives scene loads and sets up the plugin. Duplicates created when a
    /// scene holding a DataVault reloads are destroyed, so the plugin is set up only once.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(this.gameObject);
            instance = this;

            InitializeAndroidPlugin();
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Forwards the loaded build index to the shared UI when one is assigned.
    /// </summary>
    void OnLevelWasLoaded(int buildindex)
    {
        if (SharedUIElement != null)
            SharedUIElement.LevelLoaded(buildindex);
    }

    public void PrepStartProcess()
    {
        API.SendLog(89, "DataVault.cs");
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID("YOUR_APPSFLYER_APP_ID");

        /*INIT afsdk after setting appid*/
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");

        if (ClearData)
        {
            ObscuredPrefs.DeleteAll();
            ObscuredPrefs.Save();
        }

        // Only the presence of TILT matters here, not its value. Without it, loading is hidden and
        // the scheme picker is shown, and the player's choice comes back through
        // SelectControlScheme.
        if (ObscuredPrefs.HasKey("TILT"))
        {
            StartProcess();
        }
        else
        {
            SharedUIElement.ToggleLoading(false);
            SharedUIElement.SelectControlSchemePanel.SetActive(true);
        }

        API.SendLog(118, "DataVault.cs");
    }

    /// <summary>
    /// Saves the chosen scheme so later launches skip the picker, then joins the same path as a
    /// returning player.
    /// </summary>
    public void SelectControlScheme(bool tilt)
    {
        ObscuredPrefs.SetBool("TILT", tilt);
        StartProcess();
    }

    public void StartProcess()
    {
        API.SendLog(127, "DataVault.cs");
        SharedUIElement.ToggleLoading(true);
        SharedUIElement.SelectControlSchemePanel.SetActive(false);

        // The per-run keys are removed so the next run starts from zero. ROUNDID is written only
        // when absent, so an existing round counter carries over between sessions.
        ObscuredPrefs.SetBool("NEWSESSION", true);
        ObscuredPrefs.DeleteKey("CURRENTPOINTS");
        ObscuredPrefs.DeleteKey("CURRENTSCORE");
        ObscuredPrefs.DeleteKey("DISTANCETRAVELLED");
        ObscuredPrefs.DeleteKey("STAGE");
        ObscuredPrefs.DeleteKey("USEHEADSTART");
        ObscuredPrefs.DeleteKey("USESAFETYGEAR");
        ObscuredPrefs.DeleteKey("USEMAGNETBOOST");
        ObscuredPrefs.DeleteKey("USEENERGYBOOST");
        ObscuredPrefs.DeleteKey("LEVEL");
        ObscuredPrefs.DeleteKey("REVIVECOUNT");
        if (!ObscuredPrefs.HasKey("ROUNDID"))
            ObscuredPrefs.SetInt("ROUNDID", 0);
        API.SendLog(144, "DataVault.cs");
        // The reset keys are flushed before SetupEquipment starts the scene change.
        ObscuredPrefs.Save();

        SetupEquipment();
    }

    /// <summary>
    /// Linear search that returns the first list whose EquipType matches, or null if none does.
    /// GetEquipmentTexture dereferences the result, so every type it is asked for needs a list
    /// here.
    /// </summary>
    public EquipmentAssetList GetAssetList(Variables.EquipmentType equipmentType)
    {
        foreach (EquipmentAssetList eal in EquipmentAssetListReference)
        {
            if (eal.EquipType.Equals(equipmentType))
            {
                return eal;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns true only for a mobile-data connection. WiFi is checked first and wins when both are
    /// reported, and having neither also gives false.
    /// </summary>
    public bool Check3G()
    {
        if (_pluginObject.Call<bool>("isConnectedWifi", _pluginContext))
            return false;
        else if (_pluginObject.Call<bool>("isConnectedMobile", _pluginContext))
            return true;
        else
            return false;
    }

    /// <summary>
    /// Matches the saved name against each texture's name in that slot's list. An unknown name
    /// falls back to the slot's default texture rather than null.
    /// </summary>
    public Texture GetEquipmentTexture(Variables.EquipmentType equipmentType, string texturename)
    {
        foreach (EquipmentData ed in GetAssetList(equipmentType).EquipmentDataList)
        {
            if (ed.EquipmentTexture.name.Equals(texturename))
            {
                return ed.EquipmentTexture;
            }
        }

        return GetDefaultTexture(equipmentType);
    }

    /// <summary>
    /// Gives the inspector-assigned default for the four known slots and null for any other type.
    /// </summary>
    Texture GetDefaultTexture(Variables.EquipmentType equipmentType)
    {
        switch (equipmentType)
        {
            case Variables.EquipmentType.UNIFORM:
                {
                    return DefaultJersey;
                }
            case Variables.EquipmentType.HAIRBAND:
                {
                    return DefaultHairband;
                }
            case Variables.EquipmentType.SHOES:
                {
                    return DefaultShoes;
                }
            case Variables.EquipmentType.SOCKS:
                {
                    return DefaultSocks;
                }
        }

        return null;
    }

    /// <summary>
    /// Each slot reads its saved texture name, with the default texture's name as the fallback. For
    /// example, with no EQUIPPEDSHOE key the name of DefaultShoes is searched in the SHOES list,
    /// and if it is missing there GetEquipmentTexture returns DefaultShoes anyway. The defaults
    /// must be assigned, because .name is read on them.
    /// </summary>
    void SetupEquipment()
    {
        API.SendLog(215, "DataVault.cs");
        AppliedTexture = new Dictionary<Variables.EquipmentType, Texture>();

        AppliedTexture[Variables.EquipmentType.UNIFORM] = GetEquipmentTexture(Variables.EquipmentType.UNIFORM, ObscuredPrefs.GetString("EQUIPPEDJERSEY", GetDefaultTexture(Variables.EquipmentType.UNIFORM).name));
        AppliedTexture[Variables.EquipmentType.HAIRBAND] = GetEquipmentTexture(Variables.EquipmentType.HAIRBAND, ObscuredPrefs.GetString("EQUIPPEDHAIRBAND", GetDefaultTexture(Variables.EquipmentType.HAIRBAND).name));
        AppliedTexture[Variables.EquipmentType.SHOES] = GetEquipmentTexture(Variables.EquipmentType.SHOES, ObscuredPrefs.GetString("EQUIPPEDSHOE", GetDefaultTexture(Variables.EquipmentType.SHOES).name));
        AppliedTexture[Variables.EquipmentType.SOCKS] = GetEquipmentTexture(Variables.EquipmentType.SOCKS, ObscuredPrefs.GetString("EQUIPPEDSOCKS", GetDefaultTexture(Variables.EquipmentType.SOCKS).name));

        if (SharedUIElement != null)
            SharedUIElement.SetupPlayerModel();

        API.SendLog(248, "DataVault.cs");
        StartCoroutine(LoadNext());
    }

    /// <summary>
    /// Waits 1.5 seconds, then loads the scene one build index after the current one. A scene must
    /// therefore follow the current one in the build list.
    /// </summary>
    IEnumerator LoadNext()
    {
        API.SendLog(253, "DataVault.cs");
        yield return new WaitForSeconds(1.5f);
        SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + 1);
        API.SendLog(256, "DataVault.cs");
    }

    /// <summary>
    /// The current activity is fetched first because the plugin singleton needs it passed through
    /// setContext before any Call that uses the context.
    /// </summary>
    void InitializeAndroidPlugin()
    {
        _unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        _pluginClass = new AndroidJavaClass("com.melrevex.telcomanager.MainActivity");

        _pluginContext = _unityClass.GetStatic<AndroidJavaObject>("currentActivity");
        _pluginObject = _pluginClass.CallStatic<AndroidJavaObject>("instance");
        _pluginObject.Call("setContext", _pluginContext);
    }

    public ObscuredString LocalResponse()
    {
        return localresponse;
    }

    public void pluginDebug(string debugResponse)
    {

    }

    /// <summary>
    /// Emptying the reply lets pollers tell a fresh answer from the previous one.
    /// </summary>
    public void ResetResponse()
    {
        localresponse = string.Empty;
    }

    /// <summary>
    /// A reply that parses and has a status is stored verbatim. A reply with a missing status, or
    /// one that throws while parsing, is replaced by a built failure JSON with status "404". As a
    /// result a poller always receives a non-empty string once the plugin answers.
    /// </summary>
    public void onResponse(string response)
    {
        try
        {
            GenericJSON res = JsonReader.Deserialize<GenericJSON>(response);

            if (res.status == null)
            {
                GenericJSON errorResult = new GenericJSON();
                errorResult.status = "404";
                errorResult.description = "Unexpected error.";
                errorResult.result = "failed";

                localresponse = JsonWriter.Serialize(errorResult);
            }
            else
            {
                localresponse = response;
            }
        }
        catch
        {
            GenericJSON errorResult = new GenericJSON();
            errorResult.status = "404";
            errorResult.description = "Unexpected error.";
            errorResult.result = "failed";

            localresponse = JsonWriter.Serialize(errorResult);
        }
    }

    /// <summary>
    /// The response is cleared before the call so a stale reply is not read as this one's. The form
    /// body is passed to the plugin as a UTF-8 string.
    /// </summary>
    public void StartPostCall(string url, WWWForm form)
    {
        ResetResponse();
        _pluginObject.Call("DoPost", url, System.Text.Encoding.UTF8.GetString(form.data));
    }

    /// <summary>
    /// The header dictionary must contain an "Authorization" key. Its indexer throws
    /// KeyNotFoundException otherwise, and only that one header is forwarded.
    /// </summary>
    public void StartPostCall(string url, WWWForm form, Dictionary<string, string> header)
    {
        ResetResponse();
        _pluginObject.Call("DoPost", url, System.Text.Encoding.UTF8.GetString(form.data), "Authorization", header["Authorization"]);
    }

    /// <summary>
    /// Clears the reply before telling the plugin to stop, so any poller keeps seeing empty.
    /// </summary>
    public void Timeout()
    {
        ResetResponse();
        _pluginObject.Call("DoTimeout");
    }

    /// <summary>
    /// Providers are tested in enum declaration order, and the first whose lowercase name occurs
    /// anywhere inside the lowercase APIType wins. If none matches, FREE is used. Only one provider
    /// case selects ActiveStores[1], so ActiveStores needs at least two entries whenever that
    /// provider can match.
    /// </summary>
    public StoreEntry GetStore(string APIType)
    {
        Variables.Providers storeProvider = Variables.Providers.FREE;

        foreach (Variables.Providers providerEnum in Enum.GetValues(typeof(Variables.Providers)))
        {
            if (APIType.ToLowerInvariant().Contains(providerEnum.ToString().ToLowerInvariant()))
            {
                storeProvider = providerEnum;
                break;
            }
        }

        int storeindex = 0;
        switch (storeProvider)
        {
            case Variables.Providers.MELREVEX:
            case Variables.Providers.FENTETOR:
                storeindex = 0;
                break;
            case Variables.Providers.QUALAZO:
                storeindex = 1;
                break;
            default:
                storeindex = 0;
                break;
        }

        return ActiveStores[storeindex];
    }

    /// <summary>
    /// Hides the reconnect panel and restarts from the launch scene.
    /// </summary>
    public void Reconnect()
    {
        SharedUIElement.ToggleReconnect(false);

        SceneManager.LoadSceneAsync(Variables.LevelNames.Launch);
    }

    /// <summary>
    /// Callers supply the whole step list. The list is replaced, not copied, so later changes to
    /// the caller's list show through here.
    /// </summary>
    List<Action> UploadScoreSequence = new List<Action>();

    public void SetUploadScoreSequence(List<Action> actions)
    {
        UploadScoreSequence = actions;
    }

    /// <summary>
    /// Runs step currentstep, which must be a valid index into the list set by
    /// SetUploadScoreSequence.
    /// </summary>
    public void UploadScoreFlow(int currentstep)
    {
        UploadScoreSequence[currentstep]();
    }

    /// <summary>
    /// The pause moment is saved as a local-time string and parsed back on resume, then the key is
    /// removed. A resume without a saved time does nothing.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            ObscuredPrefs.SetString("PauseTime", System.DateTime.Now.ToString());
        }
        else
        {
            if (ObscuredPrefs.HasKey("PauseTime"))
            {
                System.DateTime oldDate = System.DateTime.Parse(ObscuredPrefs.GetString("PauseTime"));
                System.DateTime newDate = System.DateTime.Now;

                // The long division truncates before the float conversion, so 119.9 seconds counts
                // as 119 and shows no prompt. A three-minute pause counts as 180 seconds and opens
                // the reconnect panel.
                long elapsedTicks = newDate.Ticks - oldDate.Ticks;
                float elapsedSeconds = elapsedTicks / TimeSpan.TicksPerSecond;
                if(elapsedSeconds >= 120)
                {
                    instance.SharedUIElement.ToggleReconnect(true);
                    instance.SharedUIElement.ShowMessage("You have went idle for too long. Please restart the game.");
                }

                ObscuredPrefs.DeleteKey("PauseTime");
            }
        }
    }

    #region GoogleAnalytics

    /// <summary>
    /// Sends one screen hit carrying the player name, round, user id and the LV1 to LV15 values,
    /// then dispatches immediately. Missing LV keys report "0", and a missing REVIVECOUNT reports
    /// -1.
    /// </summary>
    public void SendProgressReport()
    {
        string device = "[none]";
        #region DevicePlatform
        device = "[Android]";
        #endregion

        // Seconds since the fixed epoch in the code, truncated to an int. The same value is sent
        // as dimension 2 and metric 1.
        TimeSpan t = DateTime.UtcNow - new DateTime(2001, 1, 1);
        int timestamp = (int)t.TotalSeconds;

        GoogleAnalyticsV3.instance.LogScreen(new AppViewHitBuilder()
                     .SetScreenName("Analytics.V2")
                     .SetCustomDimension(1, ObscuredPrefs.GetString("DISPLAYNAME", "UNKNOWN***PKMN"))
                     .SetCustomDimension(2, timestamp.ToString())
                     .SetCustomDimension(3, ObscuredPrefs.GetInt("ROUNDID", -999).ToString())
                     .SetCustomDimension(4, ObscuredPrefs.GetInt("USERID", -1).ToString())
                     .SetCustomMetric(1, timestamp.ToString())
                     .SetCustomMetric(2, DateTime.UtcNow.ToString("yyyyMMdd"))
                     .SetCustomMetric(3, ObscuredPrefs.GetString("LV1", "0"))
                     .SetCustomMetric(4, ObscuredPrefs.GetString("LV2", "0"))
                     .SetCustomMetric(5, ObscuredPrefs.GetString("LV3", "0"))
                     .SetCustomMetric(6, ObscuredPrefs.GetString("LV4", "0"))
                     .SetCustomMetric(7, ObscuredPrefs.GetString("LV5", "0"))
                     .SetCustomMetric(8, ObscuredPrefs.GetString("LV6", "0"))
                     .SetCustomMetric(9, ObscuredPrefs.GetString("LV7", "0"))
                     .SetCustomMetric(10, ObscuredPrefs.GetString("LV8", "0"))
                     .SetCustomMetric(11, ObscuredPrefs.GetString("LV9", "0"))
                     .SetCustomMetric(12, ObscuredPrefs.GetString("LV10", "0"))
                     .SetCustomMetric(13, ObscuredPrefs.GetString("LV11", "0"))
                     .SetCustomMetric(14, ObscuredPrefs.GetString("LV12", "0"))
                     .SetCustomMetric(15, ObscuredPrefs.GetString("LV13", "0"))
                     .SetCustomMetric(16, ObscuredPrefs.GetString("LV14", "0"))
                     .SetCustomMetric(17, ObscuredPrefs.GetString("LV15", "0"))
                     .SetCustomMetric(18, ObscuredPrefs.GetInt("REVIVECOUNT", -1).ToString())
                     );

        GoogleAnalyticsV3.instance.DispatchHits();
    }

    /// <summary>
    /// The LV keys are deleted, but REVIVECOUNT is set to 0 rather than deleted. The next report
    /// therefore sends 0 instead of the -1 default.
    /// </summary>
    public void ClearLogs()
    {
        ObscuredPrefs.DeleteKey("LV1");
        ObscuredPrefs.DeleteKey("LV2");
        ObscuredPrefs.DeleteKey("LV3");
        ObscuredPrefs.DeleteKey("LV4");
        ObscuredPrefs.DeleteKey("LV5");
        ObscuredPrefs.DeleteKey("LV6");
        ObscuredPrefs.DeleteKey("LV7");
        ObscuredPrefs.DeleteKey("LV8");
        ObscuredPrefs.DeleteKey("LV9");
        ObscuredPrefs.DeleteKey("LV10");
        ObscuredPrefs.DeleteKey("LV11");
        ObscuredPrefs.DeleteKey("LV12");
        ObscuredPrefs.DeleteKey("LV13");
        ObscuredPrefs.DeleteKey("LV14");
        ObscuredPrefs.DeleteKey("LV15");
        ObscuredPrefs.SetInt("REVIVECOUNT", 0);
    }

    #endregion

    #region AppsFlyer

    /// <summary>
    /// Each Track method sends one AppsFlyer rich event. Only the score and powerup events carry
    /// values, and the rest send an empty dictionary.
    /// </summary>
    public void TrackPlayGame()
    {
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        AppsFlyer.trackRichEvent("af_newgame", eventValues);
    }

    public void TrackSignUp()
    {
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        AppsFlyer.trackRichEvent("af_signup", eventValues);
    }

    public void TrackUploadScore(int score)
    {
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("score", score.ToString());
        AppsFlyer.trackRichEvent("af_uploadscore", eventValues);
    }

    public void TrackOpenChest()
    {
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        AppsFlyer.trackRichEvent("af_openchest", eventValues);
    }

    public void TrackBuyGems()
    {
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        AppsFlyer.trackRichEvent("af_buygames", eventValues);
    }

    public void TrackBuyPowerup(string powerup, int totalafterpurchase)
    {
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("purchased", powerup);
        eventValues.Add("total_after_purchase", totalafterpurchase.ToString());

        AppsFlyer.trackRichEvent("af_buypowerup", eventValues);
    }

    public void TrackShare()
    {
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        AppsFlyer.trackRichEvent("af_share", eventValues);
    }

    public void TrackClaimGems()
    {
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        AppsFlyer.trackRichEvent("af_claimgems", eventValues);
    }

    #endregion
}
