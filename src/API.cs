/*
 * Builds the WWWForm request bodies sent to the game server, one pair of methods per server
 * command. Each static entry point calls a virtual builder on the shared instance, which
 * Initialize creates as a provider-specific subclass, so a subclass can override a single form.
 * Most builders start from AddGameData, which adds the command name "c", the game id and a cleaned
 * device model, and then add the stored TOKEN and any fields that request needs. Initialize must
 * run before any static entry point, because they all go through instance. SERVER_URL and GAME_ID
 * also read the provider that Initialize stores. SendLog does not use instance and posts its own
 * form.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Security.Cryptography.X509Certificates;
using Facebook.Unity;
using System;
using UniRx;
using Assets.Modules.Utility_Module;
using PelleVio;



public class API {
	/// <summary>
	/// Set only by the protected constructor. It is returned by SERVER_URL for every provider
	/// except FENTETOR.
	/// </summary>
	protected readonly string current_server_url;
	/// <summary>
	/// Set only by the protected constructor. It is returned by GAME_ID for every provider except
	/// FENTETOR.
	/// </summary>
	protected readonly string current_game_id;
	/// <summary>
	/// The single shared builder. It is null until Initialize runs, and later Initialize calls
	/// leave it as it is.
	/// </summary>
	public static API instance;
	/// <summary>
	/// Static, so it is shared by every instance. SERVER_URL and GAME_ID read it on each access.
	/// </summary>
	static Variables.Providers _provider;

	/// <summary>
	/// Being private, this constructor cannot be used from outside, and subclasses cannot chain to
	/// it. Subclasses must go through the protected constructor.
	/// </summary>
	private API()
	{

	}

	protected API(string server_url, string game_id)
	{
		current_server_url = server_url;
		current_game_id = game_id;

	}

	static Action<string> es;

	public string SERVER_URL{

		get{
			// The FENTETOR provider takes its URL and game id from the second telco entry, not from
			// the constructor values.
			if (_provider == Variables.Providers.FENTETOR) {

				// TelcoDataAry needs at least two entries here, or the indexer throws.
				return PelleVio.PelleVio.Instance.TelcoDataAry [1].APILink;

			} else {
				return current_server_url;
			}
		}
	}
	public string GAME_ID{
		get{
			if (_provider == Variables.Providers.FENTETOR) {

				return PelleVio.PelleVio.Instance.TelcoDataAry [1].GameID.ToString ();

			} else {
				return current_game_id;
			}
		}
	}

	public string UPLINK { get; set; }

	public static void Initialize(Variables.Providers provider)
	{
		// The provider argument is always replaced by the contest telco. Only FENTETOR or LORROLIA can be
		// chosen, and the other cases cannot be reached from here.
		if (PelleVio.PelleVio.Instance.ContestTelco == TELCO_HOST.FENTETOR) {
			provider = Variables.Providers.FENTETOR;
		} else {
			provider = Variables.Providers.LORROLIA;
		}
		// This is assigned before the null check on instance, so it changes on every call. A
		// second Initialize with a different contest telco therefore changes where the existing
		// instance's SERVER_URL and GAME_ID come from.
		_provider = provider;


		//Initialize according to the game's requirements
		if(instance==null)
		{
			switch (provider){

			case Variables.Providers.LORROLIA:
				instance = new API_LORROLIA ();
				break;

			case Variables.Providers.TELDERIA:
				instance = new API_TELDERIA ();
				break;

			case Variables.Providers.QUALAZO:
				instance = new API_QUALAZO ();
				break;

			case Variables.Providers.MELREVEX:
				instance = new API_MELREVEX ();
				break;

			case Variables.Providers.FENTETOR:
				instance = new API_FENTETOR ();
				break;
			default:
				//Google
				instance = new API_GOOGLE();
				break;

			}


		}


	}

	/// <summary>
	/// Adds fields to the form it is given and returns that same form, so callers can pass in a new
	/// WWWForm and keep the result. GAME_ID is read on each call, so it follows the current
	/// provider.
	/// </summary>
	public WWWForm AddGameData(WWWForm form, string request)
	{
 		form.AddField ("c", request); 
		form.AddField ("game_id", GAME_ID);
		Regex regex = new Regex ("[^a-zA-Z0-9]");
		// Removes every character that is not an ASCII letter or digit. For example, "SM-G960F"
		// becomes "SMG960F" and "iPhone10,3" becomes "iPhone103".
		string model = regex.Replace (SystemInfo.deviceModel, string.Empty);
		form.AddField ("device_model", model);

		return form;
	}

	//Equipment Shop Info
	public static WWWForm GetEquipmentShopInfo(){


		// Throws a NullReferenceException if Initialize has not run yet. The same holds for every
		// static entry point below.
		WWWForm form = instance.GetEquipmentShopInfoForm ();
		return form;

	}
		
	virtual public WWWForm GetEquipmentShopInfoForm()
	{
		
		WWWForm form = AddGameData (new WWWForm (), "get_shop_item");
		// The session token is read from ObscuredPrefs under "TOKEN" each time a form is built, so
		// it picks up the latest saved value.
		form.AddField ("token", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("TOKEN"));
		return form;


	}

	//Do Register Temp
	public static WWWForm DoRegisterTemp(){


		WWWForm form = instance.RegisterTempForm ();

		return form;

	}

	virtual public WWWForm RegisterTempForm()
	{
		WWWForm form = AddGameData (new WWWForm (), "do_register_temp");

		return form;
	}

	//Link Telco
	public static WWWForm DoLinkTelco(){


		WWWForm form = instance.LinkTelcoForm ();
		return form;

	}

	virtual public WWWForm LinkTelcoForm()
	{
		WWWForm form = AddGameData (new WWWForm (), "do_link_telco");
		form.AddField ("token", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("TOKEN"));
		return form;
	}

	//Link Facebook
	public static WWWForm DoLinkFB(){


		WWWForm form = instance.LinkFBForm ();
		return form;
	}

	virtual public WWWForm LinkFBForm()
	{
		WWWForm form = AddGameData (new WWWForm (), "do_link_fb");
		form.AddField ("token", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("TOKEN"));
		// Needs a current Facebook login, because the access token is read through
		// AccessToken.CurrentAccessToken.
		form.AddField ("access_token", AccessToken.CurrentAccessToken.TokenString);
		return form;
	}
		
	//Do version checking
	public static WWWForm DoVersionChecking(){


		WWWForm form = instance.VersionCheckingForm ();

		return form;

	}

	virtual public WWWForm VersionCheckingForm()
	{


		WWWForm form = AddGameData (new WWWForm (), "get_game_info");
		return form;	

	}

	//Use item
	public static WWWForm DoUseItem(int itemID){


		WWWForm form = instance.DoUseItemForm (itemID);
		return form;

	}

	virtual public WWWForm DoUseItemForm(int itemID)
	{

		WWWForm form = AddGameData (new WWWForm (), "do_use_item");
		form.AddField ("token", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("TOKEN"));
		// The item id is sent as its decimal string, so 7 becomes "7".
		form.AddField ("item_id", itemID.ToString());
		return form;
	}

	public static WWWForm UploadScore(int score)
	{

		WWWForm form = instance.UploadScoreForm (score);
		return form;
	}

	virtual public WWWForm UploadScoreForm(int score){

		// Adds the fields by hand instead of calling AddGameData. The form sends the same game_id
		// and device_model but has no "c" command field. The score goes in "total".
		WWWForm form = new WWWForm ();
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		form.AddField ("total", score.ToString());
		form.AddField ("game_id", GAME_ID);
		Regex regex = new Regex ("[^a-zA-Z0-9]");
		string model = regex.Replace (SystemInfo.deviceModel, string.Empty);
		form.AddField ("device_model", model);

		return form;

	}

	public static WWWForm UploadScoreSecure(string uplink, string code, string hash)
	{

		// The secure variants get their base form from the overridable builder and then append
		// code and hash here. Every provider's override therefore ends up with these two fields
		// last.
		WWWForm form = instance.UploadScoreSecureForm ();
		// uplink is not used. Only code and hash are sent.
		form.AddField ("code", code);
		form.AddField ("hash", hash);
		return form;
	}

	virtual public WWWForm UploadScoreSecureForm(){

		WWWForm form = AddGameData (new WWWForm (), "do_upload_score");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));

		return form;

	}

	//Revive
	public static WWWForm DoRevive(int level){


		WWWForm form = instance.DoReviveForm (level);
		return form;

	}

	virtual public WWWForm DoReviveForm(int level)
	{

		// Built like UploadScoreForm: token, level, game_id and device_model, with no "c" command
		// field.
		WWWForm form = new WWWForm ();
		form.AddField ("token", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		form.AddField ("level", level.ToString());
		form.AddField ("game_id", GAME_ID);
		Regex regex = new Regex ("[^a-zA-Z0-9]");
		string model = regex.Replace (SystemInfo.deviceModel, string.Empty);
		form.AddField ("device_model", model);
		return form;
	}

	public static WWWForm DoReviveSecure(string c1, string c2, string c3)
	{

		// The second argument is sent as "code" and the third as "hash".
		WWWForm form = instance.DoReviveSecureForm();
		form.AddField ("code", c2);
		form.AddField ("hash", c3);
		return form;
	}

	virtual public WWWForm DoReviveSecureForm(){

		// Uses the same "do_retry" command as SpendCreditsForm. The two requests differ only in
		// the code and hash that DoReviveSecure adds.
		WWWForm form = AddGameData (new WWWForm (), "do_retry");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));

		return form;

	}

	//Buy Item
	public static WWWForm DoBuyItem(int itemID){


		WWWForm form = instance.DoBuyItemForm (itemID);
		return form;

	}

	virtual public WWWForm DoBuyItemForm(int itemID)
	{

		// Built like DoReviveForm, with item_id in place of level and no "c" command field.
		WWWForm form = new WWWForm ();
		form.AddField ("token", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		form.AddField ("item_id", itemID.ToString());
		form.AddField ("game_id", GAME_ID);
		Regex regex = new Regex ("[^a-zA-Z0-9]");
		string model = regex.Replace (SystemInfo.deviceModel, string.Empty);
		form.AddField ("device_model", model);
		return form;
	}

	public static WWWForm DoBuyItemSecure(string c1, string c2, string c3)
	{

		WWWForm form = instance.DoBuyItemSecureForm();
		form.AddField ("code", c2);
		form.AddField ("hash", c3);
		return form;
	}

	virtual public WWWForm DoBuyItemSecureForm(){

		// The purchase command behind DoBuyItemSecure. The caller's code and hash are added after
		// this form is built.
		WWWForm form = AddGameData (new WWWForm (), "do_buy_item");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));

		return form;
	}



	//FB Registration
	public static WWWForm DoRegisterFB(string email, string name){
	

		WWWForm form = instance.FBRegistrationForm (email, name);
		return form;

	}

	virtual public WWWForm FBRegistrationForm(string email, string name)
	{

		// The account is identified through the Facebook access token alone; no stored TOKEN is
		// sent.
		WWWForm form = AddGameData (new WWWForm (), "do_register_fb");
		form.AddField ("access_token", AccessToken.CurrentAccessToken.TokenString);
		return form;
	}

	//FB Login
	public static WWWForm LoginFB(){


		WWWForm form = instance.FBLoginForm ();
		return form;

	}

	virtual public WWWForm FBLoginForm()
	{

		// Login relies on the Facebook access token and not on the stored TOKEN. TokenLoginForm is
		// the counterpart that uses the stored TOKEN.
		WWWForm form = AddGameData (new WWWForm (), "do_login_fb");
		form.AddField ("access_token", AccessToken.CurrentAccessToken.TokenString);
		return form;
	}
	public static WWWForm DoTokenLogin(){

		WWWForm form = instance.TokenLoginForm ();
		return form;

	}

	virtual public WWWForm TokenLoginForm()
	{
		
		// Signs in again with the saved TOKEN, without Facebook.
		WWWForm form = AddGameData (new WWWForm (), "do_login_token");
		form.AddField ("token", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));

		return form;
	}

	//Profile page edit
	public static WWWForm DoNameChange(string newname)
	{

		WWWForm form = instance.NameChangeForm (newname);
		return form;

	}

	virtual public WWWForm NameChangeForm(string newname)
	{

		WWWForm form = AddGameData (new WWWForm (), "do_update_profile");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		form.AddField ("name", newname);
		return form;
	}

	//Claim-CreditPage
	public static WWWForm ClaimFreeCredits()
	{
		WWWForm form = instance.ClaimFreeCreditsForm ();
		return form;
	}

	virtual public WWWForm ClaimFreeCreditsForm()
	{
		WWWForm form = AddGameData (new WWWForm (), "do_get_free_credit");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		// "type" is always the fixed value "fb".
		form.AddField ("type", "fb");
		return form;
	}

	public static WWWForm ClaimFBCredits()
	{
		WWWForm form = instance.ClaimFBCreditsForm ();
		return form;
	}

	virtual public WWWForm ClaimFBCreditsForm()
	{
		// Sends both the game's stored TOKEN and the Facebook access token, so a Facebook session
		// is required.
		WWWForm form = AddGameData (new WWWForm (), "do_get_fb_credit");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		form.AddField ("access_token", AccessToken.CurrentAccessToken.TokenString);
		return form;
	}

	//Store Page
	public static WWWForm SendBuyIntentAndroid()
	{
		WWWForm form = instance.BuyIntentFormAndroid ();
		return form;
	}

	virtual public WWWForm BuyIntentFormAndroid()
	{
		// Opens an Android store payment session. BuyIntentFormIOS does the same with the Apple
		// command.
		WWWForm form = AddGameData (new WWWForm (), "do_google_pay_session");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		return form;
	}

	public static WWWForm SendBuyIntentIOS()
	{
		WWWForm form = instance.BuyIntentFormIOS ();
		return form;
	}

	virtual public WWWForm BuyIntentFormIOS()
	{
		WWWForm form = AddGameData (new WWWForm (), "do_apple_pay_session");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		return form;
	}
		
	public static WWWForm DoCarrierBilling(string productcode)
	{
		WWWForm form = instance.CarrierBillingForm (productcode);
		return form;

	}

	virtual public WWWForm CarrierBillingForm(string productcode)
	{

		WWWForm form = AddGameData (new WWWForm (), "do_charge");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		// The product code passed in is sent as package_id.
		form.AddField ("package_id", productcode);
		return form;

	}

	public static WWWForm ReceiptValidation(string receipt, string requestId){


		WWWForm form = instance.ReceiptValidationForm (receipt, requestId);
		return form;

	}

	virtual public WWWForm ReceiptValidationForm(string receipt, string requestId){

		// The store receipt and the request id returned for the payment session are sent together
		// for redemption.
		WWWForm form = AddGameData (new WWWForm (), "do_google_pay_redeem");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		form.AddField ("receipt", receipt);
		form.AddField ("request_id", requestId);

		return form;
	}

	public static WWWForm ReceiptValidationIOS(string receipt, string requestId){


		WWWForm form = instance.ReceiptValidationIOSForm (receipt, requestId);
		return form;

	}

	virtual public WWWForm ReceiptValidationIOSForm(string receipt, string requestId){

		// The iOS counterpart of ReceiptValidationForm, with the same fields and the Apple redeem
		// command.
		WWWForm form = AddGameData (new WWWForm (), "do_apple_pay_redeem");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		form.AddField ("receipt", receipt);
		form.AddField ("request_id", requestId);

		return form;
	}

	//spend 1 credit to revive
	public static WWWForm SpendCredits(){


		WWWForm form = instance.SpendCreditsForm ();
		return form;

	}

	virtual public WWWForm SpendCreditsForm()
	{

		// Same command as DoReviveSecureForm but without code and hash.
		WWWForm form = AddGameData (new WWWForm (), "do_retry");
		form.AddField ("token",CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("TOKEN"));
		return form;
	}




	//Get Leaderboard
	public static WWWForm GetInGameLeaderboard(int currentpage)
	{

		WWWForm form = instance.GetInGameLeaderboardForm (currentpage);
		return form;

	}

	virtual public WWWForm GetInGameLeaderboardForm(int currentpage){

		WWWForm form = AddGameData (new WWWForm (), "get_leaderboard");

		form.AddField ("token", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("TOKEN"));
		// The page number is sent as a decimal string.
		form.AddField ("page", currentpage.ToString());

		return form;
	}

	//sendlog
	public static void SendLog(int line, string filename)
	{

		// Logs are sent only when the contest telco is LORROLIA.
		if (PelleVio.PelleVio.Instance.ContestTelco != TELCO_HOST.LORROLIA) {
			return;
		}

		string deviceID = SystemInfo.deviceUniqueIdentifier;
		string os = SystemInfo.operatingSystem;
		string text =  deviceID + "\t" + os + "\tLine: " + line + "\t" + filename;


				// This form is built without AddGameData, so it carries no game_id or
				// device_model. The result callback is empty, so the reply is ignored.
				WWWForm form = new WWWForm ();
				form.AddField ("c", "do_logging");
				form.AddField ("data", text);

				//send log
				UnirxConnection.getInstance().callPostConnection("http://tournament.example/mobile/api_mini_game.php", "API Logging",form
					, (resultResponse) =>
						{
							//result
						}, null, null);
	
	}




}
