/*
 * Runs the lucky chest screen. Update shows the saved gem balance and the open button each frame.
 * BtnOpenChest checks that balance, reveals the chest that LuckyChestScroll has selected through
 * chestPick, and posts a do_open_chest form through DoAPICall. The reply callback then shows the
 * prize image or message, saves the new balance and logs analytics. BtnReset restores the chests
 * and hides the result. The chestOpened flag ties Update to the two buttons: while it is set, the
 * open button stays hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Pathfinding.Serialization.JsonFx;
using PelleVio;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class LuckyChest : MonoBehaviour
{
	//Chest selection
	public int chestPick = 0;

	private int creditGem;
	private bool showBtnShop = false;
	/// <summary>
	/// Set by BtnOpenChest and cleared by BtnReset. Update hides BtnOpenChest whenever this is
	/// true.
	/// </summary>
	private bool chestOpened = false;

	/// <summary>
	/// Shown only when the server replies with status "310".
	/// </summary>
	public GameObject errorDialog;

	/// <summary>
	/// Read by DoAPICall only when useHttpCall is true, for MSISDNLink.
	/// </summary>
	private TelcoData telcoData;

	// Use this for initialization
	void Start ()
	{
		telcoData = PelleVio.PelleVio.Instance.GetTelcoData (PelleVio.PelleVio.Instance.ContestTelco);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// This runs every frame, so the label and both buttons are reset each frame. An open
		// button hidden by BtnOpenChest stays hidden until BtnReset.
		transform.Find ("BtmMsg").GetComponent<Text> ().text = "You have " + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt ("premium_leagueofstrikers") + " gem(s)";

		creditGem = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt ("premium_leagueofstrikers");
		transform.Find ("BtnOpenChest").gameObject.SetActive (!chestOpened);
		// The shop button is forced off every frame, so nothing else can keep it visible.
		transform.Find ("BtnShop").gameObject.SetActive (false);
	}

	public void BtnOpenChest ()
	{
		//check gem
		if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt ("premium_leagueofstrikers") <= 0) {
			//show snackbar--insufficient gem(s)
			DataVault.instance.SharedUIElement.ShowMessage ("Insufficient Gems");
			return;
		}

		// For chestPick 2 this looks up "Chest2". GameObject.Find only finds active objects, so
		// the chest must be active.
		GameObject pickedChest = GameObject.Find ("Chest" + chestPick).gameObject;
		pickedChest.GetComponent<Image> ().enabled = false;
		// The chest's own Image is hidden and its first child is shown. BtnReset undoes both.
		pickedChest.transform.GetChild (0).gameObject.SetActive (true);
		transform.Find ("BtnOpenChest").gameObject.SetActive (false);
		chestOpened = true;

		//Result page for chest won
		GameObject resultImage = transform.Find ("Result").gameObject.transform.Find ("Image").gameObject;
		// The result objects are looked up before the request so the reply callback can use them.
		GameObject resultLight = transform.Find ("Result").gameObject.transform.Find ("Light").gameObject;
		GameObject resultMessage = transform.Find ("Result").gameObject.transform.Find ("Message").gameObject;

		// useHttpCall is false, so the request goes to API.instance.SERVER_URL.
		StartCoroutine (DoAPICall ("Lucky Chest", GetLuckyChestForm (), false, 
			(jsonString) => {

				// An empty reply is ignored, so no analytics are sent for it.
				if (jsonString != String.Empty)
				{

					string outcome = string.Empty;

					LuckyChestResult luckyChestResult = JsonReader.Deserialize<LuckyChestResult>(jsonString);
					switch(luckyChestResult.status){
					case "200":
						if(!string.IsNullOrEmpty(luckyChestResult.data.image)){
							outcome = "Successful";

							string url = luckyChestResult.data.image;
							if(!string.IsNullOrEmpty (url)){
							StartCoroutine(LoadImage(url, (texture2d) =>{

									// The sprite covers the whole texture, with its pivot at the
									// bottom-left corner (0, 0).
									resultImage.GetComponent<Image>().sprite = Sprite.Create(texture2d, new Rect(0.0f, 0.0f, texture2d.width, texture2d.height), new Vector2(0, 0));
									resultImage.SetActive(true);

									}));
								}
							}

						//if message is not null, show message only
						if(luckyChestResult.data.message != null)
						{
							resultMessage.GetComponent<Text>().text = luckyChestResult.data.message;
							resultMessage.SetActive(true);
						}


						//update gem after chest open
						CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt ("premium_leagueofstrikers", luckyChestResult.data.credit_balance);
						// The new balance is saved first so the currency counters read the updated
						// value. The label on the next line is set at once instead of waiting for
						// Update.
						FindObjectOfType<InAppPurchaseManager> ().UpdateCurrencyCounters ();
						transform.Find ("BtmMsg").GetComponent<Text> ().text = "You have " + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt ("premium_leagueofstrikers") + " gem(s)";

						//show reward
						resultLight.SetActive(true);

						transform.Find ("Result").gameObject.SetActive (true);
						//show btn reset
						transform.Find ("BtnResetChest").gameObject.SetActive (true);

						// The success event is logged only on status "200". Statuses "310", "320"
						// and "330" log "Failed".
						Firebase.Analytics.FirebaseAnalytics.LogEvent("LuckyDraw", "Open", "Success");
						break;

					case "310":
						outcome = "Failed";
						// Only "310" opens errorDialog. "320" and "330" just set the outcome and
						// log the event.
						errorDialog.SetActive(true);
						Firebase.Analytics.FirebaseAnalytics.LogEvent("LuckyDraw", "Open", "Failed");
						break;

					case "320":
						outcome = "Failed";
						//Sorry not enough resource
						Firebase.Analytics.FirebaseAnalytics.LogEvent("LuckyDraw", "Open", "Failed");
						break;

					case "330":
						outcome = "Failed";
						Firebase.Analytics.FirebaseAnalytics.LogEvent("LuckyDraw", "Open", "Failed");
						break;

					}

					// For any status not listed, outcome stays empty and is still sent.
					AppsFlyer.trackEvent("af_openLuckySpin", outcome);
				}

			}));

	}

	IEnumerator LoadImage(string imageUrl, System.Action<Texture2D> callBack)
	{
		WWW www = new WWW(imageUrl);
		yield return www;

		if (callBack != null) {

			callBack (www.texture);

		}
		www.Dispose ();
	}

	//reset visuals
	public void BtnReset()
	{
		//reset chest
		GameObject chestStrip = transform.Find ("Chest").GetChild(0).gameObject;
		// The loop walks every chest under the "Chest" container.
		foreach (Transform chest in chestStrip.transform) //find all chest child
		{

			// Each chest gets its Image back and its first child hidden, the reverse of
			// BtnOpenChest.
			chest.GetComponent<Image> ().enabled = true;
			chest.transform.GetChild (0).gameObject.SetActive (false);
		}

		//back back button
		transform.Find ("BtnOpenChest").gameObject.SetActive (true);
		// Clearing the flag stops Update from hiding the open button again.
		chestOpened = false;
		transform.Find ("BtnResetChest").gameObject.SetActive (false);

		//result gameobj
		transform.Find ("Result").gameObject.SetActive (false);
		// Each child of Result is hidden as well, so the next successful open shows only what its
		// reply contains.
		transform.Find ("Result").gameObject.transform.Find ("Image").gameObject.SetActive (false);
		transform.Find ("Result").gameObject.transform.Find ("Light").gameObject.SetActive (false);
		transform.Find ("Result").gameObject.transform.Find ("Message").gameObject.SetActive (false);

	}
		

	//-----Api Service

	private WWWForm GetLuckyChestForm(){

		// Builds the same fields that API.AddGameData would, plus the token, so API.instance must
		// already be initialized.
		WWWForm form = new WWWForm ();
		form.AddField ("c", "do_open_chest");
		form.AddField ("game_id", API.instance.GAME_ID);
		Regex regex = new Regex ("[^a-zA-Z0-9]");
		string model = regex.Replace (SystemInfo.deviceModel, string.Empty);
		form.AddField ("device_model", model);
		form.AddField ("token", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("TOKEN"));
		return form;
	}

	/// <summary>
	/// Picks the URL, posts the form with a 30 second timeout and hands the raw reply to
	/// CallBackString. The callback runs inside the same try block as the GenericJSON parse, so an
	/// exception in the callback is caught and logged rather than thrown. A network error or
	/// timeout calls DataVault.instance.Reconnect.
	/// </summary>
	protected IEnumerator DoAPICall (string debugName, WWWForm form, bool useHttpCall,  
		System.Action<string> CallBackString)
	{

		string callUrl=string.Empty;

		string finalresponse = string.Empty;

		if (useHttpCall) { //HTTPS
			callUrl = telcoData.MSISDNLink;

		} else {

			callUrl = API.instance.SERVER_URL;
		}

		//DEBUG URLS
		if (Debug.isDebugBuild) {

			Debug.Log (debugName + " url : " + callUrl);

		}

		ObservableWWW.Post (
			callUrl,
			form.data).Timeout (System.TimeSpan.FromSeconds (30)).Subscribe (result => {

			GenericJSON genericJson = new GenericJSON ();

			try {

				genericJson = JsonReader.Deserialize<GenericJSON> (result);

				{
					//call back
					CallBackString (result);
				}

			} catch (Exception e) {
				Debug.Log ("error caught--->" + e.StackTrace.ToString ());
				Debug.Log ("error msg--->" + e.Message.ToString ());

			}
		}, exception => {
			//exception
			DataVault.instance.Reconnect ();
		});

		// The coroutine ends after one frame, while the reply arrives later through the
		// subscription. Its end therefore does not mean the request has finished.
		yield return null;
	}


}
