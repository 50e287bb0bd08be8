// The Menu scene's shops: gem shop, equipment shop, power-up shop, lucky chest and lucky spin.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using B = Host.Build;

namespace Host
{
	public static class ShopPanels
	{
		// The lucky chest's animator plays the state its trigger names; "open" holds the lid event.
		static ShopPanels() { Animator.TriggerSet += (a, trigger) => { if (a.GetComponent<LuckyChestAnimatorPlugin>() != null) a.Play(trigger); }; }

		/// <summary>Builds the shops under the menu's canvas; returns the gem shop the menu opens.</summary>
		public static InAppPurchaseManager Build(Transform canvas)
		{
			// The gem shop comes first because the other shops send players to it through
			// toGemShop, which opens it with TogglePanel(true); the power-up shop is built before
			// the equipment shop, which keeps a reference to it.
			InAppPurchaseManager gems = GemShop(canvas);
			UnityEvent toGemShop = new UnityEvent();
			B.Wire(toGemShop, gems, "TogglePanel", true);
			EquipmentShop(canvas, PowerupShop(canvas, toGemShop), toGemShop);
			// The lucky spin comes last: its chest panel needs the gem shop for its Get gems
			// button, and it looks up the account manager already built under the same canvas.
			LuckySpin(canvas, gems);
			return gems;
		}

		static InAppPurchaseManager GemShop(Transform canvas)
		{
			InAppPurchaseManager gems = B.Add<InAppPurchaseManager>("GemShop", canvas);
			gems.UIBlocker = B.Panel("GemShopBlocker", canvas, false);
			gems.MainPanel = B.Panel("GemShopPanel", canvas, false);
			Transform panel = gems.MainPanel.transform;
			// Only the first store entry is offered, the three-pack RM store, read through
			// DataVault.instance.
			gems.CustomStore = new List<StoreEntry> { DataVault.instance.ActiveStores[0] };
			// A new list holding the shop's own counter; MenuScene adds the menu's count after it.
			gems.CurrencyCounters = new List<Text> { B.Label("GemShopGems", panel, "0") };
			gems.BuyItemEvent = new UnityEvent();
			// The storefront sits in a 1000-by-1200 scroll panel with height 0, its listings
			// stacked by a vertical layout 20 apart.
			GameObject front = B.Panel("GemStoreFront", B.Panel("GemStoreScroll", panel, true, 1000, 1200).transform, true, 1000, 0);
			front.AddComponent<VerticalLayoutGroup>().spacing = 20;
			B.Button("CloseGemShop", panel, "Close", gems, "TogglePanel", false);

			// The confirm panel is a sibling of the shop panel, not a child, so hiding the shop
			// panel leaves it as it is.
			gems.BuyConfirmPanel = B.Panel("BuyConfirmPanel", canvas, false);
			gems.PurchaseName = B.Label("BuyConfirmText", gems.BuyConfirmPanel.transform, "");
			B.Button("ConfirmBuy", gems.BuyConfirmPanel.transform, "Buy", gems, "ConfirmBuy");
			B.Button("CancelBuy", gems.BuyConfirmPanel.transform, "Cancel", gems, "ToggleBuyConfirmPanel", false);

			GameObject listing = Prefab("GemListing", 1000, 200);
			listing.AddComponent<LayoutElement>().preferredHeight = 200;
			StorefrontListing parts = listing.AddComponent<StorefrontListing>();
			// The Button sits on the listing root, so the whole listing is its buy button.
			parts.BuyButton = listing.AddComponent<Button>();
			parts.StoreImage = B.Panel("Image", listing.transform, true, 150, 150).AddComponent<Image>();
			parts.StoreName = B.Label("Name", listing.transform, "");
			parts.StoreQuantity = B.Label("Quantity", listing.transform, "");
			parts.StorePrice = B.Label("Price", listing.transform, "");

			StoreBuilder builder = gems.gameObject.AddComponent<StoreBuilder>();
			builder.manager = gems;
			builder.StoreFront = front;
			builder.ListingPrefab = listing;
			return gems;
		}

		static GameObject Prefab(string name, float width, float height, bool active = true)
		{
			// A detached object of the given size with an Image, active unless active is false.
			GameObject g = Engine.Prefab(name);
			g.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
			g.AddComponent<Image>();
			g.SetActive(active);
			return g;
		}

		static PurchasablePowerupsManager PowerupShop(Transform canvas, UnityEvent toGemShop)
		{
			PurchasablePowerupsManager shop = B.Add<PurchasablePowerupsManager>("PowerupShop", canvas);
			GameObject panel = B.Panel("PowerupPanel", canvas, false);
			shop.Storefront = B.Panel("PowerupStorefront", panel.transform);
			shop.Storefront.AddComponent<SnapPanelPurchasablePowerup>();
			shop.PurchasePanelHolder = B.Panel("PowerupListings", panel.transform, false).transform;
			shop.InsufficientGemsEvent = toGemShop;
			// One Open button per power-up definition, named from its name without spaces ("Head
			// Start" gives OpenHeadStart), passing i + 1 to OpenButton, so Head Start sends 1 and
			// Energy Drink 4; each button holds a Count label.
			Text[] counts = DataVault.instance.PurchasablePowerupsDefinitionReference.Select((d, i) =>
				B.Label("Count", B.Button("Open" + d.name.Replace(" ", ""), shop.Storefront.transform, d.name, shop, "OpenButton", i + 1).transform, "")).ToArray();
			// counts follows the definition order, so this needs at least four definitions in the
			// order Head Start, Safety Gear, Magnet Boost, Energy Drink.
			shop.HeadstartCount = counts[0];
			shop.SafetyGearCount = counts[1];
			shop.MagnetBoostCount = counts[2];
			shop.EnergyDrinkCount = counts[3];
			B.Button("ClosePowerups", panel.transform, "Close", panel, "SetActive", false);

			// The listing prefab starts inactive.
			GameObject listing = Prefab("PowerupListing", 900, 1200, false);
			PurchasablePowerupsComponent parts = listing.AddComponent<PurchasablePowerupsComponent>();
			parts.image = B.Panel("Image", listing.transform, true, 300, 300).AddComponent<Image>();
			parts.name = B.Label("PowerupName", listing.transform, "");
			parts.description = B.Label("PowerupDescription", listing.transform, "");
			parts.cost = B.Label("PowerupCost", listing.transform, "");
			parts.remainder = B.Label("PowerupOwned", listing.transform, "");
			// Both buttons are made without a target or method, so no call is wired here.
			parts.purchasebutton = B.Button("BuyPowerup", listing.transform, "Buy");
			parts.closebutton = B.Button("ClosePowerup", listing.transform, "Back");
			shop.PurchasablePowerupListingPrefab = listing;

			// The Power-ups button shows the panel and then calls UpdatePowerupCount.
			Button open = B.Button("PowerupsButton", canvas, "Power-ups", panel, "SetActive", true);
			B.Wire(open.onClick, shop, "UpdatePowerupCount");
			return shop;
		}

		static void EquipmentShop(Transform canvas, PurchasablePowerupsManager powerups, UnityEvent toGemShop)
		{
			EquipmentManager shop = B.Add<EquipmentManager>("EquipmentShop", canvas);
			GameObject panel = B.Panel("EquipmentPanel", canvas, false);
			shop.OwnedEquipment = new List<int>();
			shop.PurchasablePowerupsManagerReference = powerups;
			shop.InsufficientGems = toGemShop;
			shop.ResetPanelEvent = new UnityEvent();
			// Four snap sections, one per tab below.
			shop.SnapSectionsCount = 4;
			shop.LeftArrow = B.Add<Animator>("LeftArrow", panel.transform);
			shop.RightArrow = B.Add<Animator>("RightArrow", panel.transform);

			// The tab order differs from EquipmentPrefix (hairband, jersey, socks, shoes); the
			// storefront fields below are set by tab index, not by equipment type.
			string[] tabs = { "Jersey", "Headband", "Shoes", "Socks" };
			SnapPanel[] scrolls = tabs.Select((tab, i) =>
			{
				// Only the first scroll, Jersey, starts active; its content strip starts 0 wide,
				// and a horizontal layout spaces listings 20 apart.
				SnapPanel scroll = B.Panel(tab + "Scroll", panel.transform, i == 0, 1000, 300).AddComponent<SnapPanel>();
				scroll.EquipmentManagerReference = shop;
				scroll.vertical = false;
				scroll.content = B.Panel(tab + "Storefront", scroll.transform, true, 0, 300).GetComponent<RectTransform>();
				scroll.content.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 20;
				return scroll;
			}).ToArray();
			shop.JerseyStorefront = scrolls[0].content.gameObject;
			shop.HeadbandStorefront = scrolls[1].content.gameObject;
			shop.ShoeStorefront = scrolls[2].content.gameObject;
			shop.SocksStorefront = scrolls[3].content.gameObject;
			// Each tab gets four SetActive calls that show only its own scroll: Shoes (i = 2)
			// shows scroll 2 and hides 0, 1 and 3. The i == 0 check copies just the first tab's
			// calls into ResetPanelEvent, so a reset shows the Jersey scroll alone. Then the tab
			// calls SwitchEquipmentTab with its content and the scroll's SwitchTab.
			for (int i = 0; i < tabs.Length; i++)
			{
				Button tab = B.Button(tabs[i] + "Tab", panel.transform, tabs[i]);
				for (int j = 0; j < tabs.Length; j++)
				{
					B.Wire(tab.onClick, scrolls[j].gameObject, "SetActive", i == j);
					if (i == 0) B.Wire(shop.ResetPanelEvent, scrolls[j].gameObject, "SetActive", i == j);
				}
				B.Wire(tab.onClick, shop, "SwitchEquipmentTab", scrolls[i].content);
				B.Wire(tab.onClick, scrolls[i], "SwitchTab");
			}
			// Close runs EquipObjectFinal, then ResetPanels, then hides the panel, in that order.
			Button close = B.Button("CloseEquipment", panel.transform, "Close", shop, "EquipObjectFinal");
			B.Wire(close.onClick, shop, "ResetPanels");
			B.Wire(close.onClick, panel, "SetActive", false);
			B.Button("EquipmentButton", canvas, "Equipment", panel, "SetActive", true);

			GameObject item = Prefab("EquipmentListing", 200, 300);
			item.AddComponent<LayoutElement>().preferredWidth = 200;
			// ItemName renames each clone after its item ID.
			item.AddComponent<ItemName>();
			EquipmentListing parts = item.AddComponent<EquipmentListing>();
			parts.BuyEquipButton = item.AddComponent<Button>();
			parts.EquipThumbnail = B.Panel("Thumbnail", item.transform, true, 180, 180).AddComponent<Image>();
			parts.BorderAnimator = B.Add<Animator>("Border", item.transform);
			parts.Unpurchased = B.Panel("ForSale", item.transform, true, 200, 60);
			parts.GemImage = B.Panel("GemIcon", parts.Unpurchased.transform, true, 40, 40).AddComponent<Image>();
			parts.CostUIText = B.Label("Cost", parts.Unpurchased.transform, "");
			// The Owned and Equipped labels start hidden, while the ForSale strip with the gem
			// icon and cost starts shown.
			parts.Purchased = B.Label("Owned", item.transform, "Owned", false).gameObject;
			parts.Equipped = B.Label("Equipped", item.transform, "Equipped", false).gameObject;
			shop.EquipmentListing = item;
		}

		static void LuckySpin(Transform canvas, InAppPurchaseManager gems)
		{
			LuckySpinManager spin = B.Add<LuckySpinManager>("LuckySpinManager", canvas);
			spin.UIBlocker = B.Panel("LuckySpinBlocker", canvas, false);
			spin.MainPanel = B.Panel("LuckySpinPanel", canvas, false);
			Transform panel = spin.MainPanel.transform;
			// The spin's fields are set by name through B.Set, starting with its camera.
			B.Set(spin, "AttachedCamera", B.Add<Camera>("LuckySpinCamera", panel));
			// Four anchors around the panel centre, 450 to the left and right and 700 above and
			// below, each stored in the field of the same name.
			foreach (var (field, x, y) in new[] { ("LeftPosition", -450f, 0f), ("RightPosition", 450f, 0f), ("TopPosition", 0f, 700f), ("BottomPosition", 0f, -700f) })
			{
				GameObject anchor = B.Obj(field, panel);
				anchor.transform.localPosition = new Vector3(x, y, 0);
				B.Set(spin, field, anchor.transform);
			}
			B.Set(spin, "SubscriberLoadingMsg", "Loading the lucky spin...");
			B.Set(spin, "NonSubscriberLoadingMsg", "The lucky spin is for Lorrolia subscribers only.");
			B.Set(spin, "LoadingMsg", B.Label("LuckySpinMessage", panel, ""));
			B.Button("JoinTournament", panel, "Join the tournament", spin, "JoinTournament");
			B.Button("CloseLuckySpin", panel, "Close", spin, "TogglePanel", false);
			// Both entry buttons open the spin's panel with TogglePanel(true); the chest button
			// starts hidden.
			B.Set(spin, "lorroliaLuckySpin", B.Button("LuckySpin", canvas, "Lucky Spin", spin, "TogglePanel", true).gameObject);
			GameObject chestButton = B.Button("LuckyChestButton", canvas, "Lucky Chest", spin, "TogglePanel", true).gameObject;
			chestButton.SetActive(false);
			B.Set(spin, "fentetorLuckyChest", chestButton);

			// The unsubscribed dialog gets a second button that calls DologinTelco.
			spin.FentetorUnsubscribePanel = Dialog("Unsubscribed", canvas, "Subscribe with your Fentetor number to open lucky chests.");
			B.Button("TelcoLogin", spin.FentetorUnsubscribePanel.transform, "Subscribe", spin, "DologinTelco");
			// The new subscriber's name prompt: its field fills the account manager's, whose name update hides it.
			AccountManager account = canvas.Find("AccountManager").GetComponent<AccountManager>();
			// Find looks only at direct children named "AccountManager", which
			// LoginScene.AccountPanel adds under the menu canvas; without it Find returns null and
			// GetComponent throws.
			spin.NameUpdateTab = B.Panel("ChestNameTab", canvas, false);
			B.Label("ChestNameText", spin.NameUpdateTab.transform, "Choose your player name");
			// onEndEdit hands the typed string to the text setter of the account's NameInputField,
			// so the account's DoUpdateName works on the name typed here.
			B.Wire(B.Input("ChestNameInput", spin.NameUpdateTab.transform).onEndEdit, account.NameInputField, "set_text");
			B.Button("SubmitChestName", spin.NameUpdateTab.transform, "OK", account, "DoUpdateName");
			// The name tab hides when the account raises UpdateNameSuccessEvent.
			B.Wire(account.UpdateNameSuccessEvent, spin.NameUpdateTab, "SetActive", false);
			spin.RequestDataConnectionDialog = Dialog("RequestDataConnection", canvas, "Turn on your mobile data to subscribe.");
			// The chest panel is stored in the spin's LuckyChest field.
			B.Set(spin, "LuckyChest", LuckyChestPanel(canvas, spin, gems));
		}

		/// <summary>An inactive message panel with its text and a button that hides it.</summary>
		static GameObject Dialog(string name, Transform parent, string text)
		{
			// Inactive, with parts named from name: "ChestError" gives ChestErrorPanel,
			// ChestErrorText and CloseChestError.
			GameObject dialog = B.Panel(name + "Panel", parent, false);
			B.Label(name + "Text", dialog.transform, text);
			B.Button("Close" + name, dialog.transform, "OK", dialog, "SetActive", false);
			return dialog;
		}

		/// <summary>The Fentetor lucky chest: three chests on a swiped strip, opened on the server.</summary>
		static GameObject LuckyChestPanel(Transform canvas, LuckySpinManager spin, InAppPurchaseManager gems)
		{
			GameObject panel = B.Panel("LuckyChest", canvas, false);
			Transform t = panel.transform;
			LuckyChest chest = panel.AddComponent<LuckyChest>();
			B.Label("BtmMsg", t, "");
			chest.errorDialog = Dialog("ChestError", t, "The chest could not be opened. Please log in again.");
			GameObject box = B.Panel("Chest", t, true, 1000, 600);
			// The strip is 1500 wide inside the 1000-wide box, room for three chests 500 apart.
			GameObject strip = B.Panel("ChestStrip", box.transform, true, 1500, 600);
			LuckyChestScroll scroll = strip.AddComponent<LuckyChestScroll>();
			scroll.scrollSpeed = 2500;
			var prizes = new List<Image>();
			// Chests i = 1 to 3 sit at x = 500 * (i - 2), that is -500, 0 and 500; each has an
			// inactive "ChestNOpened" child whose prize image goes into prizes at index i - 1.
			scroll.chestGameObject = Enumerable.Range(1, 3).Select(i =>
			{
				GameObject c = B.Panel("Chest" + i, strip.transform, true, 400, 400);
				c.transform.localPosition = new Vector3(500 * (i - 2), 0, 0);
				c.AddComponent<Image>();
				prizes.Add(B.Panel("Prize" + i, B.Panel("Chest" + i + "Opened", c.transform, false).transform, true, 200, 200).AddComponent<Image>());
				return c;
			}).ToArray();

			// The result panel and its image, light and message all start hidden.
			GameObject result = B.Panel("Result", t, false);
			B.Panel("Image", result.transform, false, 300, 300).AddComponent<Image>();
			B.Panel("Light", result.transform, false);
			B.Label("Message", result.transform, "", false);

			Animator animator = strip.AddComponent<Animator>();
			// The strip's animator carries OpenBoxAction at 0.5 seconds in its "open" state.
			animator.AddEvent("open", 0.5f, "OpenBoxAction");
			LuckyChestManager manager = box.AddComponent<LuckyChestManager>();
			B.Set(manager, "LuckyChestAnimator", animator);
			// ToList runs each Select inside its own pass, so i is read before the loop moves on:
			// chest 1 gets prize_gems1, prize_boost1 and prize_magnet1, and PrizeHolder1 is the
			// first chest's prize image.
			for (int i = 0; i < 3; i++)
			{
				B.Set(manager, "PotentialPrizes" + (i + 1), new[] { "gems", "boost", "magnet" }.Select(p => B.Sprite("prize_" + p + (i + 1))).ToList());
				B.Set(manager, "PrizeHolder" + (i + 1), prizes[i]);
			}
			B.Set(manager, "Detector", box.AddComponent<Image>());
			B.Set(manager, "LuckyChestMainUI", panel);
			// The plugin that marks the strip for the trigger handler also holds the lid event,
			// which calls BoxOpenedEvent on the manager.
			var lid = new UnityEvent();
			B.Wire(lid, manager, "BoxOpenedEvent");
			B.Set(strip.AddComponent<LuckyChestAnimatorPlugin>(), "OpenBoxEvent", lid);

			// Open calls the chest's BtnOpenChest and then the manager's OpenBox; OK calls
			// BtnReset and then Reset, and starts hidden. The manager keeps both buttons, and the
			// scroll keeps Open.
			Button open = B.Button("BtnOpenChest", t, "Open", chest, "BtnOpenChest");
			B.Wire(open.onClick, manager, "OpenBox");
			Button reset = B.Button("BtnResetChest", t, "OK", chest, "BtnReset");
			B.Wire(reset.onClick, manager, "Reset");
			reset.gameObject.SetActive(false);
			B.Button("BtnShop", t, "Get gems", gems, "TogglePanel", true);
			B.Button("CloseLuckyChest", t, "Close", spin, "TogglePanel", false);
			scroll.ButtonOpen = open.gameObject;
			B.Set(manager, "OpenBoxButton", open.gameObject);
			B.Set(manager, "OKButton", reset.gameObject);
			return panel;
		}
	}

	/// <summary>Host side: names a cloned equipment listing after its item (`click Item1009`), as a player picks it by sight.</summary>
	public class ItemName : MonoBehaviour
	{
		/// <summary>
		/// In Start the clone takes "Item" plus its listing's ItemID, so item 1016 becomes
		/// "Item1016".
		/// </summary>
		void Start() { name = "Item" + GetComponent<EquipmentListing>().ItemID; }
	}
}
