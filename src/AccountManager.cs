/*
 * Manages the player's account against a telco-based game backend. It picks a provider, either the
 * one saved under VERSION or one derived from the device carrier name, shows that provider's tab
 * and initializes API with it. It then drives registration, telco linking, Facebook linking, token
 * verification, name updates and the leaderboard and score-upload entry flows. Each request whose
 * response this class handles goes through DoAPICall, which toggles loading, picks the endpoint
 * from telco and passes the raw JSON to a callback that switches on the response status.
 * Successful logins converge on SuccessfulLogin, which saves the player, unpacks the secure
 * archive and, after a short delay, calls the overridable ActionAfterSuccessfulLogin.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System;
using Pathfinding.Serialization.JsonFx;
using Ionic.Zip;
using System.IO;
using Facebook.Unity;
using System.Collections.Generic;
using System.Text;
using Assets.Modules.Utility_Module;

/// <summary>
/// Relies on PanelManager for TogglePanel, Loading and HideError, and overrides its ShowError and
/// ExtendedStart.
/// </summary>
public class AccountManager : PanelManager {

	public InputField NameInputField, MSISDNInputField;
	public GameObject UpdateAppPrompt, SubscribePrompt, Subscribe, NameUpdateTab;
	public Text UploadScoreText;
	public Button SubmitLoginButton, FacebookButton, UploadScoreButton;

	public ProviderList providerList;

	private TelcoData telco;

	public UnityEvent UpdateNameSuccessEvent;

	/// <summary>
	/// Holds this placeholder until the UI-thread callback scheduled in Awake replaces it, so any
	/// read before that callback runs gets the placeholder.
	/// </summary>
	private string acquiredCarrierName = "ACQUIRING";

	public string ReturnCarrierName(){
		return acquiredCarrierName;
	}

	private void Awake(){
		// The native carrier query is posted to the Android UI thread, so the assignment happens
		// asynchronously and Awake returns before the name is known.
		DataVault.instance.androidObject (Variables.AndroidObjectType.CONTEXT).Call ("runOnUiThread", new AndroidJavaRunnable (() => {
			acquiredCarrierName = DataVault.instance.androidObject (Variables.AndroidObjectType.OBJECT).Call<string> ("AccessCarrierName");
		}));
	}

	void Start () {
		// telco is read by DoAPICall whenever no URL is passed, and by the register, link and
		// upload flows, so those calls depend on Start having run first.
		telco = Singleton<PelleVio.PelleVio>.Instance.GetTelcoData (Singleton<PelleVio.PelleVio>.Instance.ContestTelco);
		// DoStart runs by name two seconds after Start, and it reads the carrier name only after
		// that wait.
		Invoke ("DoStart", 2f);
	}

	void DoStart(){
		if (!FB.IsInitialized) {
			FB.Init (() => {});
		}

		// A saved provider is matched by case-insensitive substring, and the first enum value in
		// declaration order whose name appears wins. For example, a saved "QUALAZO" maps to
		// QUALAZO, and a string containing no provider name falls back to FREE.
		if (ObscuredPrefs.HasKey ("VERSION")) {
			string playerProvider = ObscuredPrefs.GetString ("VERSION");
			Variables.Providers p = Variables.Providers.FREE;
			foreach (Variables.Providers c in System.Enum.GetValues(typeof(Variables.Providers))) {
				if (playerProvider.ToLowerInvariant ().Contains (c.ToString ().ToLowerInvariant ())) {
					p = c;
					break;
				}
			}
			InitializeAPI (p);
		} else {
			string carrierName;
			// With no saved provider, the carrier name comes from the device, or is forced to
			// MELREVEX when isGameLord is set.
			if (DataVault.instance.isGameLord) {
				carrierName = Variables.Providers.MELREVEX.ToString ().ToLowerInvariant();
			} else {
				carrierName = ReturnCarrierName().ToLowerInvariant();
			}

			// A carrier name containing this operator string is rewritten to "qualazo", so it can
			// match a contest provider of that name in the next check.
			if(carrierName.ToLowerInvariant().Contains("U Mobile".ToLowerInvariant())){
				carrierName = "qualazo";
			}

			// A carrier that contains the contest provider's name initializes the API with it, and
			// that saves VERSION, so the fallback below is skipped.
			if (carrierName.ToLowerInvariant ().Contains (DataVault.instance.ContestProvider.ToString ().ToLowerInvariant())) {
				carrierName = DataVault.instance.ContestProvider.ToString ().ToLowerInvariant();

				InitializeAPI (DataVault.instance.ContestProvider);
			}

			// If nothing matched, VERSION is still absent and the list's default provider is used,
			// so every path through DoStart ends with a provider initialized.
			if (!ObscuredPrefs.HasKey ("VERSION")) {
				carrierName = providerList.DefaultProvider.ProviderName;

				InitializeAPI (providerList.DefaultProvider.ProviderType);
			}
		}

		ExtendedStart ();
	}

	/// <summary>
	/// Saves the exact enum name under VERSION first. DoLinkTelco, UploadScoreSuccess and
	/// StartUploadScoreFlow read it back with exact string comparison, while DoStart uses a
	/// substring match.
	/// </summary>
	protected void InitializeAPI(Variables.Providers provider){
		ObscuredPrefs.SetString ("VERSION", provider.ToString ());
		ObscuredPrefs.Save ();

		foreach (AccountManagementTab amt in providerList.ContestProviderList) {
			if (provider == amt.ProviderType) {
				// The QUALAZO tab is never activated here, even when it is in the list. For every
				// other provider, only the first matching tab is shown.
				if (provider != Variables.Providers.QUALAZO) {
					amt.ProviderTab.SetActive (true);
					break;
				}
			}
		}

		// For LORROLIA, the cash shop flag is turned off and saved immediately.
		if (provider.Equals (Variables.Providers.LORROLIA)) {
			ObscuredPrefs.SetBool ("ENABLECASHSHOP", false);
			ObscuredPrefs.Save ();
		}

		// API.Initialize runs last, after the provider is saved and its tab is shown.
		API.Initialize (provider);
	}

	/// <summary>
	/// Runs at the end of DoStart. A linked account (ACCOUNTSTATUS) relabels the upload button, and
	/// a RETURNINGPLAYER key triggers the name-update check.
	/// </summary>
	protected override void ExtendedStart(){
		if (ObscuredPrefs.GetBool ("ACCOUNTSTATUS", false) && UploadScoreText != null) {
			UploadScoreText.text = "Rankings";
		}

		if (ObscuredPrefs.HasKey ("RETURNINGPLAYER")) {
			ForceUpdateName ();
		}
	}

	public virtual void StartProcess(){
		TogglePanel ();
	}

	/// <summary>
	/// Only the token is stored here. VerifyToken then runs the token login, and its 200 response
	/// saves the full profile through SuccessfulLogin.
	/// </summary>
	void SuccessfulRegistration(int user_id, string display_name, string token, int score, int credits_claimed, int credits, string q, string v, string link, string mobile_weblink, string account_status){
		ObscuredPrefs.SetString ("TOKEN", token);
		ObscuredPrefs.Save ();
		API.SendLog(211, "AccountManager.cs");
		StartCoroutine (VerifyToken ());
	}

	protected void SuccessfulLogin(int user_id, string display_name, string name_updated, string token, int score, int credits_claimed, int credits, string q, string v, string link, string mobile_weblink, string account_status, string facebook_id, bool daily_gems_claimed, string mphone, string firebaseId, string is_telco_link){
		// A missing telco-link flag is stored as "N", so isTelcoLink always gets a string value.
		if(is_telco_link == null){
			is_telco_link = "N";
		}
		API.SendLog(217, "AccountManager.cs");
		// SavePlayerData does not save by itself. The Save call below persists its values together
		// with those from GetSecureData.
		SavePlayerData (user_id, display_name, name_updated, token, score, credits_claimed, credits, mobile_weblink, account_status, facebook_id, daily_gems_claimed, mphone, is_telco_link);
		GetSecureData (q, v, link);
		ObscuredPrefs.Save ();
		API.SendLog(221, "AccountManager.cs");
		// UpdateCredits finishes the login after a half-second wait by calling
		// ActionAfterSuccessfulLogin.
		StartCoroutine (UpdateCredits ());

		// Firebase is relinked only when the server's ID differs from the value stored under that
		// key.
		if (firebaseId != ObscuredPrefs.GetString ("FIREBASETOK;EN")) {
			FirebaseHandler.Instance.LinkFirebase ();
		}
	}

	void ForceUpdateName(){
		// Adds a listener without clearing earlier ones. It reacts only in the Menu scene.
		UpdateNameSuccessEvent.AddListener (() => {
			if (SceneManager.GetActiveScene ().name.Equals ("Menu")) {
				DataVault.instance.SharedUIElement.ShowMessage ("Success!");
				FindObjectOfType<LeaderboardManager> ().DisableButton ();
				FindObjectOfType<MenuManager> ().Leaderboards ();
			}
		});

		// The name-update tab opens only while NAMEUPDATED is unset or false.
		if (!ObscuredPrefs.GetBool ("NAMEUPDATED", false)) {
			TogglePanel (true);
			NameUpdateTab.SetActive (true);
		}
	}

	public void DebugOutText(){
	}

	public void Logout(){
		// Without a stored TOKEN, logout does nothing and shows no message.
		if (ObscuredPrefs.HasKey ("TOKEN")) {
			DeleteAccountDetails ();
			ActionOnLogout ();
		}
	}

	/// <summary>
	/// Only these keys are removed. VERSION, MOBILEWEBLINK, credits, DAILYGEMSCLAIMED, isTelcoLink
	/// and LINKEDPLAYER stay stored.
	/// </summary>
	protected void DeleteAccountDetails(){
		ObscuredPrefs.DeleteKey ("TOKEN");
		ObscuredPrefs.DeleteKey ("USERID");
		ObscuredPrefs.DeleteKey ("DISPLAYNAME");
		ObscuredPrefs.DeleteKey ("FREECREDITSCLAIMED");
		ObscuredPrefs.DeleteKey ("HIGHSCORE");
		ObscuredPrefs.DeleteKey ("CREDITS");
		ObscuredPrefs.DeleteKey ("NAMEUPDATED");
		ObscuredPrefs.DeleteKey ("ACCOUNTSTATUS");
		ObscuredPrefs.DeleteKey ("FACEBOOKID");

		ObscuredPrefs.Save ();
	}

	/// <summary>
	/// Adds the ActionOnErrorDetected hook after the base error display, so subclasses can react to
	/// every error shown through this method.
	/// </summary>
	protected override void ShowError(string error){
		base.ShowError (error);
		ActionOnErrorDetected ();
	}

	public void RedirectToUpdateLink(){
		Application.OpenURL ("market://details?id=com.melrevex.leagueofstrikers");
	}

	/// <summary>
	/// An explicit non-empty url wins. Otherwise the form is compared with a freshly built
	/// token-login form to choose between the MSISDN and API links. On success, loading is cleared
	/// before the callback runs. On connection failure, the reconnect prompt appears and the
	/// callback is never called.
	/// </summary>
	protected void DoAPICall(string debugName, WWWForm form, Action<string> CallBackString, string url = null){
		Loading (true);
		HideError ();
		string callUrl = string.Empty;

		if (url != null && !string.IsNullOrEmpty (url)) {
			callUrl = url;
		} else {
			// The token login is recognised by its form's content.
			if (System.Linq.Enumerable.SequenceEqual (form.data, API.DoTokenLogin ().data)) {
				// The comparison is byte for byte, so a form that differs in any field goes to
				// APILink.
				callUrl = telco.MSISDNLink;
			} else {
				callUrl = telco.APILink;
			}
		}

		UnirxConnection.getInstance ().callPostConnection (callUrl, debugName, form, (string resultResponse) => {
			Loading(false);
			CallBackString(resultResponse);
		}, () => {
			DataVault.instance.SharedUIElement.ToggleReconnect(true);
			Loading(false);
		}, null);
	}

	public virtual IEnumerator VersionChecking(IEnumerator afterSuccess){
		// Replaces the serialized prompt reference with the shared UI one before the request is
		// made.
		UpdateAppPrompt = DataVault.instance.SharedUIElement.UpdateAppPrompt;
		API.SendLog(471, "AccountManager.cs");
		// The coroutine only issues the request and yields once. afterSuccess starts later from
		// inside the callback, or never if an update is prompted or an error is shown.
		DoAPICall ("Version Checking", API.DoVersionChecking (), delegate(string jsonString) {
			if (jsonString != string.Empty) {
				GameInfoJSON data = JsonReader.Deserialize<GameInfoJSON> (jsonString);
				switch (data.status) {
				case "200":
					Loading(false);
					API.SendLog(485, "AccountManager.cs");
					string serverVersion = data.data.android_version;
					string gameVersion = Application.version;
					// Only the major and minor segments of each version string are compared. For
					// example, "1.4.2" becomes ["1","4"]. An update is prompted when the server's
					// major number is greater than the app's, or equal with a greater minor number:
					// server "1.5.0" against app "1.4.2" prompts, server "1.5.0" against "2.0" does not.
					string[] game = gameVersion.Split('.');
					Array.Resize (ref game, 2);

					if (serverVersion != string.Empty) {
						// A server version with fewer than two segments, such as "3", skips the
						// comparison and continues as if no update were needed.
						if (serverVersion.Split ('.').Length >= 2) {
							string[] server = serverVersion.Split ('.');
							Array.Resize (ref server, 2);
							// int.Parse throws on non-numeric segments, and the app's version
							// string must have at least two segments for game[1] to exist.
							if (int.Parse (server [0]) > int.Parse (game [0]) || (int.Parse (server [0]) == int.Parse (game [0]) && int.Parse (server [1]) > int.Parse (game [1]))) {
								UpdateAppPrompt.SetActive (true);
							} else {
								StartCoroutine (afterSuccess);
							}
						}  else {
							StartCoroutine (afterSuccess);
						}
					} else {
						StartCoroutine (afterSuccess);
					}

					break;
				default:
					ShowError (data.description);
					break;
				}
			} else {
				ShowError ("Error : " + jsonString);
			}
		});
		yield return null;
	}

	/// <summary>
	/// A 200 status completes the login. A 310 status removes TOKEN, without calling Save, and
	/// shows the reconnect prompt. Every other status and an empty response also show the reconnect
	/// prompt.
	/// </summary>
	protected virtual IEnumerator VerifyToken(){
		API.SendLog(527, "AccountManager.cs");
		DoAPICall ("Verify Token Base", API.DoTokenLogin (), delegate(string jsonString) {
			if (jsonString != string.Empty) {
				LoginJSON data = JsonReader.Deserialize<LoginJSON>(jsonString);
				API.SendLog(534, "AccountManager.cs");
				switch (data.status) {
				case "200":
					API.SendLog(537, "AccountManager.cs");
					SuccessfulLogin(data.data.user_id, data.data.name, data.data.name_updated, data.data.token, data.data.score, data.data.credit_claimed, data.data.credit, data.data.q, data.data.v, data.data.link, data.data.mobile_web, data.data.account_status, data.data.facebook_id, data.data.daily_gem, data.data.mphone, data.data.firebase_id, data.data.is_telco_link);
					break;
				case "310":
					ObscuredPrefs.DeleteKey("TOKEN");
					DataVault.instance.SharedUIElement.ToggleReconnect(true);
					break;
				default:
					DataVault.instance.SharedUIElement.ToggleReconnect(true);
					break;
				}
			} else {
				DataVault.instance.SharedUIElement.ToggleReconnect(true);
			}
		});
		yield return null;
	}

	public void SubmitLoginForm(){
		TogglePanel ();
		HideError ();
		// The submit button is disabled before linking starts.
		SubmitLoginButton.interactable = false;

		StartCoroutine (DoLinkTelco());
	}

	/// <summary>
	/// Posts to the MSISDN link explicitly. A 200 status leads to SuccessfulRegistration and then
	/// VerifyToken.
	/// </summary>
	protected virtual IEnumerator DoRegisterTemp(){
		API.SendLog(627, "AccountManager.cs");
		DoAPICall ("Register Temp", API.DoRegisterTemp (), delegate(string jsonString) {
			if (jsonString != string.Empty) {
				RegistrationJSON data = JsonReader.Deserialize<RegistrationJSON>(jsonString);
				switch (data.status) {
				case "200":
					ObscuredPrefs.Save ();
					SuccessfulRegistration (data.data.user_id, data.data.name, data.data.token, data.data.score, data.data.credit_claimed, data.data.credit, data.data.q, data.data.v, data.data.link, data.data.mobile_web, data.data.account_status);
					API.SendLog (653, "AccountManager.cs");
					break;
				default:
					API.SendLog(656, "AccountManager.cs");
					DataVault.instance.SharedUIElement.ToggleReconnect(true);
					break;
				}
			} else {
				API.SendLog(661, "AccountManager.cs");
				DataVault.instance.SharedUIElement.ToggleReconnect(true);
			}
		}, telco.MSISDNLink);
		yield return null;
	}

	public void LinkTelco(){
		StartCoroutine (DoLinkTelco ());
	}

	/// <summary>
	/// Status 200 is a new sign-up and also resets HIGHSCORE to "0". Status 201 means an existing
	/// subscription. Both store LINKEDPLAYER and TOKEN. When the server reports the name as not
	/// updated ("n", any case), the name tab opens instead of SuccessfulLogin, so the full profile
	/// is not saved on that path.
	/// </summary>
	protected virtual IEnumerator DoLinkTelco(){
		API.SendLog(674, "AccountManager.cs");
		DoAPICall ("Link Telco", API.DoLinkTelco (), delegate(string jsonString) {
			if (jsonString != string.Empty) {
				LoginJSON data = JsonReader.Deserialize<LoginJSON>(jsonString);
				switch (data.status) {
				case "200":
					API.SendLog(685, "AccountManager.cs");
					DataVault.instance.TrackSignUp();
					ObscuredPrefs.SetString ("LINKEDPLAYER", bool.TrueString);
					ObscuredPrefs.SetString ("TOKEN", data.data.token);
					ObscuredPrefs.SetString ("HIGHSCORE", "0");
					ObscuredPrefs.Save ();

					if (data.data.name_updated.ToLowerInvariant ().Equals ("n".ToLowerInvariant ())) {
						NameUpdateTab.SetActive (true);
						TogglePanel (true);
					} else {
						API.SendLog(695, "AccountManager.cs");
						SuccessfulLogin (data.data.user_id, data.data.name, data.data.name_updated, data.data.token, data.data.score, data.data.credit_claimed, data.data.credit, data.data.q, data.data.v, data.data.link, data.data.mobile_web, data.data.account_status, data.data.facebook_id, data.data.daily_gem, data.data.mphone, data.data.firebase_id, data.data.is_telco_link);
						API.SendLog(713, "AccountManager.cs");
						UpdateNameSuccessEvent.Invoke ();
					}
					Firebase.Analytics.FirebaseAnalytics.LogEvent ("Social", "Telco", "Register");
					break;
				case "201":
					API.SendLog(720, "AccountManager.cs");
					DataVault.instance.SharedUIElement.ShowMessage ("You have already subscribed to this service.");
					ObscuredPrefs.SetString ("LINKEDPLAYER", bool.TrueString);
					ObscuredPrefs.SetString ("TOKEN", data.data.token);
					ObscuredPrefs.Save ();

					if (data.data.name_updated.ToLowerInvariant ().Equals ("n".ToLowerInvariant ())) {
						NameUpdateTab.SetActive (true);
						TogglePanel (true);
					} else {
						API.SendLog(730, "AccountManager.cs");
						SuccessfulLogin (data.data.user_id, data.data.name, data.data.name_updated, data.data.token, data.data.score, data.data.credit_claimed, data.data.credit, data.data.q, data.data.v, data.data.link, data.data.mobile_web, data.data.account_status, data.data.facebook_id, data.data.daily_gem, data.data.mphone, data.data.firebase_id, data.data.is_telco_link);
						API.SendLog(748, "AccountManager.cs");
						UpdateNameSuccessEvent.Invoke ();

					}
					Firebase.Analytics.FirebaseAnalytics.LogEvent ("Social", "Telco", "Login");
					break;
				case "320":
					API.SendLog(753, "AccountManager.cs");
					// Unlike DoStart, this matches the saved provider by exact name and defaults
					// to FREE. Only QUALAZO gets the new-user subscription prompt.
					string playerProvider = ObscuredPrefs.GetString("VERSION", Variables.Providers.FREE.ToString());
					Variables.Providers p = Variables.Providers.FREE;
					foreach (Variables.Providers c in System.Enum.GetValues(typeof(Variables.Providers))) {
						if (playerProvider == c.ToString()) {
							p = c;
							break;
						}
					}

					switch (p) {
					case Variables.Providers.QUALAZO:
						DataVault.instance.SharedUIElement.OnNewUserSubscribe.Invoke ();

						// The old listeners are removed first, so repeated 320 responses do not
						// stack the handlers.
						DataVault.instance.SharedUIElement.OnConfirmSubscription.RemoveAllListeners();
						DataVault.instance.SharedUIElement.OnConfirmSubscription.AddListener(() => {
							DataVault.instance.SharedUIElement.ShowMessage ("Subscription successful.");
							FindObjectOfType<LeaderboardManager> ().LoadLeaderboard (true);
						});
						break;
					default:
						DataVault.instance.SharedUIElement.OnNonUserSubscribe.Invoke ();
						break;
					}
					break;
				// The retry action re-runs LinkTelco, which starts DoLinkTelco again with a fresh
				// request.
				case "350":
					DataVault.instance.SharedUIElement.ShowMessage("Unable to subscribe due to insufficient credit.");
					DataVault.instance.SharedUIElement.ToggleRetryLastAPI(() => {
						LinkTelco();
					});
					break;
				case "410":
					API.SendLog(786, "AccountManager.cs");
					// Clears all PlayerPrefs and restarts from the launch scene.
					PlayerPrefs.DeleteAll();
					UnityEngine.SceneManagement.SceneManager.LoadScene(Variables.LevelNames.Launch);
					break;
				// Any other status, like an empty response below, offers a retry of LinkTelco.
				default:
					DataVault.instance.SharedUIElement.ToggleRetryLastAPI(() => {
						LinkTelco();
					});
					break;
				}
			} else {
				DataVault.instance.SharedUIElement.ToggleRetryLastAPI(() => {
					LinkTelco();
				});
			}
		}, telco.MSISDNLink);
		yield return null;
	}

	/// <summary>
	/// Runs in this order: initialize the SDK if needed, then OnFBInitComplete, then login or
	/// CheckPermissions, then DoLinkFB. Each failure path re-enables the Facebook button.
	/// </summary>
	public void FacebookLogin(){
		HideError ();
		Loading (true);
		FacebookButton.interactable = false;

		if (!FB.IsInitialized) {
			FB.Init (OnFBInitComplete);
		} else {
			OnFBInitComplete ();
		}
	}

	void OnFBInitComplete(){
		if (FB.IsLoggedIn) {
			CheckPermissions ();
		} else {
			// Only the email permission is requested, because CheckPermissions refuses to link
			// without it.
			List<string> perms = new List<string> ();
			perms.Add ("email");
			FB.LogInWithReadPermissions (perms, FacebookLoginCallback);
		}
	}

	void FacebookLoginCallback(ILoginResult results){
		// Success is judged by FB.IsLoggedIn rather than by the result. A logged-in result
		// carrying an Error still shows that error.
		if (FB.IsLoggedIn) {
			if (results.Error != null) {
				ShowError (results.Error);
				FacebookButton.interactable = true;
			} else {
				CheckPermissions ();
			}
		} else {
			FB.LogOut ();
			ShowError ("Facebook login failed. Please try again.");
			FacebookButton.interactable = true;
		}
	}

	/// <summary>
	/// Looks for "email" among the granted permissions, ignoring case. Without it, the user is
	/// logged out so that the next attempt asks for the permission again.
	/// </summary>
	void CheckPermissions(){
		Loading (false);
		bool hasEmail = false;
		foreach (string permission in AccessToken.CurrentAccessToken.Permissions) {
			if (permission.ToLowerInvariant ().Equals ("email".ToLowerInvariant ())) {
				hasEmail = true;
				break;
			}
		}
		if (hasEmail) {
			StartCoroutine (DoLinkFB ());
		} else {
			FB.LogOut ();
			ShowError ("Check your Facebook email settings.");
			FacebookButton.interactable = true;
		}
	}

	/// <summary>
	/// On any failure, this logs out of Facebook and re-enables the button. On success,
	/// SuccessfulLogin takes over and the button stays disabled.
	/// </summary>
	IEnumerator DoLinkFB(){
		DoAPICall ("Link Facebook", API.DoLinkFB (), delegate(string jsonString) {
			if (jsonString != string.Empty) {
				LoginJSON data = JsonReader.Deserialize<LoginJSON>(jsonString);
				switch (data.status) {
				case "200":
					SuccessfulLogin (data.data.user_id, data.data.name, data.data.name_updated, data.data.token, data.data.score, data.data.credit_claimed, data.data.credit, data.data.q, data.data.v, data.data.link, data.data.mobile_web, data.data.account_status, data.data.facebook_id, data.data.daily_gem, data.data.mphone, data.data.firebase_id, data.data.is_telco_link);
					Firebase.Analytics.FirebaseAnalytics.LogEvent ("Social", "Facebook", "Link");
					break;
				default:
					ShowError (data.description);
					FacebookButton.interactable = true;
					FB.LogOut ();
					break;
				}
			} else {
				ShowError ("Link Facebook error: " + jsonString);
				FacebookButton.interactable = true;
				FB.LogOut ();
			}
		});
		yield return null;
	}

	public void DoUpdateName(){
		DataVault.instance.SharedUIElement.ToggleLoading (true);

		string finalName = NameInputField.text;

		// A blank field resends the stored display name, and a 200 response still marks
		// NAMEUPDATED as true.
		if (string.IsNullOrEmpty(finalName)) {
			finalName = ObscuredPrefs.GetString ("DISPLAYNAME");
		}

		// Both the shared loading overlay and DoAPICall's own loading state are active during this
		// request. The shared one is cleared first in the callback.
		DoAPICall ("Update Name", API.DoNameChange (finalName), delegate(string jsonString) {
			DataVault.instance.SharedUIElement.ToggleLoading (false);
			if (jsonString != string.Empty) {
				GenericJSON data = JsonReader.Deserialize<GenericJSON>(jsonString);
				switch (data.status) {
				case "200":
					ObscuredPrefs.SetBool ("NAMEUPDATED", true);
					ObscuredPrefs.SetString ("DISPLAYNAME", finalName);
					ObscuredPrefs.Save ();
					DataVault.instance.SharedUIElement.ShowMessage ("Name successfully updated!");
					NameUpdateTab.SetActive (false);
					TogglePanel (false);
					UpdateNameSuccessEvent.Invoke ();

					break;
				default:
					DataVault.instance.SharedUIElement.ShowMessage (data.description);
					break;
				}
			}  else {
				DataVault.instance.SharedUIElement.ShowMessage ("Update name failed. Please try again later.");
			}
		});
	}

	/// <summary>
	/// Writes the values without calling Save, so the caller must save. NAMEUPDATED is only ever
	/// set to true here, never cleared.
	/// </summary>
	protected void SavePlayerData(int user_id, string display_name, string name_updated, string token, int score, int credits_claimed, int credits, string mobile_weblink, string account_status, string facebook_id, bool daily_gems_claimed, string mphone, string is_telco_link){
		ObscuredPrefs.SetInt ("USERID", user_id);
		ObscuredPrefs.SetString ("DISPLAYNAME", display_name);

		if (!name_updated.ToLowerInvariant ().Equals ("n".ToLowerInvariant ())) {
			ObscuredPrefs.SetBool ("NAMEUPDATED", true);
		}

		ObscuredPrefs.SetInt ("FREECREDITSCLAIMED", credits_claimed);
		ObscuredPrefs.SetString ("TOKEN", token);
		ObscuredPrefs.SetString ("HIGHSCORE", score.ToString());

		ObscuredPrefs.SetString ("MOBILEWEBLINK", mobile_weblink);

		// Linked means status "a" (any case) together with a non-empty phone number. For example,
		// "A" with an empty phone number stores false.
		if (account_status.ToLowerInvariant () == "a".ToLowerInvariant () && !string.IsNullOrEmpty (mphone)) {
			ObscuredPrefs.SetBool ("ACCOUNTSTATUS", true);
		} else {
			ObscuredPrefs.SetBool ("ACCOUNTSTATUS", false);
		}

		// Negative credits are stored as 0. For example, -5 becomes 0, and 12 stays 12.
		if (credits > 0) {
			ObscuredPrefs.SetInt ("premium_leagueofstrikers", credits);
		} else {
			ObscuredPrefs.SetInt ("premium_leagueofstrikers", 0);
		}

		// An empty Facebook ID leaves any previously stored ID in place.
		if (!string.IsNullOrEmpty (facebook_id)) {
			ObscuredPrefs.SetString ("FACEBOOKID", facebook_id);
		}

		ObscuredPrefs.SetBool ("DAILYGEMSCLAIMED", daily_gems_claimed);

		ObscuredPrefs.SetString ("isTelcoLink", is_telco_link);
	}

	/// <summary>
	/// v holds the URL-safe Base64 of the UTF-8 archive password, and zip holds the archive bytes.
	/// The archive is written to a temporary file in DirPath, its entries are extracted there, and
	/// the file is deleted. Any exception is printed and swallowed, which skips the remaining
	/// steps, including the UPLINK assignment and RSAEncryptor.InitiateData.
	/// </summary>
	protected void GetSecureData(string zip, string v, string link){
		try{
			API.SendLog(994, "AccountManager.cs");
			string pw = Encoding.UTF8.GetString ( Singleton<Utils>.Instance.FromUrlSafeBase64 (v));
			byte[] zipData = Singleton<Utils>.Instance.FromUrlSafeBase64 (zip);
			string tempFile = Singleton<Utils>.Instance.DirPath + "/file.zip";
			File.WriteAllBytes (tempFile, zipData);
			using (ZipFile zipFile = ZipFile.Read (tempFile)) {
				foreach (ZipEntry e in zipFile) {
					if (!IsInsideFolder (Singleton<Utils>.Instance.DirPath, e.FileName)) {
						continue;
					}
					// Existing files are overwritten. KeyPath ends up as the name of the last
					// extracted entry.
					e.ExtractWithPassword (Singleton<Utils>.Instance.DirPath, ExtractExistingFileAction.OverwriteSilently, pw);
					Singleton<Utils>.Instance.KeyPath = e.FileName;
				}
			}
			File.Delete (tempFile);
			API.instance.UPLINK = link;
			RSAEncryptor.InitiateData ();
			API.SendLog(1012, "AccountManager.cs");
		}catch(Exception e){
			print (e);
		}
	}

	/// <summary>
	/// Resolves both paths to absolute form and requires the target to start with the root, using
	/// an ordinal comparison. The trailing separator stops "/d" from accepting "/dx/f". For
	/// example, with root "/d/" the entry "../e" resolves to "/e" and is rejected. An empty baseDir
	/// means the current directory.
	/// </summary>
	private static bool IsInsideFolder(string baseDir, string entryName){
		string root = Path.GetFullPath (string.IsNullOrEmpty (baseDir) ? "." : baseDir);
		if (!root.EndsWith (Path.DirectorySeparatorChar.ToString ())) {
			root += Path.DirectorySeparatorChar;
		}
		string target = Path.GetFullPath (Path.Combine (root, entryName));
		return target.StartsWith (root, StringComparison.Ordinal);
	}

	protected virtual IEnumerator UpdateCredits(){
		API.SendLog(1021, "AccountManager.cs");
		// Reads and rewrites the stored credit count unchanged, with 0 when absent.
		int credits = ObscuredPrefs.GetInt ("premium_leagueofstrikers", 0);
		ObscuredPrefs.SetInt ("premium_leagueofstrikers", credits);

		// The wait uses realtimeSinceStartup, so it lasts half a second regardless of
		// Time.timeScale.
		float timeOut = Time.realtimeSinceStartup + 0.5f;
		while (Time.realtimeSinceStartup < timeOut) yield return null;
		API.SendLog(1030, "AccountManager.cs");
		ActionAfterSuccessfulLogin ();
	}

	/// <summary>
	/// These three hooks are the extension points for subclasses. The defaults show a logout
	/// message, do nothing, and send a log, in that order.
	/// </summary>
	protected virtual void ActionOnLogout(){
		ShowError ("You have successfully logged out.");
	}

	protected virtual void ActionOnErrorDetected(){

	}

	protected virtual void ActionAfterSuccessfulLogin(){
		API.SendLog(1043, "AccountManager.cs");
	}

	/// <summary>
	/// Uses the live carrier name with substring matching, not the saved VERSION. Only LORROLIA and
	/// FENTETOR go through the 3G and subscription checks.
	/// </summary>
	public void MainMenuLeaderboardFlow(){
		string playerProvider = ReturnCarrierName ();
		Variables.Providers p = Variables.Providers.FREE;
		foreach (Variables.Providers c in System.Enum.GetValues(typeof(Variables.Providers))) {
			if (playerProvider.ToLowerInvariant().Contains (c.ToString().ToLowerInvariant())) {
				p = c;
				break;
			}
		}

		switch (p) {
		case Variables.Providers.LORROLIA:
		case Variables.Providers.FENTETOR:
			if (DataVault.instance.Check3G ()) {
				if (ObscuredPrefs.GetBool ("ACCOUNTSTATUS", false)) {
					DataVault.instance.SharedUIElement.ShowMessage ("Success!");
					FindObjectOfType<LeaderboardManager> ().DisableButton ();
				} else {
					DataVault.instance.SharedUIElement.OnConfirmSubscription.RemoveAllListeners();
					DataVault.instance.SharedUIElement.OnConfirmSubscription.AddListener(() => {
						if (!ObscuredPrefs.GetBool("NAMEUPDATED", false)) {
							NameUpdateTab.SetActive (true);
						} else {
							FindObjectOfType<MenuManager> ().Leaderboards ();
							ActionAfterSuccessfulLogin ();
						}

						UpdateNameSuccessEvent.AddListener (delegate {
						});
					});

					DataVault.instance.SharedUIElement.OnConfirmSubscription.RemoveAllListeners ();

					// After confirmation, the name tab opens if the name is still unset. Its
					// success event then either opens the leaderboards in the Menu scene or runs
					// UploadScoreSuccess.
					DataVault.instance.SharedUIElement.OnConfirmSubscription.AddListener (() => {
						if (!ObscuredPrefs.GetBool ("NAMEUPDATED", false)) {
							NameUpdateTab.SetActive (true);
						}
					});

					// Clearing here also removes any listener added by ForceUpdateName.
					UpdateNameSuccessEvent.RemoveAllListeners ();
					UpdateNameSuccessEvent.AddListener (() => {
						if (SceneManager.GetActiveScene ().name.Equals ("Menu")) {
							DataVault.instance.SharedUIElement.ShowMessage ("Success!");
							FindObjectOfType<LeaderboardManager> ().DisableButton ();
							FindObjectOfType<MenuManager> ().Leaderboards ();
						} else {
							UploadScoreSuccess ();
						}
					});

					DataVault.instance.SharedUIElement.OnNewUserSubscribe.Invoke ();
				}
			} else {
				DataVault.instance.SharedUIElement.Toggle3G (true);
			}
			break;
		default:
			// Other providers see the non-subscriber prompt, and the leaderboards still open.
			DataVault.instance.SharedUIElement.OnNonUserSubscribe.Invoke ();
			FindObjectOfType<MenuManager> ().Leaderboards ();
			break;
		}
	}

	/// <summary>
	/// The saved provider is matched by exact name. Only a linked QUALAZO account rewires the
	/// upload button to open the leaderboard and opens it right away.
	/// </summary>
	public void UploadScoreSuccess(){
		if (!ObscuredPrefs.GetBool ("NAMEUPDATED", false)) {
			NameUpdateTab.SetActive (true);
		}

		string playerProvider = ObscuredPrefs.GetString("VERSION", Variables.Providers.FREE.ToString());
		Variables.Providers p = Variables.Providers.FREE;
		foreach (Variables.Providers c in System.Enum.GetValues(typeof(Variables.Providers))) {
			if (playerProvider == c.ToString()) {
				p = c;
				break;
			}
		}

		switch (p) {
		case Variables.Providers.QUALAZO:
			if (ObscuredPrefs.GetBool ("ACCOUNTSTATUS", false)) {
				UploadScoreText.text = "Rankings";
				UploadScoreButton.onClick.RemoveAllListeners ();
				UploadScoreButton.onClick.AddListener (() => {
					FindObjectOfType<LeaderboardManager> ().LoadLeaderboard (true);
				});

				FindObjectOfType<LeaderboardManager> ().LoadLeaderboard (true);
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// A saved provider equal to the contest provider either opens the leaderboard when isTelcoLink
	/// is "Y" (any case), or shows the subscription prompt when Check3G passes, or else shows the
	/// 3G prompt. Any other provider gets the portal-only message.
	/// </summary>
	public void StartUploadScoreFlow(){
		string playerProvider = ObscuredPrefs.GetString("VERSION", Variables.Providers.FREE.ToString());
		Variables.Providers p = Variables.Providers.FREE;
		foreach (Variables.Providers c in System.Enum.GetValues(typeof(Variables.Providers))) {
			if (playerProvider == c.ToString()) {
				p = c;
				break;
			}
		}

		if (p.Equals (DataVault.instance.ContestProvider)) {
			if (ObscuredPrefs.GetString ("isTelcoLink").Equals("Y", StringComparison.OrdinalIgnoreCase)) {
				UploadScoreText.text = "Rankings";
				UploadScoreButton.onClick.RemoveAllListeners ();
				UploadScoreButton.onClick.AddListener (() => {
					FindObjectOfType<LeaderboardManager> ().LoadLeaderboard (true);
				});
				FindObjectOfType<LeaderboardManager> ().LoadLeaderboard (true);
			} else if (DataVault.instance.Check3G ()) {
				DataVault.instance.SharedUIElement.OnConfirmSubscription.RemoveAllListeners();
				DataVault.instance.SharedUIElement.OnConfirmSubscription.AddListener(() => {
					if (!ObscuredPrefs.GetBool("NAMEUPDATED", false)) {
						NameUpdateTab.SetActive (true);
					}
				});

				// The old listeners are cleared first, so a successful name update after
				// subscribing only loads the leaderboard.
				UpdateNameSuccessEvent.RemoveAllListeners ();
				UpdateNameSuccessEvent.AddListener (() => {
					FindObjectOfType<LeaderboardManager>().LoadLeaderboard(true);
				});

				DataVault.instance.SharedUIElement.OnNewUserSubscribe.Invoke ();
			} else {
				DataVault.instance.SharedUIElement.Toggle3G (true);
			}
		}else{
			DataVault.instance.SharedUIElement.OnNonUserSubscribeMessage.text = "the game tournament leaderboard is only available to " + telco.GamePortalName + " users.";
			DataVault.instance.SharedUIElement.OnNonUserSubscribe.Invoke ();
		}
	}

}
