using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using Assets.Modules.Utility_Module;

/// <summary>
/// The in-game gem shop, which also holds the current stage's revive cost.
/// </summary>
public class InAppPurchaseManager_InGame : InAppPurchaseManager {

	public ObscuredInt reviveCost;

	/// <summary>
	/// The revive purchase: with fewer gems than the cost the gem shop opens; otherwise the server
	/// charges the revive (a secure request, built as ScoreManager.SendScoreSecure builds its upload)
	/// and on success its credit replaces the stored gems and the run goes on.
	/// </summary>
	public void Revive() {
		if (ObscuredPrefs.GetInt("premium_leagueofstrikers", 0) < reviveCost) {
			TogglePanel(true);
			return;
		}
		Loading(true);
		int level = ObscuredPrefs.GetInt("LEVEL", 1);
		RSAEncryptor encryptor = new RSAEncryptor();
		string uplink = Encoding.UTF8.GetString(Utils.Instance.FromUrlSafeBase64(API.instance.UPLINK));
		string hash = Utils.Instance.Hash256(encryptor.StripForHashing(Encoding.UTF8.GetString(API.DoRevive(level).data)));
		WWWForm form = API.DoReviveSecure(uplink, encryptor.Encrypt("level=" + level), hash);
		Dictionary<string, string> header = form.headers;
		header.Add("Authorization", "AUTHORIZATION_PLACEHOLDER");
		UnirxConnection.getInstance().callPostConnection(API.instance.SERVER_URL, "Revive", form, (string jsonString) => {
			Loading(false);
			ReviveJSON data = JsonReader.Deserialize<ReviveJSON>(jsonString);
			if (data.status == "200") {
				ObscuredPrefs.SetInt("premium_leagueofstrikers", data.data.credit);
				ObscuredPrefs.Save();
				UpdateCurrencyCounters();
				FindObjectOfType<ControlCenter>().SetupRevive();
			} else {
				ShowError(data.description);
			}
		}, () => {
			ShowError("Revive failed. Please try again later.");
		}, header);
	}
}
