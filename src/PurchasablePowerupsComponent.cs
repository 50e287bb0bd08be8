/*
 * Fills one shop listing for a purchasable power-up, setting its sprite and texts and wiring the
 * purchase and close buttons to the given actions.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class PurchasablePowerupsComponent : MonoBehaviour
{
    public Variables.PurchasablePowerupType type;

    public Image image;
    public Text name;
    public Text description;
    public Text cost;
    public Text remainder;

    public Button purchasebutton;
    public Button closebutton;

    public void ConstructListing(Variables.PurchasablePowerupType _type, Sprite _image, string _name, string _description, string _cost, string _remainder, Action buyaction, Action closeaction)
    {
        this.type = _type;
        this.image.sprite = _image;
        this.name.text = _name;
        this.description.text = _description;
        this.cost.text = _cost;
        this.remainder.text = _remainder;

        // Earlier listeners are removed first, so a reused listing does not fire the actions from
        // a previous call alongside the new ones.
        purchasebutton.onClick.RemoveAllListeners();
        purchasebutton.onClick.AddListener(delegate { buyaction(); });

        closebutton.onClick.RemoveAllListeners();
        closebutton.onClick.AddListener(delegate { closeaction(); });
    }
}
