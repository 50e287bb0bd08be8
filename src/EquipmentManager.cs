/*
 * Runs the equipment shop. On start it fetches the player's shop data from the server and records
 * the item ids marked as purchased. It then builds four horizontally scrolling storefronts
 * (jersey, headband, shoes, socks) from DataVault asset lists and passes powerup balances to
 * PurchasablePowerupsManager. Clicking a listing calls DoEquipItem, which previews the texture on
 * the shared character renderers and highlights the listing. It then either equips an owned item
 * or buys an unowned one through an encrypted server request. The chosen textures live in
 * DataVault.AppliedTexture and are saved by name in ObscuredPrefs, and EquipObjectFinal puts those
 * saved choices back onto the renderers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Assets.Modules.Utility_Module;
using CodeStage.AntiCheat.ObscuredTypes;
using Firebase.Analytics;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class EquipmentManager : MonoBehaviour {

  public GameObject JerseyStorefront, HeadbandStorefront, ShoeStorefront, SocksStorefront, EquipmentListing;
  public Animator LeftArrow, RightArrow;
  /// <summary>
  /// Ids the server reports as purchased, plus ids bought in this session. BuildEquipmentStorefront
  /// reads it to mark listings as purchased, so it must be filled before that call.
  /// </summary>
  public List<int> OwnedEquipment;
  public Button BuyEquipmentButton;
  public PurchasablePowerupsManager PurchasablePowerupsManagerReference;
  private SkinnedMeshRenderer DressModel, OutfitModel, ShoeModel, SocksModel;
  public Sprite BuySprite, EquipSprite, EquippedSprite;
  /// <summary>
  /// Number of snap sections the scroll view is split into. AnimateStorefrontArrows and
  /// SwitchEquipmentTab use it to turn a normalized scroll position into a section and back.
  /// </summary>
  public float SnapSectionsCount;
  /// <summary>
  /// Running width total, reset before each storefront is laid out in BuildEquipmentStorefront.
  /// </summary>
  private float dynamicLength;

  private List<GameObject> HairModel;

  public UnityEvent InsufficientGems, ResetPanelEvent, ResetIAPEvent;
  /// <summary>
  /// Maps an item id to its spawned listing across all four storefronts. The storefronts are built
  /// in the order jersey, headband, shoes, socks, so if two types share an id, the later
  /// storefront's listing replaces the earlier one here.
  /// </summary>
  private Dictionary<int, EquipmentListing> EquipmentListingReference = new Dictionary<int, EquipmentListing>();
  /// <summary>
  /// Filled in Start with one material index per equipment type, taken from the in-game constants.
  /// </summary>
  private Dictionary<Variables.EquipmentType, int> MaterialIndexReference = new Dictionary<Variables.EquipmentType, int>();

  public SkinnedMeshRenderer GetDressModel() {
    return DressModel;
  }

  public SkinnedMeshRenderer GetOutfitModel() {
    return OutfitModel;
  }

  public SkinnedMeshRenderer GetShoeModel() {
    return ShoeModel;
  }

  public SkinnedMeshRenderer GetSocksModel() {
    return SocksModel;
  }

  public List<GameObject> GetHairModel() {
    return HairModel;
  }

  /// <summary>
  /// Starts the shop request first, then takes the renderer references from the shared UI element
  /// and fills the material index table. The storefronts are built only inside the response
  /// callback.
  /// </summary>
  private void Start() {
    StartCoroutine(
      DoAPICall(
        "Get Equipment Info",
        API.GetEquipmentShopInfo(),
        jsonstring => {
          // An empty response returns without doing anything, so no storefront is built and no
          // retry is offered.
          if (string.IsNullOrEmpty(jsonstring)) return;
          EquipmentShopJSON equipmentResult = JsonReader.Deserialize<EquipmentShopJSON>(jsonstring);

          // The status is compared as a string, and only "200" counts as success. Any other value
          // offers a retry that runs Start again, which sends a fresh request and reassigns the
          // renderers.
          switch (equipmentResult.status) {
            case "200":
              // Only entries whose is_purchased is exactly "Y" are added. Each of the four
              // categories is scanned the same way into the one shared list.
              foreach (var headbandInfoData in equipmentResult.data.item.HEADBAND)
                if (headbandInfoData.is_purchased.Equals("Y"))
                  OwnedEquipment.Add(headbandInfoData.item_id);
              foreach (var jerseyInfoData in equipmentResult.data.item.JERSEY)
                if (jerseyInfoData.is_purchased.Equals("Y"))
                  OwnedEquipment.Add(jerseyInfoData.item_id);
              foreach (var shoesInfoData in equipmentResult.data.item.SHOES)
                if (shoesInfoData.is_purchased.Equals("Y"))
                  OwnedEquipment.Add(shoesInfoData.item_id);
              foreach (var socksInfoData in equipmentResult.data.item.SOCKS)
                if (socksInfoData.is_purchased.Equals("Y"))
                  OwnedEquipment.Add(socksInfoData.item_id);

              // Powerup balances keyed by item id. If an id repeats, the later entry's balance
              // replaces the earlier one.
              Dictionary<int, int> PowerupsBalance = new Dictionary<int, int>();
              foreach (var powerupShopData in equipmentResult.data.powerup)
                PowerupsBalance[powerupShopData.item_id] = powerupShopData.balance;

              // Must run after OwnedEquipment is filled, because the last step of
              // BuildEquipmentStorefront marks owned and equipped listings from that list.
              BuildEquipmentStorefront();
              PurchasablePowerupsManagerReference.ConstructPowerupsStorefront(PowerupsBalance);
              break;
            default:
              DataVault.instance.SharedUIElement.ToggleRetryLastAPI(delegate { Start(); });
              break;
          }
        }));

    // The renderers are shared with other UI through DataVault. DoEquipItem, EquipObjectFinal and
    // SwitchEquipmentTab all read them through the getters.
    OutfitModel = DataVault.instance.SharedUIElement.OutfitRenderer;
    ShoeModel = DataVault.instance.SharedUIElement.ShoeRenderer;
    SocksModel = DataVault.instance.SharedUIElement.SocksRenderer;
    HairModel = DataVault.instance.SharedUIElement.HairTransforms;

    MaterialIndexReference[Variables.EquipmentType.HAIRBAND] = Variables.InGameConstants.HairbandMaterialIndex;
    MaterialIndexReference[Variables.EquipmentType.UNIFORM] = Variables.InGameConstants.JerseyMaterialIndex;
    MaterialIndexReference[Variables.EquipmentType.SHOES] = Variables.InGameConstants.ShoeMaterialIndex;
    MaterialIndexReference[Variables.EquipmentType.SOCKS] = Variables.InGameConstants.SocksMaterialIndex;
  }

  /// <summary>
  /// Scrolls to the jersey tab and highlights its current item before firing the reset event.
  /// </summary>
  public void ResetPanels() {
    SwitchEquipmentTab(JerseyStorefront.transform);
    ResetPanelEvent.Invoke();
  }

  public void ResetIAP() {
    ResetIAPEvent.Invoke();
  }

  /// <summary>
  /// Clears the "selected" flag on every listing in the given array and then sets it on the chosen
  /// one. At most one listing per array ends up highlighted, provided the chosen listing is in that
  /// array.
  /// </summary>
  private void AnimateSelection(EquipmentListing selectedEquipment, EquipmentListing[] Storefront) {
    foreach (var equipmentListing in Storefront)
      equipmentListing.BorderAnimator.SetBool("selected", false);
    selectedEquipment.BorderAnimator.SetBool("selected", true);
  }

  /// <summary>
  /// Clears the highlight in all four storefronts. EquipObjectFinal calls it once the preview is
  /// closed.
  /// </summary>
  private void DeanimateSelections() {
    foreach (var equipmentListing in HeadbandStorefront.GetComponentsInChildren<EquipmentListing>())
      equipmentListing.BorderAnimator.SetBool("selected", false);

    foreach (var equipmentListing in JerseyStorefront.GetComponentsInChildren<EquipmentListing>())
      equipmentListing.BorderAnimator.SetBool("selected", false);

    foreach (var equipmentListing in ShoeStorefront.GetComponentsInChildren<EquipmentListing>())
      equipmentListing.BorderAnimator.SetBool("selected", false);

    foreach (var equipmentListing in SocksStorefront.GetComponentsInChildren<EquipmentListing>())
      equipmentListing.BorderAnimator.SetBool("selected", false);
  }


  /// <summary>
  /// Builds the four storefronts with the same steps, each sized to fit its content. The width
  /// starts at left padding + right padding − spacing, and each listing adds its preferred width +
  /// spacing. For example, with padding 20 and 20, spacing 10 and three listings 200 wide: 30 + 3 ×
  /// 210 = 660, which equals 20 + 600 + 2 × 10 + 20.
  /// </summary>
  public void BuildEquipmentStorefront() {
    var horizontalLayout = JerseyStorefront.GetComponent<HorizontalLayoutGroup>();
    dynamicLength = (horizontalLayout.padding.left +
                     horizontalLayout.padding.right -
                     horizontalLayout.spacing);

    foreach (var equipmentData in DataVault.instance.GetAssetList(Variables.EquipmentType.UNIFORM)
                                           .EquipmentDataList) {
      var listing =
        Instantiate(EquipmentListing, Vector3.zero, Quaternion.identity);
      listing.transform.SetParent(JerseyStorefront.transform);
      // SetParent keeps the world transform by default, so the local position and scale are reset
      // to sit the listing cleanly inside the layout group.
      listing.transform.localPosition = Vector3.zero;
      listing.transform.localScale = Vector3.one;
      listing.GetComponent<EquipmentListing>().ConstructListing(Variables.EquipmentType.UNIFORM,
                                                                equipmentData.ItemID,
                                                                equipmentData.Cost,
                                                                equipmentData.Thumbnail,
                                                                equipmentData.EquipmentTexture,
                                                                equipped => {
                                                                  // The cost passed to DoEquipItem is parsed from the
                                                                  // listing's displayed cost text when the click
                                                                  // happens, so that text must hold a plain integer.
                                                                  // The sibling listings are also fetched at click
                                                                  // time.
                                                                  DoEquipItem(equipped, listing.GetComponent<EquipmentListing>(), JerseyStorefront.GetComponentsInChildren<EquipmentListing>(), int.Parse(listing.GetComponent<EquipmentListing>().CostUIText.text));
                                                                });
      // Registered by item id so the ownership pass at the end can find each listing.
      EquipmentListingReference[equipmentData.ItemID] = listing.GetComponent<EquipmentListing>();
      dynamicLength += (listing.GetComponent<LayoutElement>().preferredWidth +
                        horizontalLayout.spacing);
    }

    // Only the width is changed, and the height is kept, so the scroll content spans every
    // listing.
    JerseyStorefront.GetComponent<RectTransform>().sizeDelta = new Vector2(dynamicLength,
                                                                           JerseyStorefront.GetComponent<RectTransform>()
                                                                                           .sizeDelta.y);

    // Same steps for the headband storefront, with the width total reset.
    horizontalLayout = HeadbandStorefront.GetComponent<HorizontalLayoutGroup>();
    dynamicLength = (horizontalLayout.padding.left +
                     horizontalLayout.padding.right -
                     horizontalLayout.spacing);

    foreach (var equipmentData in DataVault.instance.GetAssetList(Variables.EquipmentType.HAIRBAND)
                                           .EquipmentDataList) {
      var listing =
        Instantiate(EquipmentListing, Vector3.zero, Quaternion.identity);
      listing.transform.SetParent(HeadbandStorefront.transform);
      listing.transform.localPosition = Vector3.zero;
      listing.transform.localScale = Vector3.one;
      listing.GetComponent<EquipmentListing>().ConstructListing(Variables.EquipmentType.HAIRBAND,
                                                                equipmentData.ItemID,
                                                                equipmentData.Cost,
                                                                equipmentData.Thumbnail,
                                                                equipmentData.EquipmentTexture,
                                                                equipped => {
                                                                  DoEquipItem(equipped, listing.GetComponent<EquipmentListing>(), HeadbandStorefront.GetComponentsInChildren<EquipmentListing>(), int.Parse(listing.GetComponent<EquipmentListing>().CostUIText.text));
                                                                });
      EquipmentListingReference[equipmentData.ItemID] = listing.GetComponent<EquipmentListing>();
      dynamicLength += (listing.GetComponent<LayoutElement>().preferredWidth +
                        horizontalLayout.spacing);
    }

    HeadbandStorefront.GetComponent<RectTransform>()
                      .sizeDelta = new Vector2(dynamicLength,
                                               HeadbandStorefront.GetComponent<RectTransform>().sizeDelta.y);


    // Same steps for the shoe storefront.
    horizontalLayout = ShoeStorefront.GetComponent<HorizontalLayoutGroup>();
    dynamicLength = (horizontalLayout.padding.left +
                     horizontalLayout.padding.right -
                     horizontalLayout.spacing);

    foreach (var equipmentData in DataVault.instance.GetAssetList(Variables.EquipmentType.SHOES)
                                           .EquipmentDataList) {
      var listing =
        Instantiate(EquipmentListing, Vector3.zero, Quaternion.identity);
      listing.transform.SetParent(ShoeStorefront.transform);
      listing.transform.localPosition = Vector3.zero;
      listing.transform.localScale = Vector3.one;
      listing.GetComponent<EquipmentListing>().ConstructListing(Variables.EquipmentType.SHOES,
                                                                equipmentData.ItemID,
                                                                equipmentData.Cost,
                                                                equipmentData.Thumbnail,
                                                                equipmentData.EquipmentTexture,
                                                                equipped => {
                                                                  DoEquipItem(equipped, listing.GetComponent<EquipmentListing>(), ShoeStorefront.GetComponentsInChildren<EquipmentListing>(), int.Parse(listing.GetComponent<EquipmentListing>().CostUIText.text));
                                                                });
      EquipmentListingReference[equipmentData.ItemID] = listing.GetComponent<EquipmentListing>();
      dynamicLength += (listing.GetComponent<LayoutElement>().preferredWidth +
                        horizontalLayout.spacing);
    }

    ShoeStorefront.GetComponent<RectTransform>()
                  .sizeDelta = new Vector2(dynamicLength,
                                           ShoeStorefront.GetComponent<RectTransform>().sizeDelta.y);

    // Same steps for the socks storefront.
    horizontalLayout = SocksStorefront.GetComponent<HorizontalLayoutGroup>();
    dynamicLength = (horizontalLayout.padding.left +
                     horizontalLayout.padding.right -
                     horizontalLayout.spacing);

    foreach (var equipmentData in DataVault.instance.GetAssetList(Variables.EquipmentType.SOCKS)
                                           .EquipmentDataList) {
      var listing =
        Instantiate(EquipmentListing, Vector3.zero, Quaternion.identity);
      listing.transform.SetParent(SocksStorefront.transform);
      listing.transform.localPosition = Vector3.zero;
      listing.transform.localScale = Vector3.one;
      listing.GetComponent<EquipmentListing>().ConstructListing(Variables.EquipmentType.SOCKS,
                                                                equipmentData.ItemID,
                                                                equipmentData.Cost,
                                                                equipmentData.Thumbnail,
                                                                equipmentData.EquipmentTexture,
                                                                equipped => {
                                                                  DoEquipItem(equipped, listing.GetComponent<EquipmentListing>(), SocksStorefront.GetComponentsInChildren<EquipmentListing>(), int.Parse(listing.GetComponent<EquipmentListing>().CostUIText.text));
                                                                });
      EquipmentListingReference[equipmentData.ItemID] = listing.GetComponent<EquipmentListing>();
      dynamicLength += (listing.GetComponent<LayoutElement>().preferredWidth +
                        horizontalLayout.spacing);
    }

    SocksStorefront.GetComponent<RectTransform>()
                   .sizeDelta = new Vector2(dynamicLength,
                                            SocksStorefront.GetComponent<RectTransform>().sizeDelta.y);

    // Owned ids with no listing in any storefront are skipped.
    foreach (int ownedItemId in OwnedEquipment)
      if (EquipmentListingReference.ContainsKey(ownedItemId)) {
        EquipmentListingReference[ownedItemId].SetPurchased(true);

        // An owned listing is flagged equipped when its texture equals the applied texture stored
        // for its type.
        if (EquipmentListingReference[ownedItemId]
          .EquipTexture.Equals(DataVault.instance.AppliedTexture[
                                 EquipmentListingReference[ownedItemId].EquipType]))
          EquipmentListingReference[ownedItemId].SetEquipped(true);
      }
  }


  /// <summary>
  /// Sets the button's look and whether it can be clicked. It then removes every existing click
  /// listener, so only the action passed here runs on a click.
  /// </summary>
  private void SetBuyButton(Variables.BuyButtonState state, Action action) {
    switch (state) {
      case Variables.BuyButtonState.BUY:
        BuyEquipmentButton.interactable = true;
        BuyEquipmentButton.image.sprite = BuySprite;
        break;
      case Variables.BuyButtonState.EQUIP:
        BuyEquipmentButton.interactable = true;
        BuyEquipmentButton.image.sprite = EquipSprite;
        break;
      case Variables.BuyButtonState.EQUIPPED:
        BuyEquipmentButton.interactable = false;
        BuyEquipmentButton.image.sprite = EquippedSprite;
        break;
    }

    BuyEquipmentButton.onClick.RemoveAllListeners();
    BuyEquipmentButton.onClick.AddListener(() => action());
  }

  /// <summary>
  /// Unequips every listing in the storefront of the same type before recording the new texture and
  /// flagging this listing. Doing these in the other order would clear the new item's flag along
  /// with the rest.
  /// </summary>
  private void FlagEquipped(EquipmentListing equipmentListing) {
    switch (equipmentListing.EquipType) {
      case Variables.EquipmentType.HAIRBAND:
        foreach (var childEquipmentListing in HeadbandStorefront
          .GetComponentsInChildren<EquipmentListing>())
          childEquipmentListing.SetEquipped(false);
        break;
      case Variables.EquipmentType.UNIFORM:
        foreach (var childEquipmentListing in JerseyStorefront
          .GetComponentsInChildren<EquipmentListing>())
          childEquipmentListing.SetEquipped(false);
        break;
      case Variables.EquipmentType.SHOES:
        foreach (var childEquipmentListing in ShoeStorefront.GetComponentsInChildren<EquipmentListing>())
          childEquipmentListing.SetEquipped(false);
        break;
      case Variables.EquipmentType.SOCKS:
        foreach (var childEquipmentListing in SocksStorefront.GetComponentsInChildren<EquipmentListing>())
          childEquipmentListing.SetEquipped(false);
        break;
    }

    // AppliedTexture is the state that EquipObjectFinal later writes back onto the renderers.
    DataVault.instance.AppliedTexture[equipmentListing.EquipType] = equipmentListing.EquipTexture;
    equipmentListing.SetEquipped(true);
  }

  /// <summary>
  /// Compares the listing's texture name with the name saved for its type in ObscuredPrefs. When
  /// nothing is saved the stored value is "none", so the result is false unless a texture is
  /// actually named "none".
  /// </summary>
  private bool isEquipped(EquipmentListing equipmentListing) {
    string equippedTexture = string.Empty;

    switch (equipmentListing.EquipType) {
      case Variables.EquipmentType.HAIRBAND:
        equippedTexture = ObscuredPrefs.GetString("EQUIPPEDHAIRBAND", "none");
        break;
      case Variables.EquipmentType.UNIFORM:
        equippedTexture = ObscuredPrefs.GetString("EQUIPPEDJERSEY", "none");
        break;
      case Variables.EquipmentType.SHOES:
        equippedTexture = ObscuredPrefs.GetString("EQUIPPEDSHOE", "none");
        break;
      case Variables.EquipmentType.SOCKS:
        equippedTexture = ObscuredPrefs.GetString("EQUIPPEDSOCKS", "none");
        break;
    }

    if (equipmentListing.EquipTexture.name.Equals(equippedTexture))
      return true;
    return false;
  }

  /// <summary>
  /// Always applies the texture to the character as a preview, even for unowned items, and
  /// highlights the listing. When equipped is false it stops there. When true, an owned item is
  /// flagged and saved, and an unowned one goes to purchase.
  /// </summary>
  public void DoEquipItem(bool equipped, EquipmentListing equipmentListing, EquipmentListing[] Storefront, int Cost) {
    SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT);
    switch (equipmentListing.EquipType) {
      case Variables.EquipmentType.HAIRBAND:
        // Hairbands are separate hair objects rather than a texture swap. Only objects whose
        // material texture matches are kept active, so if none match, all hair objects are hidden.
        foreach (var hairModel in GetHairModel())
          if (hairModel.GetComponent<SkinnedMeshRenderer>().material.mainTexture
                       .Equals(equipmentListing.EquipTexture))
            hairModel.SetActive(true);
          else
            hairModel.SetActive(false);
        break;
      case Variables.EquipmentType.UNIFORM:
        GetOutfitModel().material.mainTexture = equipmentListing.EquipTexture;
        break;
      case Variables.EquipmentType.SHOES:
        GetShoeModel().material.mainTexture = equipmentListing.EquipTexture;
        break;
      case Variables.EquipmentType.SOCKS:
        GetSocksModel().material.mainTexture = equipmentListing.EquipTexture;
        break;
    }

    if (equipmentListing != null)
      AnimateSelection(equipmentListing, Storefront);

    if (equipped) {
      if (equipmentListing.PlayerPurchased) {
        FlagEquipped(equipmentListing);
        EquipObject(equipmentListing.EquipType, equipmentListing.EquipTexture, equipmentListing, Storefront);
      } else {
        BuyEquipmentFromServer(equipmentListing, Cost);
      }
    }
  }

  /// <summary>
  /// Checks the stored gem balance before sending anything. If the balance is lower than Cost, it
  /// shows a message and raises InsufficientGems without making a request.
  /// </summary>
  private void BuyEquipmentFromServer(EquipmentListing equipmentListing, int Cost) {
    SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT);

    if (ObscuredPrefs.GetInt("premium_leagueofstrikers", 0) < Cost) {
      DataVault.instance.SharedUIElement.ShowMessage("Insufficient gems.");
      InsufficientGems.Invoke();
    } else {
      // The loading overlay is hidden again in both branches of the response callback.
      DataVault.instance.SharedUIElement.ToggleLoading(true);
      var itemId = (int) equipmentListing.ItemID;
      // The plain form is built only so its body can be hashed. The request actually sent is the
      // encrypted form built below.
      WWWForm wwwForm = API.DoBuyItem(itemId);

      RSAEncryptor rsaEncryptor = new RSAEncryptor();

      // The form body is read as UTF-8 text, stripped by RSAEncryptor, and hashed with
      // Utils.Hash256. Only the string "item_id=<id>" is RSA-encrypted.
      var raw = Encoding.UTF8.GetString(wwwForm.data);

      // UPLINK is decoded from URL-safe base64 to a UTF-8 string and passed to the secure form
      // builder as given.
      var APIKeyTranslation =
        Encoding.UTF8.GetString(Singleton<Utils>.Instance.FromUrlSafeBase64(API.instance.UPLINK));
      var hash = Singleton<Utils>.Instance.Hash256(rsaEncryptor.StripForHashing(raw));
      var encryptedData = rsaEncryptor.Encrypt("item_id=" + itemId);

      var encryptedForm = API.DoBuyItemSecure(APIKeyTranslation, encryptedData, hash);

      // The encrypted form's headers are sent with an added Authorization entry.
      Dictionary<string, string> securedWebRequest = encryptedForm.headers;
      securedWebRequest.Add("Authorization", "<AUTHORIZATION_HEADER>");

      StartCoroutine(DoAPICall("Buy Equipment", encryptedForm, jsonString => {
                                 // An empty response is treated as a failed connection: it hides
                                 // the loader and asks the player to try again.
                                 if (jsonString != string.Empty) {
                                   var response = JsonReader.Deserialize<GearPurchaseJSON>(jsonString);
                                   switch (response.status) {
                                     case "200":
                                       // The balance returned by the server replaces the local gem
                                       // count, and the currency counters are refreshed to show
                                       // it.
                                       ObscuredPrefs.SetInt("premium_leagueofstrikers",
                                                            response.data.credit_balance);
                                       ObscuredPrefs.Save();
                                       FindObjectOfType<InAppPurchaseManager>().UpdateCurrencyCounters();
                                       // Added to the owned list so the item counts as purchased
                                       // for the rest of the session.
                                       OwnedEquipment.Add((int) equipmentListing.ItemID);
                                       // Saves the texture name first, then FlagEquipped updates
                                       // AppliedTexture and the equipped flags across the
                                       // storefront.
                                       EquipObject(equipmentListing.EquipType, equipmentListing.EquipTexture, null, null);
                                       FlagEquipped(equipmentListing);
                                       equipmentListing.SetPurchased(true);
                                       equipmentListing.SetEquipped(true);
                                       DataVault.instance.SharedUIElement.ShowMessage("Purchase successful");
                                       SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT);
                                       FirebaseAnalytics.LogEvent("PowerUp", "StorePurchase",
                                                                  "Success: " + response.data.item_name);
                                       break;
                                     default:
                                       // Any status other than "200" shows the server's
                                       // description text and logs a failure event with the item
                                       // name.
                                       DataVault.instance.SharedUIElement.ShowMessage(response.description);
                                       FirebaseAnalytics.LogEvent("PowerUp", "StorePurchase",
                                                                  "Failed: " + response.data.item_name);
                                       break;
                                   }

                                   DataVault.instance.SharedUIElement.ToggleLoading(false);
                                 } else {
                                   DataVault.instance.SharedUIElement.ToggleLoading(false);
                                   DataVault.instance.SharedUIElement.ShowMessage("Unable to connect. Try again?");
                                 }
                               }, securedWebRequest));
    }
  }

  /// <summary>
  /// Rewrites all four renderers from AppliedTexture, which discards any preview DoEquipItem
  /// applied for an item that was not equipped. It then clears every highlight.
  /// </summary>
  public void EquipObjectFinal() {
    {
      foreach (var hairModel in GetHairModel())
        if (hairModel.GetComponent<SkinnedMeshRenderer>().material.mainTexture
                     .Equals(DataVault.instance.AppliedTexture[Variables.EquipmentType.HAIRBAND]))
          hairModel.SetActive(true);
        else
          hairModel.SetActive(false);

      GetOutfitModel().material.mainTexture =
        DataVault.instance.AppliedTexture[Variables.EquipmentType.UNIFORM];
      GetShoeModel().material.mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.SHOES];
      GetSocksModel().material.mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.SOCKS];
    }

    DeanimateSelections();
  }

  /// <summary>
  /// Saves the texture name under a key chosen by equipment type, then flushes ObscuredPrefs. The
  /// saved name is what isEquipped compares against.
  /// </summary>
  public void EquipObject(Variables.EquipmentType equipmentType, Texture equipmentTexture,
                          EquipmentListing selectedEquipment, EquipmentListing[] StorefrontElements) {
    switch (equipmentType) {
      case Variables.EquipmentType.UNIFORM:
        ObscuredPrefs.SetString("EQUIPPEDJERSEY", equipmentTexture.name);
        break;
      case Variables.EquipmentType.HAIRBAND:
        ObscuredPrefs.SetString("EQUIPPEDHAIRBAND", equipmentTexture.name);
        break;
      case Variables.EquipmentType.SHOES:
        ObscuredPrefs.SetString("EQUIPPEDSHOE", equipmentTexture.name);
        break;
      case Variables.EquipmentType.SOCKS:
        ObscuredPrefs.SetString("EQUIPPEDSOCKS", equipmentTexture.name);
        break;
    }

    ObscuredPrefs.Save();
  }

  /// <summary>
  /// The reference is a normalized scroll position from 0 to 1. With SnapSectionsCount 4, the
  /// thresholds are 1/8 = 0.125 and 7/8 = 0.875: at or below 0.125 the left arrow shows its end
  /// state, at or above 0.875 the right arrow does, and in between neither does.
  /// </summary>
  public void AnimateStorefrontArrows(float reference) {
    LeftArrow.SetBool("animate", true);
    RightArrow.SetBool("animate", true);
    if (reference <= 1f / (SnapSectionsCount * 2)) {
      LeftArrow.SetBool("end", true);
      RightArrow.SetBool("end", false);
    } else if (reference >= (SnapSectionsCount * 2 - 1) / (SnapSectionsCount * 2)) {
      LeftArrow.SetBool("end", false);
      RightArrow.SetBool("end", true);
    } else {
      LeftArrow.SetBool("end", false);
      RightArrow.SetBool("end", false);
    }
  }

  /// <summary>
  /// Stops the arrow animation that AnimateStorefrontArrows started.
  /// </summary>
  public void EndPress() {
    LeftArrow.SetBool("animate", false);
    RightArrow.SetBool("animate", false);
  }

  public void SwitchTabPlaySFX() {
    SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT);
  }

  /// <summary>
  /// Finds the first listing whose texture name matches what the character is wearing and
  /// highlights it. For hairbands that means the first active hair object. The listing's sibling
  /// index then sets the scroll position.
  /// </summary>
  public void SwitchEquipmentTab(Transform storefront) {
    float targetIndex = 0;
    SwitchTabPlaySFX();
    foreach (var equipmentListing in storefront.GetComponentsInChildren<EquipmentListing>()) {
      bool found = false;
      switch (equipmentListing.EquipType) {
        case Variables.EquipmentType.HAIRBAND:
          GameObject activeHair = null;
          foreach (var hairObject in GetHairModel())
            if (hairObject.activeSelf) {
              activeHair = hairObject;
              break;
            }

          // When no hair object is active, no hairband listing can match, and the scroll stays at
          // the start.
          if (activeHair == null)
            found = false;
          else
            found = equipmentListing.EquipTexture.name.Equals(activeHair.GetComponent<SkinnedMeshRenderer>().material.mainTexture.name);
          break;

        case Variables.EquipmentType.UNIFORM:
          found = equipmentListing.EquipTexture.name.Equals(GetOutfitModel().material.mainTexture.name);
          break;

        case Variables.EquipmentType.SHOES:
          found = equipmentListing.EquipTexture.name.Equals(GetShoeModel().material.mainTexture.name);
          break;

        case Variables.EquipmentType.SOCKS:
          found = equipmentListing.EquipTexture.name.Equals(GetSocksModel().material.mainTexture.name);
          break;
      }

      if (found) {
        targetIndex = equipmentListing.transform.GetSiblingIndex();
        if (equipmentListing != null)
          AnimateSelection(equipmentListing, storefront.GetComponentsInChildren<EquipmentListing>());
        break;
      }
    }

    // The scroll position is clamp((index − 1) / SnapSectionsCount, 0, 1). With 4 sections, index
    // 3 gives 0.5, index 5 gives 1, and index 0 or no match gives −0.25, which clamps to 0. The
    // storefront's parent must have a SnapPanel.
    storefront.parent.GetComponent<SnapPanel>()
              .horizontalNormalizedPosition =
                                          Mathf.Clamp((targetIndex - 1) / SnapSectionsCount, 0, 1);
  }

  /// <summary>
  /// Hands the POST to UnirxConnection, which reports back through callbacks. On success the
  /// response string goes to the caller's callback. On failure only the reconnect UI is shown and
  /// the caller's callback is not called. The coroutine itself just yields once.
  /// </summary>
  protected IEnumerator DoAPICall(string debugName, WWWForm form, Action<string> CallBackString,
                                  Dictionary<string, string> header = null) {
    UnirxConnection.getInstance()
                   .callPostConnection(API.instance.SERVER_URL, debugName, form,
                                       resultResponse => {
                                         CallBackString(resultResponse);
                                       }, () => {
                                            DataVault.instance.SharedUIElement.ToggleReconnect(true);
                                          }, header);

    yield return null;
  }
}

/// <summary>
/// A serializable pair of an equipment type and an integer index.
/// </summary>
[Serializable]
public class EquipmentMaterialIndex {
  public Variables.EquipmentType EquipType;
  public int Index;
}
