using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.Modules.Utility_Module;

/// <summary>
/// The gem shop panel: the store data StoreBuilder lists, the buy confirmation, and carrier billing
/// of the chosen pack.
/// </summary>
public class InAppPurchaseManager : PanelManager {

	public List<StoreEntry> CustomStore;
	public UnityEvent BuyItemEvent;
	public Text PurchaseName;
	public GameObject BuyConfirmPanel;
	public List<Text> CurrencyCounters;

	public void ToggleBuyConfirmPanel(bool toggle) {
		BuyConfirmPanel.SetActive(toggle);
	}

	public void ConfirmBuy() {
		BuyItemEvent.Invoke();
	}

	/// <summary>Whichever button opens the shop, the store front is built (once) and the counters read.</summary>
	protected override void OpenPanel() {
		StoreBuilder builder = GetComponent<StoreBuilder>();
		if (builder != null) {
			builder.LoadStoreFront();
		}
		UpdateCurrencyCounters();
	}

	public void UpdateCurrencyCounters() {
		foreach (Text counter in CurrencyCounters) {
			counter.text = ObscuredPrefs.GetInt("premium_leagueofstrikers", 0).ToString();
		}
	}

	/// <summary>
	/// Charges the pack by carrier billing; on success the server's credit replaces the stored gems.
	/// </summary>
	public void Buy(string productcode) {
		Loading(true);
		HideError();
		UnirxConnection.getInstance().callPostConnection(API.instance.SERVER_URL, "Carrier Billing", API.DoCarrierBilling(productcode), (string jsonString) => {
			Loading(false);
			InAppPurchaseJson data = JsonReader.Deserialize<InAppPurchaseJson>(jsonString);
			if (data.status == "200") {
				ObscuredPrefs.SetInt("premium_leagueofstrikers", data.data.credit);
				ObscuredPrefs.Save();
				UpdateCurrencyCounters();
				DataVault.instance.TrackBuyGems();
				DataVault.instance.SharedUIElement.TogglePurchaseNotification(true, false);
			} else {
				ShowError(data.description);
			}
		}, () => {
			ShowError("Purchase failed. Please try again later.");
		});
	}
}
