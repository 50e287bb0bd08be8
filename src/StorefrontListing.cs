using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The parts of one gem shop listing that StoreBuilder fills in.
/// </summary>
public class StorefrontListing : MonoBehaviour {

    public Text StoreName;
    public Text StoreQuantity;
    public Text StorePrice;
    public Image StoreImage;
    public Button BuyButton;
}
