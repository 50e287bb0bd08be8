/*
 * Builds the powerup shop from DataVault's definition list, shows owned counts kept in
 * ObscuredPrefs under each type's name, and buys powerups with gems through a server call.
 * ConstructPowerupsStorefront must run first: it fills the two dictionaries that OpenButton,
 * UpdatePowerupCount and DoPurchase index by type. A purchase checks the local gem balance, builds
 * an encrypted form and hands it to DoAPICall, which polls DataVault for the reply. Only a "200"
 * status changes the stored balance and count, and the labels are refreshed after that.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PurchasablePowerupsManager : MonoBehaviour
{
    /// <summary>The purchase panel holder.</summary>
    public Transform PurchasePanelHolder;

    /// <summary>The storefront.</summary>
    public GameObject Storefront;

    /// <summary> The purchasable powerup listing template. </summary>
    public GameObject PurchasablePowerupListingPrefab;

    /// <summary>
    /// Shop labels for each powerup, written by SetupPowerupCounts as "Owned : N", in red for zero
    /// and in green otherwise.
    /// </summary>
    public Text HeadstartCount;

    public Text SafetyGearCount;

    public Text MagnetBoostCount;

    public Text EnergyDrinkCount;

    /// <summary> The panels reference. </summary>
    private Dictionary<Variables.PurchasablePowerupType, PurchasablePowerupsComponent> PurchasablePowerupsReference = new Dictionary<Variables.PurchasablePowerupType, PurchasablePowerupsComponent>();

    /// <summary>
    /// Maps each powerup type to its listing GameObject, which OpenButton activates; it holds the
    /// same listings as the component dictionary.
    /// </summary>
    private Dictionary<Variables.PurchasablePowerupType, GameObject> PurchaseOpenButton = new Dictionary<Variables.PurchasablePowerupType, GameObject>();

    /// <summary>
    /// PowerupsOwned maps item_id to the owned count from the caller; types missing from it show an
    /// empty owned field and keep whatever count is already stored.
    /// </summary>
    public void ConstructPowerupsStorefront(Dictionary<int, int> PowerupsOwned)
    {
        // Instantiate listings using Definitions
        for (int index = 0; index < DataVault.instance.PurchasablePowerupsDefinitionReference.Count; index++)
        {
            // Keyed by type, so a later definition with the same type replaces the earlier entry
            // in both dictionaries.
            PurchasablePowerupsReference[DataVault.instance.PurchasablePowerupsDefinitionReference[index].type] = Instantiate(PurchasablePowerupListingPrefab, Vector3.zero, Quaternion.identity).GetComponent<PurchasablePowerupsComponent>();
            GameObject listing = PurchasablePowerupsReference[DataVault.instance.PurchasablePowerupsDefinitionReference[index].type].gameObject;
            listing.transform.SetParent(PurchasePanelHolder);
            // Reset after SetParent, which keeps the world position by default, so the listing
            // sits at the holder's origin at unit scale.
            listing.transform.localPosition = Vector3.zero;
            listing.transform.localScale = Vector3.one;
            string ownedCount = string.Empty;
            if (PowerupsOwned.ContainsKey(DataVault.instance.PurchasablePowerupsDefinitionReference[index].item_id))
                ownedCount = PowerupsOwned[DataVault.instance.PurchasablePowerupsDefinitionReference[index].item_id].ToString();
            listing.GetComponent<PurchasablePowerupsComponent>().ConstructListing
                                                                (
                                                                DataVault.instance.PurchasablePowerupsDefinitionReference[index].type,
                                                                DataVault.instance.PurchasablePowerupsDefinitionReference[index].image,
                                                                DataVault.instance.PurchasablePowerupsDefinitionReference[index].name,
                                                                DataVault.instance.PurchasablePowerupsDefinitionReference[index].description,
                                                                DataVault.instance.PurchasablePowerupsDefinitionReference[index].cost.ToString(),
                                                                ownedCount,
                                                                delegate
                                                                    {
                                                                        // Buys through the single-argument DoPurchase, which
                                                                        // also refreshes this listing's count on success.
                                                                        DoPurchase(listing.GetComponent<PurchasablePowerupsComponent>().type);
                                                                    },

                                                                delegate
                                                                    {
                                                                        // Back action: hides this listing and the purchase
                                                                        // panel and shows the storefront again, undoing
                                                                        // OpenButton.
                                                                        SFXManager.instance.PlaySound(Variables.SoundEffects.MENURETURN, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
                                                                        listing.SetActive(false);
                                                                        PurchasePanelHolder.gameObject.SetActive(false);
                                                                        Storefront.SetActive(true);
                                                                    }
                                                                );
            // Copies the supplied count into the stored prefs so SetupPowerupCounts and DoPurchase
            // start from it; all writes are saved once after the loop.
            if (ownedCount != string.Empty)
                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(DataVault.instance.PurchasablePowerupsDefinitionReference[index].type.ToString(), PowerupsOwned[DataVault.instance.PurchasablePowerupsDefinitionReference[index].item_id]);
            PurchaseOpenButton[DataVault.instance.PurchasablePowerupsDefinitionReference[index].type] = listing;
        }
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
    }

    /// <summary>
    /// Reads each stored count with a default of 0; for example, a stored 0 gives a red "Owned : 0"
    /// and a stored 3 gives a green "Owned : 3".
    /// </summary>
    private void SetupPowerupCounts()
    {
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.HEADSTART.ToString(), 0) < 1)
            HeadstartCount.color = Color.red;
        else
            HeadstartCount.color = Color.green;
        HeadstartCount.text = "Owned : " + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.HEADSTART.ToString(), 0);

        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.SAFETYGEAR.ToString(), 0) < 1)
            SafetyGearCount.color = Color.red;
        else
            SafetyGearCount.color = Color.green;
        SafetyGearCount.text = "Owned : " + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.SAFETYGEAR.ToString(), 0);

        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.MAGNETBOOST.ToString(), 0) < 1)
            MagnetBoostCount.color = Color.red;
        else
            MagnetBoostCount.color = Color.green;
        MagnetBoostCount.text = "Owned : " + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.MAGNETBOOST.ToString(), 0);

        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.ENERGYDRINK.ToString(), 0) < 1)
            EnergyDrinkCount.color = Color.red;
        else
            EnergyDrinkCount.color = Color.green;
        EnergyDrinkCount.text = "Owned : " + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.ENERGYDRINK.ToString(), 0);
    }

    /// <summary>
    /// Raised by InsufficientGemsTrigger when the one-argument DoPurchase finds too few gems.
    /// </summary>
    public UnityEvent InsufficientGemsEvent;

    /// <summary>
    /// Maps the UI index 1 to 4 onto HEADSTART, SAFETYGEAR, MAGNETBOOST and ENERGYDRINK; any other
    /// index falls back to HEADSTART. For example, index 3 opens the MAGNETBOOST listing.
    /// </summary>
    public void OpenButton(int index)
    {
        Variables.PurchasablePowerupType type = Variables.PurchasablePowerupType.HEADSTART;
        switch (index)
        {
            case 1:
                type = Variables.PurchasablePowerupType.HEADSTART;
                break;
            case 2:
                type = Variables.PurchasablePowerupType.SAFETYGEAR;
                break;
            case 3:
                type = Variables.PurchasablePowerupType.MAGNETBOOST;
                break;
            case 4:
                type = Variables.PurchasablePowerupType.ENERGYDRINK;
                break;
        }

        SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
        Storefront.SetActive(false);
        PurchasePanelHolder.gameObject.SetActive(true);
        // Throws KeyNotFoundException if ConstructPowerupsStorefront built no listing for this
        // type.
        PurchaseOpenButton[type].SetActive(true);
    }

    /// <summary>
    /// Rewrites every listing's remainder text and the shop labels from the stored counts, for
    /// example after counts change elsewhere.
    /// </summary>
    public void UpdatePowerupCount()
    {
        foreach (KeyValuePair<Variables.PurchasablePowerupType, PurchasablePowerupsComponent> entry in PurchasablePowerupsReference)
        {
            entry.Value.remainder.text = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(entry.Key.ToString(), 0).ToString();
        }
        SetupPowerupCounts();
    }

    public void InsufficientGemsTrigger()
    {
        InsufficientGemsEvent.Invoke();
    }

    /// <summary>
    /// Buys one unit of a powerup and, on success, updates the stored gems, the count and every
    /// label. The balance check is only local; the server decides the result through the status
    /// field.
    /// </summary>
    public void DoPurchase(Variables.PurchasablePowerupType poweruptype)
    {
        SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
        // If no definition matches the type, this default-constructed one supplies the cost and
        // the item id.
        PurchasablePowerupsDefinition defineddefinition = new PurchasablePowerupsDefinition();
        foreach (PurchasablePowerupsDefinition definition in DataVault.instance.PurchasablePowerupsDefinitionReference)
        {
            if (definition.type.Equals(poweruptype))
            {
                defineddefinition = definition;
                break;
            }
        }
        // Compares the stored gem balance with the cost; for example, 15 gems against a cost of 20
        // stops here without any server call.
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("premium_leagueofstrikers", 0) < defineddefinition.cost)
        {
            DataVault.instance.SharedUIElement.ShowMessage("Insufficient gems.");
            InsufficientGemsTrigger();
            return;
        }
        DataVault.instance.SharedUIElement.ToggleLoading(true);

        int packageid = defineddefinition.item_id;

        // The plain form is used only to compute a hash. The request actually sent is the secure
        // form built from the decoded uplink, the RSA-encrypted item id and that hash.
        WWWForm form = API.DoBuyItem(packageid);
        RSAEncryptor rsa = new RSAEncryptor();
        string stripstrform = Encoding.UTF8.GetString(form.data);
        string uplink = Encoding.UTF8.GetString(Singleton<Utils>.Instance.FromUrlSafeBase64(API.instance.UPLINK));
        string dh = Singleton<Utils>.Instance.Hash256(rsa.StripForHashing(stripstrform));
        string encryptedform = rsa.Encrypt("item_id=" + packageid);
        WWWForm finalform = API.DoBuyItemSecure(uplink, encryptedform, dh);

        Dictionary<string, string> header = finalform.headers;
        // Dictionary.Add throws ArgumentException if the form's headers already contain an
        // Authorization key.
        header.Add("Authorization", "AUTHORIZATION_HEADER_PLACEHOLDER");

        // The callback runs after DoAPICall has turned off the loading indicator; an empty string
        // means no response arrived within the timeout.
        StartCoroutine(DoAPICall("Purchase Powerups", finalform, header, delegate (string jsonString)
        {
            if (jsonString != string.Empty)
            {
                GenericJSON results = JsonReader.Deserialize<GenericJSON>(jsonString);
                switch (results.status)
                {
                    // The tracked count is the stored count plus one, computed before the
                    // increment below, so it equals the new total.
                    case "200": // success
                        // track
                        DataVault.instance.TrackBuyPowerup(poweruptype.ToString(), CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(poweruptype.ToString(), 0)+1);

                        // Deducts the cost and adds one to the count; for example, 50 gems, a cost
                        // of 20 and 2 owned become 30 gems and 3 owned. Both are saved before any
                        // UI update.
                        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("premium_leagueofstrikers", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("premium_leagueofstrikers", 0) - defineddefinition.cost);
                        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(poweruptype.ToString(), CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(poweruptype.ToString(), 0) + 1);
                        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
                        // Needs an InAppPurchaseManager in the scene; FindObjectOfType returns
                        // null when there is none.
                        FindObjectOfType<InAppPurchaseManager>().UpdateCurrencyCounters();
                        PurchasablePowerupsReference[poweruptype].remainder.text = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(poweruptype.ToString(), 0).ToString();

                        string countbase = "Owned : " + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(poweruptype.ToString(), 0).ToString();
                        switch (poweruptype)
                        {
                            case Variables.PurchasablePowerupType.HEADSTART:
                                HeadstartCount.text = countbase;
                                break;
                            case Variables.PurchasablePowerupType.SAFETYGEAR:
                                SafetyGearCount.text = countbase;
                                break;
                            case Variables.PurchasablePowerupType.MAGNETBOOST:
                                MagnetBoostCount.text = countbase;
                                break;
                            case Variables.PurchasablePowerupType.ENERGYDRINK:
                                EnergyDrinkCount.text = countbase;
                                break;
                        }
                        // Rewrites all four labels again and also sets their colours, so a count
                        // that moves from 0 to 1 turns green.
                        SetupPowerupCounts();

                        // The remainder label already holds the new count here, so the message
                        // shows the new total.
                        DataVault.instance.SharedUIElement.ShowMessage("Purchase successful : " + poweruptype.ToString() + " ( " + PurchasablePowerupsReference[poweruptype].remainder.text + " )");
                        break;
                    // Any other status shows the server's description text and leaves stored
                    // values unchanged.
                    default:
                        // any positive exception handles
                        DataVault.instance.SharedUIElement.ShowMessage(results.description);
                        break;
                }
            }
            else
            {
                // An empty response changes nothing that is stored.
                DataVault.instance.SharedUIElement.ShowMessage("Unable to connect. Try again?");
            }
        }));
    }

    /// <summary>
    /// Same purchase flow for callers that supply their own follow-up: it skips the
    /// insufficient-gems event, the tracking call and all label updates, and runs action only on a
    /// "200" status.
    /// </summary>
    public void DoPurchase(Variables.PurchasablePowerupType poweruptype, Action action)
    {
        SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
        PurchasablePowerupsDefinition defineddefinition = new PurchasablePowerupsDefinition();
        foreach (PurchasablePowerupsDefinition definition in DataVault.instance.PurchasablePowerupsDefinitionReference)
        {
            if (definition.type.Equals(poweruptype))
            {
                defineddefinition = definition;
                break;
            }
        }
        // A shortage only shows a message here; InsufficientGemsEvent is not raised.
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("premium_leagueofstrikers", 0) < defineddefinition.cost)
        {
            DataVault.instance.SharedUIElement.ShowMessage("Insufficient gems.");
            return;
        }
        DataVault.instance.SharedUIElement.ToggleLoading(true);

        int packageid = defineddefinition.item_id;

        WWWForm form = API.DoBuyItem(packageid);
        RSAEncryptor rsa = new RSAEncryptor();
        string stripstrform = Encoding.UTF8.GetString(form.data);
        string uplink = Encoding.UTF8.GetString(Singleton<Utils>.Instance.FromUrlSafeBase64(API.instance.UPLINK));
        string dh = Singleton<Utils>.Instance.Hash256(rsa.StripForHashing(stripstrform));
        string encryptedform = rsa.Encrypt("item_id=" + packageid);
        WWWForm finalform = API.DoBuyItemSecure(uplink, encryptedform, dh);

        Dictionary<string, string> header = finalform.headers;
        header.Add("Authorization", "AUTHORIZATION_HEADER_PLACEHOLDER");

        StartCoroutine(DoAPICall("Purchase Powerups", finalform, header, delegate (string jsonString)
        {
            if (jsonString != string.Empty)
            {
                GenericJSON results = JsonReader.Deserialize<GenericJSON>(jsonString);
                switch (results.status)
                {
                    case "200": // success
                        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("premium_leagueofstrikers", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("premium_leagueofstrikers", 0) - defineddefinition.cost);
                        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt(poweruptype.ToString(), CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt(poweruptype.ToString(), 0) + 1);
                        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
                        FindObjectOfType<InAppPurchaseManager>().UpdateCurrencyCounters();
                        // action runs after the balance and count are saved, so it can read the
                        // new values from the prefs.
                        action.Invoke();
                        break;
                    default:
                        // any positive exception handles
                        DataVault.instance.SharedUIElement.ShowMessage(results.description);
                        break;
                }
            }
            else
            {
                DataVault.instance.SharedUIElement.ShowMessage("Unable to connect. Try again?");
            }
        }));
    }

    /// <summary>
    /// Posts the form through DataVault and polls for the reply every frame, then hands the
    /// response text, or an empty string, to CallBackString.
    /// </summary>
    protected IEnumerator DoAPICall(string debugName, WWWForm form, Dictionary<string, string> header, Action<string> CallBackString)
    {
        DataVault.instance.SharedUIElement.ToggleLoading(true);

        // Logs the URL and form body only in development builds, and never for calls named "API
        // Logging".
        if (!debugName.Equals("API Logging") && Debug.isDebugBuild)
        {
            Debug.Log(debugName + " url : " + API.instance.SERVER_URL);
            Debug.Log("form : " + Encoding.UTF8.GetString(form.data));
        }
        string finalresponse = string.Empty;

        DataVault.instance.StartPostCall(API.instance.SERVER_URL, form, header);
        // Real time is used so the 10-second limit holds even when Time.timeScale is 0.
        float timeout = Time.realtimeSinceStartup + 10f;
        while (Time.realtimeSinceStartup < timeout && DataVault.instance.LocalResponse() == string.Empty)
            yield return null;
        // If the limit has passed with no reply, DataVault is told of the timeout and the callback
        // gets an empty string.
        if (Time.realtimeSinceStartup > timeout && DataVault.instance.LocalResponse() == string.Empty)
            DataVault.instance.Timeout();
        if (DataVault.instance.LocalResponse() != string.Empty)
            finalresponse = DataVault.instance.LocalResponse();

        // Loading is turned off before the callback, so any message the callback shows appears
        // after the indicator is gone.
        DataVault.instance.SharedUIElement.ToggleLoading(false);
        CallBackString.Invoke(finalresponse);
    }
}
