/*
 * Shows a spin-wheel web page or a chest panel, depending on the contest telco, and links a
 * player's telco account. TogglePanel loads the TelcoData into data and sends LORROLIA to
 * openLuckySpin. Opening goes through the base toggle to OpenPanel, whose LoadLuckyDraw coroutine
 * builds the web view. Closing first refreshes the gem count through DoAPICall and only then
 * destroys the web view. DologinTelco posts the link form through doLinkTelco, and a successful
 * reply reaches SuccessfulLogin, which stores the fields with SavePlayerData and unpacks the key
 * archive with GetSecureData before RSAEncryptor.InitiateData reads it. doLinkTelco and
 * DologinTelco read data, so TogglePanel must have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.UI;
using Assets.Modules.Utility_Module;

public class LuckySpinManager : PanelManager {

	/// <summary>
	/// Page shown in the web view. It starts with "http", so LoadLuckyDraw takes the direct LoadURL
	/// branch rather than copying local files.
	/// </summary>
	const string Url = "http://spin-wheel.example/mobile/index.php?m=main&c=show_spin_wheel_cs";
	const string PromoUrl = "http://promo-site.example/en/whats-new.html";

    /// <summary>
    /// The four anchor transforms below are projected through AttachedCamera to screen pixels, and
    /// LoadLuckyDraw turns those into the web view's margins.
    /// </summary>
    [SerializeField]
    private Camera AttachedCamera;
    [SerializeField]
    private Transform LeftPosition;
    [SerializeField]
    private Transform RightPosition;
    [SerializeField]
    private Transform TopPosition;
    [SerializeField]
    private Transform BottomPosition;

    /// <summary>
    /// Text shown in LoadingMsg when the carrier name contains LORROLIA; NonSubscriberLoadingMsg is
    /// shown for any other carrier.
    /// </summary>
    [SerializeField]
    private string SubscriberLoadingMsg;
    [SerializeField]
    private string NonSubscriberLoadingMsg;

    [SerializeField]
    private Text LoadingMsg;

    [SerializeField]
    private GameObject LuckyChest;

    [SerializeField]
    private GameObject lorroliaLuckySpin;
    [SerializeField]
    private GameObject fentetorLuckyChest;

    /// <summary>
    /// Built by LoadLuckyDraw. Destroyed in OpenPanel before a new one is made, and again when the
    /// LORROLIA spin panel closes.
    /// </summary>
    private WebViewObject webViewObject;

    /// <summary>
    /// Opened or closed by TogglePanel for non-LORROLIA telcos whose stored isTelcoLink is not "Y".
    /// </summary>
    public GameObject FentetorUnsubscribePanel;
    /// <summary>
    /// Shown by DologinTelco when the player is on the contest telco but Check3G reports no data
    /// connection.
    /// </summary>
    public GameObject RequestDataConnectionDialog;

    /// <summary>
    /// Telco data for the contest telco, reloaded on every TogglePanel(bool) call; its APILink and
    /// HomePage are used by the login flow.
    /// </summary>
    private TelcoData data;

    /// <summary>
    /// Name-entry tab, opened when the server or stored prefs show the display name has not been
    /// updated yet.
    /// </summary>
    public GameObject NameUpdateTab;

    /// <summary>
    /// Called by the base TogglePanel only on a closed-to-open change; any earlier web view is
    /// removed before LoadLuckyDraw starts.
    /// </summary>
    protected override void OpenPanel() {
        if( webViewObject != null ) {
            Destroy( webViewObject );
        }

        StartCoroutine( LoadLuckyDraw() );
    }
    /// <summary>
    /// For the FENTETOR contest telco the chest object replaces the spin wheel; for any other telco the
    /// scene's default active states are kept.
    /// </summary>
    protected override void ExtendedStart() {

        if( Singleton<PelleVio.PelleVio>.Instance.ContestTelco == PelleVio.TELCO_HOST.FENTETOR ) {
            fentetorLuckyChest.SetActive( true );
            lorroliaLuckySpin.SetActive( false );
        }
    }

    /// <summary>
    /// Builds the web view only when the account's carrier name contains LORROLIA, compared in
    /// lower case. Any other carrier only sees the non-subscriber message and no page loads.
    /// </summary>
    IEnumerator LoadLuckyDraw() {

	    if( FindObjectOfType<AccountManager>().ReturnCarrierName().ToLowerInvariant().Contains("LORROLIA".ToLowerInvariant()) ) {
	        LoadingMsg.text = SubscriberLoadingMsg;

		    print("Loading Lucky Draw");
		    webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
		    // Init wires three logging callbacks (script messages, errors, page loads) and passes
		    // the browser user-agent string as given.
		    webViewObject.Init(
				(msg) => {
					Debug.Log(string.Format("CallFromJS[{0}]", msg));
				},
				false,
                "Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53",
                (msg) => {
					Debug.Log(string.Format("CallOnError[{0}]", msg));
				},
				(msg) => {
					Debug.Log(string.Format("CallOnLoaded[{0}]", msg));
				},
                true
                );
	        // Margins are left, top, right and bottom in pixels from each screen edge, and screen
	        // y grows upward. Example: on a 1080x1920 screen with anchors at x 100 and 980 and y
	        // 1700 and 200, the margins are 100, 1920-1700=220, 1080-980=100 and 200.
	        webViewObject.SetMargins(Mathf.RoundToInt(AttachedCamera.WorldToScreenPoint(LeftPosition.position).x),Screen.height - Mathf.RoundToInt(AttachedCamera.WorldToScreenPoint(TopPosition.position).y),Screen.width - Mathf.RoundToInt(AttachedCamera.WorldToScreenPoint(RightPosition.position).x), Mathf.RoundToInt(AttachedCamera.WorldToScreenPoint(BottomPosition.position).y));
		    webViewObject.SetVisibility(true);

            // Remote addresses load directly, with spaces encoded as %20; the else branch serves a
            // page bundled in streaming assets.
            if (Url.StartsWith("http")) {
			    webViewObject.LoadURL(Url.Replace(" ", "%20"));
		    } else {
			    // Copies the .jpg variant first and then the .html file into persistent storage.
			    // The page is loaded only after the .html copy is written, and the loop then
			    // stops.
			    var exts = new string[]{
				    ".jpg",
				    ".html"
			    };
			    foreach (var ext in exts) {
				    var url = Url.Replace(".html", ext);
				    var src = System.IO.Path.Combine(Application.streamingAssetsPath, url);
				    var dst = System.IO.Path.Combine(Application.persistentDataPath, url);
				    byte[] result = null;
				    // A streaming-assets path containing "://" cannot be read with File, so it is
				    // fetched through WWW and the coroutine waits for it; plain paths are read
				    // from disk directly.
				    if (src.Contains("://")) {
					    var www = new WWW(src);
					    yield return www;
					    result = www.bytes;
				    } else {
					    result = System.IO.File.ReadAllBytes(src);
				    }
				    System.IO.File.WriteAllBytes(dst, result);
				    if (ext == ".html") {
					    webViewObject.LoadURL("file://" + dst.Replace(" ", "%20"));
					    break;
				    }

			    }	
		    }
        }   else {
            LoadingMsg.text = NonSubscriberLoadingMsg;
        }       
	}

    /// <summary>
    /// For LORROLIA, opening and closing go through openLuckySpin and the base toggle, which
    /// updates toggled. Other telcos only switch a GameObject on or off and leave toggled
    /// unchanged.
    /// </summary>
    public override void TogglePanel(bool open) {
 
        data = Singleton<PelleVio.PelleVio>.Instance.GetTelcoData( Singleton<PelleVio.PelleVio>.Instance.ContestTelco );
        if( Singleton<PelleVio.PelleVio>.Instance.ContestTelco == PelleVio.TELCO_HOST.LORROLIA ) {
            openLuckySpin( open );
        } else {
            // Non-LORROLIA players see the chest only when SavePlayerData stored "Y" for
            // isTelcoLink; otherwise the unsubscribe panel opens or closes with open.
            if( ObscuredPrefs.GetString( "isTelcoLink" ).Equals( "Y", StringComparison.OrdinalIgnoreCase ) ) {
                LuckyChest.SetActive( open );
            } else
                FentetorUnsubscribePanel.SetActive( open );
        }
    }

    /// <summary>
    /// Opening toggles at once. Closing waits until the gem refresh returns status "200", then
    /// destroys the web view and hides the panel; a failed refresh leaves the panel open behind a
    /// retry prompt.
    /// </summary>
    private void openLuckySpin( bool open ) {

        if( open == true ) {
            base.TogglePanel( open );
        } else {
            UpdateGemCount( () => {
                if( webViewObject != null ) {
                    Destroy( webViewObject );
                }
                base.TogglePanel( open );
            } );
        }
    }

    /// <summary>
    /// Verifies the token and stores the returned credit under premium_leagueofstrikers. An empty
    /// reply or any status but "200" shows a retry that calls this method again with the same
    /// completion action.
    /// </summary>
    private void UpdateGemCount( UnityEngine.Events.UnityAction complete_action ) {
        StartCoroutine( DoAPICall( "Verify Token - Update Gem Count", API.DoTokenLogin(),
            ( jsonString ) => {
                if( jsonString != string.Empty ) {
                    LoginJSON returnValues = JsonReader.Deserialize<LoginJSON>( jsonString );
                    switch( returnValues.status ) {
                    case "200":
                        // The completion runs before the new credit is stored and saved, so
                        // anything it triggers still reads the previous value.
                        complete_action.Invoke();
                        // Negative credit is clamped: a credit of -5 stores 0, while 12 stores 12.
                        ObscuredPrefs.SetInt( "premium_leagueofstrikers", returnValues.data.credit > 0 ? returnValues.data.credit : 0 );
                        ObscuredPrefs.Save();
                        break;
                    default:
                        DataVault.instance.SharedUIElement.ToggleRetryLastAPI( () => UpdateGemCount( complete_action ) );
                        HideError();
                        break;
                    }
                } else {
                    DataVault.instance.SharedUIElement.ToggleRetryLastAPI( () => UpdateGemCount( complete_action ) );
                    HideError();
                }
            } ) );
    }

    /// <summary>
    /// Posts the form through DataVault and polls LocalResponse once per frame. The callback always
    /// runs, receiving the response or an empty string when nothing arrived. Only a debugName of
    /// "Validate" adds an Authorization header to the post.
    /// </summary>
    protected IEnumerator DoAPICall( string debugName, WWWForm form, UnityEngine.Events.UnityAction<string> CallBackString ) {

        Loading( true );
        HideError();

        string finalresponse = string.Empty;
        if( debugName.Equals( "Validate" ) ) {
            Dictionary<string, string> headers = form.headers;
            headers.Add( "Authorization", "YOUR_AUTHORIZATION_HEADER_VALUE" );

            DataVault.instance.StartPostCall( API.instance.SERVER_URL, form, headers );
        } else {
            DataVault.instance.StartPostCall( API.instance.SERVER_URL, form );
        }

        // realtimeSinceStartup ignores Time.timeScale, so the 60-second limit still runs out while
        // the game is paused.
        float timeout = Time.realtimeSinceStartup + 60;
        while( Time.realtimeSinceStartup < timeout && DataVault.instance.LocalResponse() == string.Empty ) {
            yield return null;
        }
        // When the deadline passed with no response, DataVault is told of the timeout before the
        // empty result is passed on.
        if( Time.realtimeSinceStartup > timeout && DataVault.instance.LocalResponse() == string.Empty )
            DataVault.instance.Timeout();

        if( Time.realtimeSinceStartup > timeout && DataVault.instance.LocalResponse() == string.Empty )
            DataVault.instance.Timeout();

        if( DataVault.instance.LocalResponse() != string.Empty ) {
            finalresponse = DataVault.instance.LocalResponse();
        }

        // The loading indicator is hidden before the callback runs, so a retry or message shown by
        // the callback is not covered by it.
        Loading( false );

        CallBackString.Invoke( finalresponse );
    }

    /// <summary>
    /// Without a data connection, only the 3G prompt appears. Otherwise the confirm listener is
    /// replaced and the new-user subscribe flow starts; on confirm, the name tab opens unless
    /// NAMEUPDATED is already stored.
    /// </summary>
    public void JoinTournament() {
        if( DataVault.instance.Check3G() ) {
            DataVault.instance.SharedUIElement.OnConfirmSubscription.RemoveAllListeners();
            DataVault.instance.SharedUIElement.OnConfirmSubscription.AddListener( () => {
                if( !ObscuredPrefs.GetBool( "NAMEUPDATED", false ) ) { NameUpdateTab.SetActive( true ); }
            } );

            DataVault.instance.SharedUIElement.OnNewUserSubscribe.Invoke();
        } else {
            DataVault.instance.SharedUIElement.Toggle3G( true );
        }
    }

    /// <summary>
    /// Asks PelleVio whether the player is on the contest telco. If not, the telco home page opens
    /// in the browser. If so, and data is available, the link form is posted and the reply status
    /// picks the flow.
    /// </summary>
    public void DologinTelco() {

        GameObject LoadingPanel = GameObject.Find( "Main Menu Canvas/Main Menu Panel/Loading Panel" );

        Singleton<PelleVio.PelleVio>.Instance.IsContestTelco( ( isTelco ) => {
            if( isTelco ) {
                if( !DataVault.instance.Check3G() ) {
                    RequestDataConnectionDialog.SetActive( true );
                } else {
                    doLinkTelco( "Link Telco", API.instance.LinkTelcoForm(), ( jsonString ) => {

                        // An empty reply reads as a new LoginJSON, whose "RETRY" status offers a
                        // retry; a malformed string is not checked.
                        Loading( false );
                        LoginJSON returnValues = JsonReader.Deserialize<LoginJSON>( jsonString ) ?? new LoginJSON();

                        switch( returnValues.status ) {
                        // A fresh link: sign-up is tracked and the token saved. A name_updated of
                        // "n" (any case) opens the name tab and the panel instead of a full login.
                        case "200":
                            DataVault.instance.TrackSignUp();
                            ObscuredPrefs.SetString( "LINKEDPLAYER", bool.TrueString );
                            ObscuredPrefs.SetString( "TOKEN", returnValues.data.token ); //save Token

                            ObscuredPrefs.Save();
                            if( returnValues.data.name_updated.ToLowerInvariant().Equals( "n".ToLowerInvariant() ) ) {
                                NameUpdateTab.SetActive( true );
                                TogglePanel( true );
                            } else {
                                SuccessfulLogin( returnValues.data.user_id, returnValues.data.name, returnValues.data.name_updated, returnValues.data.token, returnValues.data.score, returnValues.data.credit_claimed, returnValues.data.credit, returnValues.data.q, returnValues.data.v, returnValues.data.link, returnValues.data.mobile_web, returnValues.data.account_status, returnValues.data.facebook_id, returnValues.data.daily_gem,returnValues.data.mphone, returnValues.data.firebase_id,returnValues.data.is_telco_link ); 
                            }
                            break;
                        // Already subscribed: stored like "200" but with a message shown and no
                        // sign-up tracked.
                        case "201":

                            API.SendLog( 720, "AccountManager.cs" );

                            DataVault.instance.SharedUIElement.ShowMessage( "You have already subscribed to this service." );
                            ObscuredPrefs.SetString( "LINKEDPLAYER", bool.TrueString );
                            ObscuredPrefs.SetString( "TOKEN", returnValues.data.token ); //save Token
                            ObscuredPrefs.Save();
                            if( returnValues.data.name_updated.ToLowerInvariant().Equals( "n".ToLowerInvariant() ) ) {
                                NameUpdateTab.SetActive( true );
                                TogglePanel( true );
                            } else {
                                API.SendLog( 730, "AccountManager.cs" );
                                SuccessfulLogin( returnValues.data.user_id, returnValues.data.name, returnValues.data.name_updated, returnValues.data.token, returnValues.data.score, returnValues.data.credit_claimed, returnValues.data.credit, returnValues.data.q, returnValues.data.v, returnValues.data.link, returnValues.data.mobile_web, returnValues.data.account_status, returnValues.data.facebook_id, returnValues.data.daily_gem, returnValues.data.mphone, returnValues.data.firebase_id,returnValues.data.is_telco_link );
                            }
                            break;
                        // The saved VERSION string is matched against the Providers names, with
                        // FREE as the default. A stored "QUALAZO" picks QUALAZO, while a missing
                        // or unknown key stays FREE.
                        case "320":
                            API.SendLog( 753, "AccountManager.cs" );


                            string providerKey=ObscuredPrefs.GetString( "VERSION", Variables.Providers.FREE.ToString() );
            
            		    Variables.Providers currentProvider=Variables.Providers.FREE;
            		    foreach (Variables.Providers pro in Enum.GetValues(typeof(Variables.Providers))) {
            			    if(providerKey==pro.ToString()){
            				    currentProvider = pro;
            				    break;
            			    }
            		    }
                        // Only QUALAZO goes down the new-user subscribe flow; every other provider
                        // gets the non-user flow.
                        if( currentProvider!=Variables.Providers.QUALAZO) {
						    DataVault.instance.SharedUIElement.OnNonUserSubscribe.Invoke();
					    }
					    else{
						    DataVault.instance.SharedUIElement.OnNewUserSubscribe.Invoke();
						    // Old listeners are cleared first, so repeated 320 replies do not stack
						    // handlers.
						    DataVault.instance.SharedUIElement.OnConfirmSubscription.RemoveAllListeners();
						    DataVault.instance.SharedUIElement.OnConfirmSubscription.AddListener( () => {
							    DataVault.instance.SharedUIElement.ShowMessage( "Subscription successful." );
							    FindObjectOfType<LeaderboardManager>().LoadLeaderboard( true );
						    } );
					    }
                            break;
                        case "350":
                            // Insufficient credit only shows a message; nothing is stored and no
                            // retry is offered.
                            DataVault.instance.SharedUIElement.ShowMessage( "Unable to subscribe due to insufficient credit." );

                            break;
                        default:
                            // Any unmatched status offers a retry that restarts from the telco
                            // check, not just the post.
                            DataVault.instance.SharedUIElement.ToggleRetryLastAPI( () => DologinTelco() );
                            break;
                        }
                    } );
                }
            } else {
                Application.OpenURL( data.HomePage );
            }
        } );
    }

	/// <summary>
	/// Posts to data.APILink through UnirxConnection. On a reply the loading indicator is hidden
	/// and the raw text handed on. On timeout the reconnect prompt shows and CallBackString is not
	/// called.
	/// </summary>
	void doLinkTelco(string debugName, WWWForm form, UnityEngine.Events.UnityAction<string> CallBackString){

		Loading( true );
		HideError();

        string url = data.APILink;
		UnirxConnection.getInstance().callPostConnection( url, debugName, form, ( resultResponse ) => {

            Loading(false);
            				
			CallBackString(resultResponse);

        }, () => { DataVault.instance.SharedUIElement.ToggleReconnect(true); Loading(false);}, null); //When timeout, show reconnect
	}

	/// <summary>
	/// Saves the player fields, unpacks the key archive from q and v, and commits prefs. It then
	/// starts UpdateCredits and relinks Firebase only when the server's id differs from the stored
	/// one.
	/// </summary>
	void SuccessfulLogin(int user_id, string display_name,  string name_updated,string token, int score, int credits_claimed, int credits, string q, string v, string link, string mobile_weblink, string account_status,string facebook_id ,bool daily_gems_claimed,string mphone, string firebaseId, string is_telco_link) {

		// A null link flag becomes "N", so TogglePanel's "Y" check later leads to the unsubscribe
		// panel instead of the chest.
		if( is_telco_link == null) {
            is_telco_link = "N";
        }
		SavePlayerData ( user_id, display_name, name_updated, token, score, credits_claimed, credits, mobile_weblink, account_status, facebook_id, daily_gems_claimed, mphone,is_telco_link );
		GetSecureData ( q, v, link );

		ObscuredPrefs.Save ();
		StartCoroutine (UpdateCredits());

		//Link firebase id
		if (firebaseId != ObscuredPrefs.GetString ("FIREBASETOK;EN")) {	//if current token doesnt line up with token on our server
			FirebaseHandler.Instance.LinkFirebase();
		}
	}

	/// <summary>
	/// Writes every field to ObscuredPrefs without calling Save; SuccessfulLogin commits them
	/// afterwards.
	/// </summary>
	protected void SavePlayerData ( int user_id, string display_name, string name_updated, string token, int score, int credits_claimed, int credits, string mobile_weblink, string account_status, string facebook_id ,bool daily_gems_claimed, string mphone, string is_telco_link ) {

		ObscuredPrefs.SetInt( "USERID", user_id );
		ObscuredPrefs.SetString( "DISPLAYNAME", display_name );
		// NAMEUPDATED is only ever set here, never cleared, so a later "n" does not undo an
		// earlier true.
		if (!name_updated.ToLowerInvariant ().Equals ("n".ToLowerInvariant ())) {
			ObscuredPrefs.SetBool ("NAMEUPDATED", true);
		}
		ObscuredPrefs.SetInt( "FREECREDITSCLAIMED", credits_claimed );
		ObscuredPrefs.SetString( "TOKEN", token );
		ObscuredPrefs.SetString( "HIGHSCORE", score.ToString() );
		ObscuredPrefs.SetString( "MOBILEWEBLINK", mobile_weblink );
		// True only for an "a" status (any case) together with a phone number; for example, "A"
		// with an empty mphone stores false.
		if (account_status.ToLowerInvariant () == "a".ToLowerInvariant () && !string.IsNullOrEmpty(mphone)) {
			ObscuredPrefs.SetBool ("ACCOUNTSTATUS", true);
		}else
			ObscuredPrefs.SetBool ("ACCOUNTSTATUS", false);
		
		if( credits > 0)
			ObscuredPrefs.SetInt( "premium_leagueofstrikers", credits );
		else
			ObscuredPrefs.SetInt( "premium_leagueofstrikers", 0);

		// An empty Facebook id leaves any earlier stored value in place.
		if (!String.IsNullOrEmpty(facebook_id))
			ObscuredPrefs.SetString( "FACEBOOKID", facebook_id);

		ObscuredPrefs.SetBool( "DAILYGEMSCLAIMED", daily_gems_claimed);

        ObscuredPrefs.SetString( "isTelcoLink",is_telco_link );
	}

	/// <summary>
	/// v is decoded from URL-safe base64 into the UTF-8 zip password, and zip into the archive
	/// bytes, which are written to DirPath/file.zip. Each entry that stays inside DirPath is
	/// extracted with that password, overwriting old files, and KeyPath ends up as the last
	/// extracted entry's name. InitiateData later reads the key from that path.
	/// </summary>
	protected void GetSecureData(string zip, string v, string link) {
		try{
			var secretKey = Encoding.UTF8.GetString(Singleton<Utils>.Instance.FromUrlSafeBase64(v));
			var zipBytes = Singleton<Utils>.Instance.FromUrlSafeBase64(zip);
			var zipPath = Singleton<Utils>.Instance.DirPath + "/file.zip";
			File.WriteAllBytes(zipPath, zipBytes);
			using(Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(zipPath)){
				foreach(Ionic.Zip.ZipEntry entry in zipFile){

					// Entries whose path would resolve outside DirPath, such as "../x", are
					// skipped, and KeyPath does not point at them.
					if (!IsInsideFolder(Singleton<Utils>.Instance.DirPath, entry.FileName)) {
						continue;
					}

					entry.ExtractWithPassword(Singleton<Utils>.Instance.DirPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently, secretKey);
					Singleton<Utils>.Instance.KeyPath = entry.FileName;
				}
			}
			File.Delete(zipPath);
			
			// UPLINK is set and InitiateData called only after extraction, so the key file at
			// KeyPath exists when it is read.
			API.instance.UPLINK = link;
			RSAEncryptor.InitiateData();

		}
		catch (Exception ex) {
			// Any failure, from base64 decoding through key parsing, is only printed; the steps
			// after the failing one do not run.
			print (ex);
		}


	}

	/// <summary>
	/// Resolves the entry against the folder, which is given a trailing separator, and checks the
	/// full path still starts with it. Example: folder /data/keys and entry ../x resolve to
	/// /data/x, which lacks the /data/keys/ prefix, so the result is false. The trailing separator
	/// also stops /data/keys2 from matching, and the comparison is case-sensitive.
	/// </summary>
	private static bool IsInsideFolder(string folder, string entryName) {
		string root = string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : Path.GetFullPath(folder);
		string separator = Path.DirectorySeparatorChar.ToString();
		if (!root.EndsWith(separator)) {
			root += separator;
		}
		string target = Path.GetFullPath(Path.Combine(root, entryName));
		return target.StartsWith(root, StringComparison.Ordinal);
	}

	/// <summary>
	/// Writes the stored credit back with the same value, then waits about half a second of real
	/// time; subclasses may override it.
	/// </summary>
	protected virtual IEnumerator UpdateCredits () {

		int credits = ObscuredPrefs.GetInt ("premium_leagueofstrikers",0);
		ObscuredPrefs.SetInt ("premium_leagueofstrikers",credits);
		float timeOut = Time.realtimeSinceStartup + 0.5f;
		while (Time.realtimeSinceStartup < timeOut) {
			//waiting
			yield return null;
		}
	}

}
