/*
 * Fills one shop entry for an equipment item and switches its purchase and equip indicators.
 * ConstructListing copies the item's data into the UI and marks the border selected when the
 * item's texture matches the currently applied one for its type. SetPurchased and SetEquipped only
 * toggle child objects and the purchased flag.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EquipmentListing : MonoBehaviour
{
    public ObscuredInt ItemID;
    public Variables.EquipmentType EquipType;
    public Text CostUIText;
    public ObscuredBool PlayerPurchased = false;
    public Button BuyEquipButton;
    public Image EquipThumbnail;
    public Image GemImage;
    public Texture EquipTexture;
    public Animator BorderAnimator;
    public GameObject Purchased;
    public GameObject Unpurchased;
    public GameObject Equipped;

    public void ConstructListing(Variables.EquipmentType _equipType, int _itemID,
                                 int _cost, Sprite _thumbnail,
                                 Texture _texture, UnityAction<bool> action)
    {
        EquipType = _equipType;
        CostUIText.text = _cost.ToString();
        EquipThumbnail.sprite = _thumbnail;
        EquipTexture = _texture;
        ItemID = _itemID;
        GemImage.sprite = DataVault.instance.PremiumCurrencyIcon;
        // Compares textures by name, not by reference, against the texture DataVault holds for
        // this equipment type.
        BorderAnimator.SetBool("selected", _texture.name.Equals(DataVault.instance.AppliedTexture[_equipType].name));

        // Clears earlier listeners so rebuilding a reused listing does not stack callbacks. The
        // callback reads the selected flag when clicked, not when built.
        BuyEquipButton.onClick.RemoveAllListeners();
        BuyEquipButton.onClick.AddListener(
            () => { action(BorderAnimator.GetBool("selected")); });
    }

    /// <summary>
    /// Keeps the Purchased and Unpurchased objects mutually exclusive and in step with
    /// PlayerPurchased.
    /// </summary>
    public void SetPurchased(bool purchased)
    {
        PlayerPurchased = purchased;
        Purchased.SetActive(purchased);
        Unpurchased.SetActive(!purchased);
    }

    public void SetEquipped(bool equipped)
    {
        Equipped.SetActive(equipped);
    }
}
