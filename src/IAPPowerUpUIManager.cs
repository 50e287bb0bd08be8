/*
 * Manages the pre-run power-up selection: four toggle buttons, their stock counts, the tabs shown
 * for chosen power-ups, and gem purchases when stock runs out. Start loads the stock counts from
 * ObscuredPrefs and restores the saved selections onto the buttons. TogglePowerup either flips a
 * button, opens the in-app store, or offers a gem purchase through the purchase panel. Go sends
 * one use-item request per selected power-up through the DoAPICall coroutine, which queues
 * requests on a shared flag. Each reply either lowers the stored count or turns the selection off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Pathfinding.Serialization.JsonFx;

public class IAPPowerUpUIManager : MonoBehaviour
{
    public List<IAPPowerUpUITab> Tabs;
    /// <summary>
    /// In-memory stock per power-up, loaded in Start. UpdateButton displays these counts and
    /// purchases raise them, but a successful use in Go writes count minus one to prefs without
    /// changing these fields.
    /// </summary>
    private ObscuredInt HeadStartCount = 0;
    private ObscuredInt SafetyGearCount = 0;
    private ObscuredInt MagnetBoostCount = 0;
    private ObscuredInt EnergyDrinkBoostCount = 0;

    public GameObject PowerupListingPrefab;
    public GameObject PurchasePanel;

    /// <summary>
    /// Current selection per power-up, kept equal to the button's toggle image by UpdateButton. Go
    /// reads these flags to decide which items to use.
    /// </summary>
    private bool useHeadstart = false;
    private bool useSafetyGear = false;
    private bool useMagnetBoost = false;
    private bool useEnergyDrinkBoost = false;

    public InAppPurchaseManager_InGame IAPManager;

    public PurchasablePowerUpButton HeadstartButton;
    public PurchasablePowerUpButton SafetyGearButton;
    public PurchasablePowerUpButton MagnetBoostButton;
    public PurchasablePowerUpButton EnergyDrinkButton;

    public PurchasablePowerupsManager PurchasablePowerupsManagerReference;
    public Text purchasetext;
    public Button purchasebutton;

    /// <summary>
    /// Invoked by Go right after the requests are started, without waiting for their replies.
    /// </summary>
    public UnityEvent GoEvent;

    /// <summary>
    /// Set while a DoAPICall coroutine owns the shared response slot, so any other coroutine waits
    /// until it is cleared.
    /// </summary>
    private bool requestRunning = false;

    /// <summary>
    /// Reads the persisted selection written by Go. It can differ from the in-memory flag until Go
    /// has run.
    /// </summary>
    public bool GetHeadStart()
    {
        return ObscuredPrefs.GetBool("USEHEADSTART", false);
    }

    public bool GetSafetyGear()
    {
        return ObscuredPrefs.GetBool("USESAFETYGEAR", false);
    }

    public bool GetMagnetBoost()
    {
        return ObscuredPrefs.GetBool("USEMAGNETBOOST", false);
    }

    public bool GetEnergyDrink()
    {
        return ObscuredPrefs.GetBool("USEENERGYBOOST", false);
    }

    /// <summary>
    /// The counts are loaded before the toggles are restored, so the counter text set there uses
    /// the stored counts.
    /// </summary>
    private void Start()
    {
        // Each count is keyed by the power-up type's enum name, the same key that PowerUpCounter
        // and InstantiateListing read.
        HeadStartCount = ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.HEADSTART.ToString(), 0);
        SafetyGearCount = ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.SAFETYGEAR.ToString(), 0);
        MagnetBoostCount = ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.MAGNETBOOST.ToString(), 0);
        EnergyDrinkBoostCount = ObscuredPrefs.GetInt(Variables.PurchasablePowerupType.ENERGYDRINK.ToString(), 0);
        ActivatePowerups();

        // When no RETURNINGPLAYER key exists, Go is called at once with the restored selection.
        if (!ObscuredPrefs.HasKey("RETURNINGPLAYER"))
        {
            Go();
        }
    }

    /// <summary>
    /// Restores saved selections only; a saved false is left alone. Each restore goes through
    /// UpdateButton, which flips the toggle image, so the image must start off. For a stored count
    /// of 3, the button then shows on with counter 2 and its tab visible.
    /// </summary>
    public void ActivatePowerups()
    {
        if (ObscuredPrefs.GetBool("USEHEADSTART", false))
        {
            useHeadstart = true;
            UpdateButton(HeadstartButton, ref useHeadstart, ref HeadStartCount);
        }

        if (ObscuredPrefs.GetBool("USESAFETYGEAR", false))
        {
            useSafetyGear = true;
            UpdateButton(SafetyGearButton, ref useSafetyGear, ref SafetyGearCount);
        }

        if (ObscuredPrefs.GetBool("USEMAGNETBOOST", false))
        {
            useMagnetBoost = true;
            UpdateButton(MagnetBoostButton, ref useMagnetBoost, ref MagnetBoostCount);
        }

        if (ObscuredPrefs.GetBool("USEENERGYBOOST", false))
        {
            useEnergyDrinkBoost = true;
            UpdateButton(EnergyDrinkButton, ref useEnergyDrinkBoost, ref EnergyDrinkBoostCount);
        }
    }

    public void Go()
    {
        // Collects failure labels. Each failing callback appends its label and shows the list so
        // far in reply order, so two failures show [HEADSTART] and then [HEADSTART][SAFETY GEAR].
        string inadequate = string.Empty;
        if (useHeadstart)
        {
            StartCoroutine(
                DoAPICall(
                    "Use Headstart",
                    API.DoUseItem(1029),
                    (jsonstring) =>
                    {
                        // A null parse result is replaced by a new GenericJSON, so any status
                        // other than 200 takes the failure branch.
                        var result = JsonReader.Deserialize<GenericJSON>(jsonstring) ?? new GenericJSON();                        
                        switch (result.status)
                        {
                            case "200":
                                // Writes the in-memory count minus one and keeps the selection
                                // saved. For a count of 3, the stored value becomes 2 while
                                // HeadStartCount stays 3.
                                ObscuredPrefs.SetInt(Variables.PurchasablePowerupType.HEADSTART.ToString(), (int)HeadStartCount - 1);
                                ObscuredPrefs.SetBool("USEHEADSTART", true);                                
                                break;
                            default:
                                // Clearing the flag first does not decide the outcome:
                                // UpdateButton flips the toggle image and resets the flag from it.
                                // With the image on, this turns the selection off and the counter
                                // back to the full count.
                                useHeadstart = false;
                                UpdateButton(HeadstartButton, ref useHeadstart, ref HeadStartCount);
                                // The callbacks run after later frames, by which time the message
                                // check below has already run, so each failure shows the message.
                                inadequate += "[HEADSTART]";                                
                                DataVault.instance.SharedUIElement.ShowMessage("Insufficient stock : " + inadequate);
                                ObscuredPrefs.SetBool("USEHEADSTART", false);
                                break;
                        }
                    }
                )
            );
        }
        else
        {
            // An unselected power-up has its saved selection cleared, so the next Start does not
            // restore it.
            ObscuredPrefs.SetBool("USEHEADSTART", false);
        }

        if (useSafetyGear)
        {
            StartCoroutine(
                DoAPICall(
                    "Use Safety Gear",
                    API.DoUseItem(1030),
                    (jsonstring) =>
                    {
                        var result = JsonReader.Deserialize<GenericJSON>(jsonstring) ?? new GenericJSON();
                        switch (result.status)
                        {
                            case "200":
                                ObscuredPrefs.SetInt(Variables.PurchasablePowerupType.SAFETYGEAR.ToString(), (int)SafetyGearCount - 1);
                                ObscuredPrefs.SetBool("USESAFETYGEAR", true);
                                break;
                            default:
                                useSafetyGear = false;
                                UpdateButton(SafetyGearButton, ref useSafetyGear, ref SafetyGearCount);
                                inadequate += "[SAFETY GEAR]";
                                DataVault.instance.SharedUIElement.ShowMessage("Insufficient stock : " + inadequate);
                                ObscuredPrefs.SetBool("USESAFETYGEAR", false);
                                break;
                        }
                    }
                )
            );
        }
        else
        {
            ObscuredPrefs.SetBool("USESAFETYGEAR", false);
        }

        if (useMagnetBoost)
        {
            StartCoroutine(
                DoAPICall(
                    "Use Magnet Boost",
                    API.DoUseItem(1031),
                    (jsonstring) =>
                    {
                        var result = JsonReader.Deserialize<GenericJSON>(jsonstring) ?? new GenericJSON();
                        switch (result.status)
                        {
                            case "200":
                                ObscuredPrefs.SetInt(Variables.PurchasablePowerupType.MAGNETBOOST.ToString(), (int)MagnetBoostCount - 1);
                                ObscuredPrefs.SetBool("USEMAGNETBOOST", true);
                                break;
                            default:
                                useMagnetBoost = false;
                                UpdateButton(MagnetBoostButton, ref useMagnetBoost, ref MagnetBoostCount);
                                inadequate += "[MAGNET BOOST]";
                                DataVault.instance.SharedUIElement.ShowMessage("Insufficient stock : " + inadequate);
                                ObscuredPrefs.SetBool("USEMAGNETBOOST", false);
                                break;
                        }
                    }
                )
            );
        }
        else
        {
            ObscuredPrefs.SetBool("USEMAGNETBOOST", false);
        }

        if (useEnergyDrinkBoost)
        {
            StartCoroutine(
                DoAPICall(
                    "Use Energy Boost",
                    API.DoUseItem(1032),
                    (jsonstring) =>
                    {
                        var result = JsonReader.Deserialize<GenericJSON>(jsonstring) ?? new GenericJSON();
                        switch (result.status)
                        {
                            case "200":
                                ObscuredPrefs.SetInt(Variables.PurchasablePowerupType.ENERGYDRINK.ToString(), (int)EnergyDrinkBoostCount - 1);
                                ObscuredPrefs.SetBool("USEENERGYBOOST", true);
                                break;
                            default:
                                useEnergyDrinkBoost = false;
                                UpdateButton(EnergyDrinkButton, ref useEnergyDrinkBoost, ref EnergyDrinkBoostCount);
                                inadequate += "[ENERGY DRINK BOOST]";
                                DataVault.instance.SharedUIElement.ShowMessage("Insufficient stock : " + inadequate);
                                ObscuredPrefs.SetBool("USEENERGYBOOST", false);
                                break;
                        }
                    }
                )
            );
        }
        else
        {
            ObscuredPrefs.SetBool("USEENERGYBOOST", false);
        }

        // Saves the selection changes made so far in this method.
        ObscuredPrefs.Save();
        GoEvent.Invoke();

        if (!string.IsNullOrEmpty(inadequate))
        {
            DataVault.instance.SharedUIElement.ShowMessage(
                "Insufficient stock : " + inadequate
            );
        }
    }

    public void Save()
    {
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Looks up the definition for type; if none matches, a freshly constructed definition is used.
    /// The listing is parented here with its local position and scale reset, and it shows the stock
    /// stored under the type's name.
    /// </summary>
    public void InstantiateListing(Variables.PurchasablePowerupType type)
    {
        PurchasablePowerupsDefinition powerupdef = new PurchasablePowerupsDefinition();
        foreach(PurchasablePowerupsDefinition definition in DataVault.instance.PurchasablePowerupsDefinitionReference)
        {
            if (type.Equals(definition.type))
            {
                powerupdef = definition;
                break;
            }
        }

        GameObject listing = Instantiate(PowerupListingPrefab, Vector3.zero, Quaternion.identity);
        listing.transform.SetParent(transform);
        listing.transform.localPosition = Vector3.zero;
        listing.transform.localScale = Vector3.one;
        listing.GetComponent<PurchasablePowerupsComponent>().ConstructListing(
            powerupdef.type, 
            powerupdef.image, 
            powerupdef.name, 
            powerupdef.description, 
            powerupdef.cost.ToString(),
            ObscuredPrefs.GetInt(powerupdef.type.ToString(), 0).ToString(),
            () =>
            {
                // The buy action reads the type back from the listing's component, and the second
                // action hides the listing.
                PurchasablePowerupsManagerReference.DoPurchase(listing.GetComponent<PurchasablePowerupsComponent>().type);
            },
            () =>
            {
                listing.SetActive(false);
            }
        );
    }

    /* UI ACTIONS */
    public void TogglePowerup(PurchasablePowerUpButton powerupButton)
    {
        SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT, false, SFXManager.FadeMode.NOFADE);
        PurchasablePowerupsDefinition powerupdef = null;
        foreach (PurchasablePowerupsDefinition definition in DataVault.instance.PurchasablePowerupsDefinitionReference)
        {
            if( definition.type == powerupButton.multipleArguments.purchasablePowerType)
            {
                powerupdef = definition;
                break;
            }
        }
        // A type with no definition only shows an error and changes nothing.
        if (powerupdef == null)
        {
            DataVault.instance.SharedUIElement.ShowMessage("Definition error.");
        }
        else
        {
            // Sends the player to the store only when all three conditions hold: the
            // premium_leagueofstrikers value is below cost, the button is not toggled on, and the
            // counter is below 1. For example, a value of 5, cost 10, toggle off and counter 0
            // opens the IAP panel; with 20 the switch below runs instead. counter.text must parse
            // as an integer, or int.Parse throws.
            if (ObscuredPrefs.GetInt("premium_leagueofstrikers", 0) < (int)powerupdef.cost
                && !powerupButton.multipleArguments.toggleImage.activeSelf
                && int.Parse(powerupButton.multipleArguments.counter.text) < 1)
            {
                IAPManager.TogglePanel(true);
            }
            else
            {
                // Each case checks the in-memory count, not the counter text. With stock, the
                // button flips; without it, the gem purchase panel opens.
                switch (powerupButton.multipleArguments.purchasablePowerType)
                {
                    case Variables.PurchasablePowerupType.HEADSTART:
                        if (HeadStartCount > 0)
                        {
                            UpdateButton(powerupButton, ref useHeadstart, ref HeadStartCount);
                        }
                        else
                        {
                            ShowPurchasePanel(powerupButton, (int)powerupdef.cost);
                        }
                        break;
                    case Variables.PurchasablePowerupType.SAFETYGEAR:
                        if (SafetyGearCount > 0)
                        {
                            UpdateButton(powerupButton, ref useSafetyGear, ref SafetyGearCount);
                        }
                        else
                        {
                            ShowPurchasePanel(powerupButton, (int)powerupdef.cost);
                        }
                        break;
                    case Variables.PurchasablePowerupType.MAGNETBOOST:
                        if (MagnetBoostCount > 0)
                        {
                            UpdateButton(powerupButton, ref useMagnetBoost, ref MagnetBoostCount);
                        }
                        else
                        {
                            ShowPurchasePanel(powerupButton, (int)powerupdef.cost);
                        }
                        break;
                    case Variables.PurchasablePowerupType.ENERGYDRINK:
                        if (EnergyDrinkBoostCount > 0)
                        {
                            UpdateButton(powerupButton, ref useEnergyDrinkBoost, ref EnergyDrinkBoostCount);
                        }
                        else
                        {
                            ShowPurchasePanel(powerupButton, (int)powerupdef.cost);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Flips the toggle image and copies its new state into the caller's flag, passed by ref so the
    /// field itself changes. While on, the counter previews the use: count 3 shows 2 when on and 3
    /// when off. The count itself is never modified here, and the matching tab follows the new
    /// state.
    /// </summary>
    public void UpdateButton(PurchasablePowerUpButton powerupButton, ref bool powerUpBoolean, ref ObscuredInt powerUpCount)
    {
        powerupButton.multipleArguments.toggleImage.SetActive(!powerupButton.multipleArguments.toggleImage.activeSelf);
        powerUpBoolean = powerupButton.multipleArguments.toggleImage.activeSelf;
        if(powerUpBoolean)
        {
            SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT, false, SFXManager.FadeMode.NOFADE);
        }
        else
        {
            SFXManager.instance.PlaySound(Variables.SoundEffects.MENURETURN, false, SFXManager.FadeMode.NOFADE);
        }
        
        powerupButton.multipleArguments.counter.text = powerUpBoolean ? ((int)powerUpCount-1).ToString() : powerUpCount.ToString();

        ToggleTab(powerupButton.multipleArguments.purchasablePowerType, powerUpBoolean);
    }

    public void ToggleTab(Variables.PurchasablePowerupType type, bool toggle)
    {
        // Only the first tab whose type matches is switched, and a type with no tab is ignored.
        foreach(IAPPowerUpUITab powerupTab in Tabs)
        {
            if(powerupTab.type == type)
            {
                powerupTab.tab.SetActive(toggle);
                break;
            }
        }
    }

    /// <summary>
    /// Prepares and opens the shared purchase panel for one power-up. Old listeners are removed
    /// first, so a click buys only the power-up shown now, not every one shown before.
    /// </summary>
    public void ShowPurchasePanel(PurchasablePowerUpButton button, int cost)
    {
        purchasetext.text = "You dont have any right now!\nBuy [" + button.multipleArguments.purchasablePowerType.ToString() + "] for " + cost.ToString() + " gem(s)?";
        purchasebutton.onClick.RemoveAllListeners();
        switch (button.multipleArguments.purchasablePowerType)
        {
            case Variables.PurchasablePowerupType.HEADSTART:
                purchasebutton.onClick.AddListener(
                    () =>
                    {
                        // On a successful purchase the count goes up and UpdateButton flips the
                        // button. From off with count 0, it becomes on with count 1 and counter 0,
                        // and then the panel closes.
                        PurchasablePowerupsManagerReference.DoPurchase(Variables.PurchasablePowerupType.HEADSTART, () => {
                            HeadStartCount++;
                            ObscuredPrefs.Save();
                            UpdateButton(button, ref useHeadstart, ref HeadStartCount);
                            PurchasePanel.SetActive(false);
                        });
                    }
                );
                break;
            case Variables.PurchasablePowerupType.SAFETYGEAR:
                purchasebutton.onClick.AddListener(
                    () =>
                    {
                        PurchasablePowerupsManagerReference.DoPurchase(Variables.PurchasablePowerupType.SAFETYGEAR, () => {
                            SafetyGearCount++;
                            UpdateButton(button, ref useSafetyGear, ref SafetyGearCount);
                            PurchasePanel.SetActive(false);
                        });
                    }
                );
                break;
            case Variables.PurchasablePowerupType.MAGNETBOOST:
                purchasebutton.onClick.AddListener(
                    () =>
                    {
                        PurchasablePowerupsManagerReference.DoPurchase(Variables.PurchasablePowerupType.MAGNETBOOST, () => {
                            MagnetBoostCount++;
                            UpdateButton(button, ref useMagnetBoost, ref MagnetBoostCount);
                            PurchasePanel.SetActive(false);
                        });
                    }
                );
                break;
            case Variables.PurchasablePowerupType.ENERGYDRINK:
                purchasebutton.onClick.AddListener(
                    () =>
                    {
                        PurchasablePowerupsManagerReference.DoPurchase(Variables.PurchasablePowerupType.ENERGYDRINK, () => {
                            EnergyDrinkBoostCount++;
                            UpdateButton(button, ref useEnergyDrinkBoost, ref EnergyDrinkBoostCount);
                            PurchasePanel.SetActive(false);
                        });
                    }
                );
                break;
        }
        PurchasePanel.SetActive(true);
    }

    /* UTILITIES */
    protected IEnumerator DoAPICall(string debugName, WWWForm form, System.Action<string> CallBackString)
    {
        // Stays empty if no response arrives, so a timeout reaches the callback as an empty
        // string.
        string finalresponse = string.Empty;

        // The shared response slot holds one response, so requests started together wait their
        // turn.
        while (requestRunning)
        {
            yield return null;
        }
        requestRunning = true;
        DataVault.instance.StartPostCall(API.instance.SERVER_URL, form);

        // Ten seconds of real time, unaffected by timeScale. The loop ends at the first non-empty
        // LocalResponse.
        float timeout = Time.realtimeSinceStartup + 10f;
        while (Time.realtimeSinceStartup < timeout && DataVault.instance.LocalResponse() == string.Empty)
        {
            yield return null;
        }
        // Timeout is reported only when the deadline has passed with no response.
        if (Time.realtimeSinceStartup > timeout && DataVault.instance.LocalResponse() == string.Empty)
        {
            DataVault.instance.Timeout();
        }

        if (DataVault.instance.LocalResponse() != string.Empty)
        {
            finalresponse = DataVault.instance.LocalResponse();
        }

        // The flag is released before the callback, so a callback may start another request
        // without waiting.
        requestRunning = false;
        CallBackString.Invoke(finalresponse);
        yield return null;
    }
}

/// <summary>
/// Pairs a power-up type with the tab object that ToggleTab shows or hides. Serializable lets the
/// Tabs list be edited in the Inspector.
/// </summary>
[Serializable]
public class IAPPowerUpUITab
{
    public Variables.PurchasablePowerupType type;
    public GameObject tab;
}
