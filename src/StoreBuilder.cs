/*
 * Builds the in-app store UI once. LoadStoreFront flattens the manager's CustomStore groups into
 * one listing per pack. ShowStoreFront then creates a row for each listing and sizes the
 * container. It also wires each buy button to fill and open the manager's confirmation panel,
 * whose confirm event buys that row's item. The loaded flag stops repeated calls from adding
 * duplicate rows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StoreBuilder : MonoBehaviour {

    public InAppPurchaseManager manager;
    public GameObject StoreFront;
    public GameObject ListingPrefab;

    /// <summary>
    /// One purchasable pack: the text and image to display, plus the item ID passed to Buy.
    /// </summary>
    public class StoreListing {
        public string ProductName;
        public int PackSize;
        public int totalGem;
        public Sprite ProductImage;
        public double Price;
        public string ProductItemID;
    }

    List<StoreListing> StoreList = new List<StoreListing> ();

    /// <summary>
    /// Set on the first LoadStoreFront, so later calls do nothing.
    /// </summary>
    bool loaded;

    // Use this for initialization
    void Start () {
        loaded = false;
    }

    public void LoadStoreFront () {
        if (!loaded) {
            loaded = true;
            for (int i = 0; i < manager.CustomStore.Count; i++) {
                // Packs sets the inner loop count. ProductName, totalGem, ProductImage and
                // PriceList are read at the same index, so each needs at least as many entries as
                // Packs.
                for (int j = 0; j < manager.CustomStore[i].Packs.Count; j++) {
                    StoreListing store = new StoreListing ();
                    store.ProductName = manager.CustomStore[i].ProductName[j];
                    store.totalGem = manager.CustomStore[i].totalGem[j];
                    store.PackSize = manager.CustomStore[i].Packs[j];
                    store.ProductImage = manager.CustomStore[i].ProductImage[j];
                    store.Price = manager.CustomStore[i].PriceList[j];
                    // Joins the pack size and the group's ItemID; for example, pack size 100 with
                    // ItemID "gem" gives "100_gem".
                    store.ProductItemID = store.PackSize + "_" + manager.CustomStore[i].ItemID;
                    StoreList.Add (store);
                }
            }
            ShowStoreFront ();
        }
    }

    void ShowStoreFront () {
        // The currency comes from the store entry for the stored VERSION value.
        string currency = DataVault.instance.GetStore (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("VERSION")).Currency;

        VerticalLayoutGroup ListingHolder = StoreFront.GetComponent<VerticalLayoutGroup> ();
        // Starts at the vertical padding minus one spacing, because each listing below adds its
        // height plus one spacing.
        float Height = ListingHolder.padding.top + ListingHolder.padding.bottom - ListingHolder.spacing;
        foreach (StoreListing listing in StoreList) {
            {
                GameObject ProductListing = Instantiate (ListingPrefab, Vector3.zero, Quaternion.identity);
                ProductListing.transform.SetParent (StoreFront.transform);
                ProductListing.transform.localPosition = ProductListing.transform.parent.localPosition;
                ProductListing.transform.localScale = Vector3.one;
                ProductListing.GetComponent<RectTransform> ().anchoredPosition = Vector3.zero;
                ProductListing.GetComponent<StorefrontListing> ().StoreName.text = listing.ProductName;
                ProductListing.GetComponent<StorefrontListing> ().StoreQuantity.text = "Gems x " + listing.totalGem;
                // "n2" formats with two decimals and group separators for the current culture,
                // such as 1234.5 as "1,234.50".
                ProductListing.GetComponent<StorefrontListing> ().StorePrice.text = currency + " " + listing.Price.ToString ("n2");
                ProductListing.GetComponent<StorefrontListing> ().StoreImage.sprite = listing.ProductImage;

                ProductListing.GetComponent<StorefrontListing> ().BuyButton.onClick.RemoveAllListeners ();
                // The row's name holds the item ID that the confirm handler passes to Buy.
                ProductListing.name = listing.ProductItemID;
                ProductListing.GetComponent<StorefrontListing> ().BuyButton.onClick.AddListener (delegate {
                    // The shared BuyItemEvent is reset on every click, so confirming buys only the
                    // listing clicked last.
                    manager.BuyItemEvent.RemoveAllListeners ();
                    manager.BuyItemEvent.AddListener (delegate {
                        manager.Buy (ProductListing.name);
                        manager.ToggleBuyConfirmPanel (false);
                    });
                    // Matches the stored VERSION string to a provider by name. It falls back to
                    // FREE when the value is missing or matches none.
                    string providerKey = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("VERSION", Variables.Providers.FREE.ToString ());
                    Variables.Providers currentProvider = Variables.Providers.FREE;
                    foreach (Variables.Providers provider in System.Enum.GetValues (typeof (Variables.Providers))) {
                        if (providerKey == provider.ToString ()) {
                            currentProvider = provider;
                            break;
                        }
                    }

                    // Only the QUALAZO provider shows the price as excluding GST.
                    if (currentProvider == Variables.Providers.QUALAZO) {
                        // Reuses the row's already formatted price text, so the prompt shows the
                        // same currency and amount as the listing.
                        manager.PurchaseName.text = "You are requesting to purchase " + listing.totalGem + " GEM(s) at " + ProductListing.GetComponent<StorefrontListing> ().StorePrice.text + " (Excl.GST), are you sure you want to continue?";
                    } else {
                        manager.PurchaseName.text = "You are requesting to purchase " + listing.totalGem + " GEM(s) at " + ProductListing.GetComponent<StorefrontListing> ().StorePrice.text + ", are you sure you want to continue?";
                    }
                    manager.ToggleBuyConfirmPanel (true);

                });
                // Adds each row's preferred height plus one spacing to the total.
                Height += ProductListing.GetComponent<LayoutElement> ().preferredHeight + ListingHolder.spacing;
            }
        }
        // The content is never shorter than its parent viewport; only the height changes, the
        // width is kept.
        if (Height < StoreFront.transform.parent.GetComponent<RectTransform> ().rect.height) {
            Height = StoreFront.transform.parent.GetComponent<RectTransform> ().rect.height;
        }
        StoreFront.GetComponent<RectTransform> ().sizeDelta = new Vector2 (StoreFront.GetComponent<RectTransform> ().sizeDelta.x, Height);

    }
}
