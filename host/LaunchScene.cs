// Scene 0, Launch: the intro with its end event, and the persistent root the game keeps across
// scenes (DataVault with the telco plug-in's settings, sound, push and shared screens).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class LaunchScene
	{
		/// <summary>
		/// Indexed by (int)type when naming sprites and textures, so entry n must be the prefix for
		/// the EquipmentType whose value is n; with four entries, only the values 0 to 3 have a
		/// prefix.
		/// </summary>
		public static readonly string[] EquipmentPrefix = { "hairband", "jersey", "socks", "shoes" };
		/// <summary>The server stand-in's catalogue: seven items a type, from 1001, in EquipmentType order.</summary>
		public static int FirstItem(Variables.EquipmentType type) { return 1001 + 7 * (int)type; }

		/// <summary>
		/// Builds the root every later scene relies on, in a fixed order: the vault and its
		/// catalogue, the telco component, sound, the shared screens, then the push handler whose
		/// panels hang under those screens. With debugLauncher true it ends by adding a Launcher
		/// object instead of the intro; otherwise it builds the intro, whose end event and speed-up
		/// events drive the AppLauncher.
		/// </summary>
		public static void Build(bool debugLauncher)
		{
			// The vault, the telco component and Utils share this one object; sound, the shared
			// screens and the push handler become its children.
			GameObject root = Host.Build.Obj("DataVault");
			DataVault vault = root.AddComponent<DataVault>();
			vault.version_number = Application.version;
			vault.ContestProvider = Variables.Providers.LORROLIA;
			// One list per EquipmentType, in the enum's value order, each with seven items whose
			// IDs count up from FirstItem. For the type whose value is 2, FirstItem gives 1001 +
			// 14 = 1015, so its item at i = 3 is 1018, costs 15 from the cost table, and loads the
			// sprite "socks_thumb_1018" and the texture "socks_1018". The cost array has seven
			// entries, matching Range(0, 7).
			vault.EquipmentAssetListReference = Enum.GetValues(typeof(Variables.EquipmentType)).Cast<Variables.EquipmentType>().Select(type => new EquipmentAssetList
			{
				EquipType = type,
				EquipmentDataList = Enumerable.Range(0, 7).Select(i => new EquipmentData
				{
					ItemID = FirstItem(type) + i,
					Cost = new[] { 0, 5, 10, 15, 20, 30, 50 }[i],
					Thumbnail = Host.Build.Sprite(EquipmentPrefix[(int)type] + "_thumb_" + (FirstItem(type) + i)),
					EquipmentTexture = Host.Build.Texture(EquipmentPrefix[(int)type] + "_" + (FirstItem(type) + i)),
				}).ToList(),
			}).ToList();
			// Each default is the free first item (cost 0) of a list, taken by position, so
			// positions 0 to 3 must be hairband, jersey, socks and shoes, the same order as
			// EquipmentPrefix.
			vault.DefaultHairband = vault.EquipmentAssetListReference[0].EquipmentDataList[0].EquipmentTexture;
			vault.DefaultJersey = vault.EquipmentAssetListReference[1].EquipmentDataList[0].EquipmentTexture;
			vault.DefaultSocks = vault.EquipmentAssetListReference[2].EquipmentDataList[0].EquipmentTexture;
			vault.DefaultShoes = vault.EquipmentAssetListReference[3].EquipmentDataList[0].EquipmentTexture;
			// Power-up item IDs start at 1029, right after the four seven-item equipment blocks,
			// which cover 1001 to 1028.
			vault.PurchasablePowerupsDefinitionReference = new List<PurchasablePowerupsDefinition>
			{
				new PurchasablePowerupsDefinition { type = Variables.PurchasablePowerupType.HEADSTART, item_id = 1029, name = "Head Start", cost = 3, image = Host.Build.Sprite("headstart"), description = "Start the run with a boost." },
				new PurchasablePowerupsDefinition { type = Variables.PurchasablePowerupType.SAFETYGEAR, item_id = 1030, name = "Safety Gear", cost = 3, image = Host.Build.Sprite("safetygear"), description = "Shrug off one crash." },
				new PurchasablePowerupsDefinition { type = Variables.PurchasablePowerupType.MAGNETBOOST, item_id = 1031, name = "Magnet Boost", cost = 2, image = Host.Build.Sprite("magnetboost"), description = "Longer magnets." },
				new PurchasablePowerupsDefinition { type = Variables.PurchasablePowerupType.ENERGYDRINK, item_id = 1032, name = "Energy Drink", cost = 2, image = Host.Build.Sprite("energydrink"), description = "Longer boosts." },
			};
			// One gem store per currency, both with ItemID "gem"; in each entry Packs,
			// ProductName, totalGem, ProductImage and PriceList are parallel lists read by pack
			// index, so they must keep the same length (three in the RM entry, two in the SGD
			// entry). The gem shop offers only the first entry.
			vault.ActiveStores = new List<StoreEntry>
			{
				new StoreEntry { ItemID = "gem", Currency = "RM", Packs = new List<int> { 10, 50, 100 }, ProductName = new List<string> { "Pouch of Gems", "Bag of Gems", "Chest of Gems" }, totalGem = new List<int> { 10, 50, 100 }, ProductImage = new List<Sprite> { Host.Build.Sprite("gems10"), Host.Build.Sprite("gems50"), Host.Build.Sprite("gems100") }, PriceList = new List<double> { 1, 4.5, 8 } },
				new StoreEntry { ItemID = "gem", Currency = "SGD", Packs = new List<int> { 10, 50 }, ProductName = new List<string> { "Pouch of Gems", "Bag of Gems" }, totalGem = new List<int> { 10, 50 }, ProductImage = new List<Sprite> { Host.Build.Sprite("gems10"), Host.Build.Sprite("gems50") }, PriceList = new List<double> { 0.5, 2 } },
			};
			vault.PremiumCurrencyIcon = Host.Build.Sprite("gem");

			PelleVio.PelleVio telco = root.AddComponent<PelleVio.PelleVio>();
			// The server address and game ID go in by field name through Build.Set, the ID as the
			// string "7"; the first TelcoDataAry entry carries the same game ID as the int 7.
			Host.Build.Set(telco, "ServerURL", "http://api.lorrolia.example/");
			Host.Build.Set(telco, "GameID", "7");
			// The contest and the editor telco both point at the host of the first TelcoDataAry
			// entry.
			telco.ContestTelco = PelleVio.TELCO_HOST.LORROLIA;
			telco.EditorTelco = PelleVio.TELCO_HOST.LORROLIA;
			// One entry per telco, with game IDs 7 and 8; subscriptionPrice is display text with
			// its currency already in it, and luckySpinURL ends in "?token=" so a token value can
			// follow it.
			telco.TelcoDataAry = new[]
			{
				new TelcoData { TelcoName = "Lorrolia", APILink = "http://api.lorrolia.example/api.php", MSISDNLink = "http://msisdn.lorrolia.example/api.php", GameID = 7, HomePage = "http://lorrolia.example/", TncLink = "http://lorrolia.example/terms", luckySpinURL = "http://spin.lorrolia.example/?token=", GamePortalName = "Lorrolia GamePortal", unsubscribeLink = "http://lorrolia.example/unsubscribe", subscriptionPrice = "RM3" },
				new TelcoData { TelcoName = "Fentetor", APILink = "http://api.fentetor.example/api.php", MSISDNLink = "http://msisdn.fentetor.example/api.php", GameID = 8, HomePage = "http://fentetor.example/", TncLink = "http://fentetor.example/terms", luckySpinURL = "http://spin.fentetor.example/?token=", GamePortalName = "Fentetor Play", unsubscribeLink = "http://fentetor.example/unsubscribe", subscriptionPrice = "Rp2200" },
			};
			root.AddComponent<Utils>();

			// The background-music source sits on the manager's own object, while each of the four
			// channels gets a child AudioSource of its own, named Channel0 to Channel3.
			SFXManager sound = Host.Build.Add<SFXManager>("SFXManager", root.transform);
			sound.BGM = sound.gameObject.AddComponent<AudioSource>();
			sound.maxBGMVolume = 1f;
			sound.ErrorClip = Host.Build.Clip("error");
			sound.channels = Enumerable.Range(0, 4).Select(i => new Channel { Source = Host.Build.Add<AudioSource>("Channel" + i, sound.transform) }).ToList();
			// Clips are loaded by the enum member's name in lower case, so every BackgroundMusic
			// and SoundEffects member needs a clip of that name; a new member gets its reference
			// here with no further change.
			sound.bgmReferences = Enum.GetValues(typeof(Variables.BackgroundMusic)).Cast<Variables.BackgroundMusic>().Select(m => new BGMReference { BGM = m, Clip = Host.Build.Clip(m.ToString().ToLowerInvariant()) }).ToList();
			sound.sfxReferences = Enum.GetValues(typeof(Variables.SoundEffects)).Cast<Variables.SoundEffects>().Select(e => new SFXReference { SFX = e, Clip = Host.Build.Clip(e.ToString().ToLowerInvariant(), 1f) }).ToList();

			// Must come after the catalogue, since SharedScreens reads the first equipment list,
			// and before the push handler, whose panels are parented to SharedUIElement.
			vault.SharedUIElement = SharedScreens(root.transform, vault);

			// The push handler gets the sound manager and two inactive panels under the shared
			// screens, one with the rooted-device message and one with nothing in it yet for
			// campaigns.
			FirebaseHandler push = Host.Build.Add<FirebaseHandler>("FirebaseHandler", root.transform);
			push.mSFXManager = sound;
			push.caughtPanel = Host.Build.Panel("CaughtPanel", vault.SharedUIElement.transform, false);
			Host.Build.Label("CaughtText", push.caughtPanel.transform, "This game cannot be played on a rooted device.");
			push.firebaseCampaignPanel = Host.Build.Panel("CampaignPanel", vault.SharedUIElement.transform, false);

			// In debug mode the root above is already complete; the early return only skips the
			// intro and its AppLauncher, so launcher.dataVault is never set in that case.
			if (debugLauncher)
			{
				Host.Build.Obj("Launcher").AddComponent<Launcher>();
				return;
			}
			// The intro panel has no parent, so it sits in the scene rather than under the
			// persistent root.
			GameObject intro = Host.Build.Panel("Intro", null);
			Host.Build.Label("IntroTitle", intro.transform, "Football Runner");
			Animator animator = intro.AddComponent<Animator>();
			// A "Launch" event at 4 seconds, with null where the chest strip's animator passes the
			// state name "open".
			animator.AddEvent(null, 4f, "Launch");
			AppLauncher launcher = intro.AddComponent<AppLauncher>();
			launcher.dataVault = vault;
			// A bare controller that carries only a name and no states.
			launcher.fentetorAnimation = new RuntimeAnimatorController { name = "FentetorIntro" };
			AppLauncherSpeeder speeder = intro.AddComponent<AppLauncherSpeeder>();
			// Holding the intro speeds it up: pointer down calls Speedup(true) on the launcher and
			// pointer up calls Speedup(false); both events reach the speeder's fields by name.
			var down = new UnityEngine.Events.UnityEvent();
			Host.Build.Wire(down, launcher, "Speedup", true);
			var up = new UnityEngine.Events.UnityEvent();
			Host.Build.Wire(up, launcher, "Speedup", false);
			Host.Build.Set(speeder, "PointerDownAction", down);
			Host.Build.Set(speeder, "PointerUpAction", up);
		}

		/// <summary>The screens every scene shares: loading, messages, reconnect, subscription and purchase notices.</summary>
		static SharedUI SharedScreens(Transform parent, DataVault vault)
		{
			GameObject canvas = Host.Build.Panel("SharedUI", parent);
			// Order 100 draws the shared screens above every canvas with a lower sorting order,
			// such as the default 0.
			canvas.AddComponent<Canvas>().sortingOrder = 100;
			SharedUI ui = canvas.AddComponent<SharedUI>();
			Transform t = canvas.transform;

			// Every panel here starts inactive; SharedUI and the events below decide when each one
			// appears.
			ui.Loading = Host.Build.Panel("Loading", t, false);
			Host.Build.Label("LoadingText", ui.Loading.transform, "Loading...");

			ui.SelectControlSchemePanel = Host.Build.Panel("SelectControlSchemePanel", t, false);
			Host.Build.Label("SelectControlSchemeText", ui.SelectControlSchemePanel.transform, "How do you want to steer?");
			// Tilt and Tap differ only in the argument sent to the vault's SelectControlScheme:
			// true for Tilt, false for Tap.
			Host.Build.Button("Tilt", ui.SelectControlSchemePanel.transform, "Tilt", vault, "SelectControlScheme", true);
			Host.Build.Button("Tap", ui.SelectControlSchemePanel.transform, "Tap", vault, "SelectControlScheme", false);

			ui.UpdateAppPrompt = Host.Build.Panel("UpdateAppPrompt", t, false);
			Host.Build.Label("UpdateAppText", ui.UpdateAppPrompt.transform, "A new version of the game is available.");
			Host.Build.Button("UpdateApp", ui.UpdateAppPrompt.transform, "Update", ui, "DoUpdateApp");

			ui.Errorbox = Host.Build.Panel("Errorbox", t, false);
			// Starts empty; the label is kept on SharedUI so its text can be set at run time.
			ui.Errortext = Host.Build.Label("Errortext", ui.Errorbox.transform, "");
			Host.Build.Button("CloseError", ui.Errorbox.transform, "OK", ui, "HideError");

			ui.ReconnectPanel = Host.Build.Panel("ReconnectPanel", t, false);
			Host.Build.Label("ReconnectText", ui.ReconnectPanel.transform, "Connection lost.");
			Host.Build.Button("Reconnect", ui.ReconnectPanel.transform, "Reconnect", vault, "Reconnect");

			ui.RetryAPIPanel = Host.Build.Panel("RetryAPIPanel", t, false);
			Host.Build.Label("RetryText", ui.RetryAPIPanel.transform, "Something went wrong.");
			// The retry button first hides its own panel, then its second wired call runs
			// RetryLastAPI; RetryAPIEvent starts with no calls.
			Button retry = Host.Build.Button("Retry", ui.RetryAPIPanel.transform, "Retry", ui.RetryAPIPanel, "SetActive", false);
			Host.Build.Wire(retry.onClick, ui, "RetryLastAPI");
			ui.RetryAPIEvent = new UnityEngine.Events.UnityEvent();

			ui.PurchaseNotification = Host.Build.Panel("PurchaseNotification", t, false);
			// The pending and success tabs are children of PurchaseNotification, so its single OK
			// button hides both along with it.
			ui.PurchasePendingTab = Host.Build.Panel("PurchasePendingTab", ui.PurchaseNotification.transform, false);
			Host.Build.Label("PurchasePendingText", ui.PurchasePendingTab.transform, "Your purchase is being processed.");
			ui.PurchaseSuccessTab = Host.Build.Panel("PurchaseSuccessTab", ui.PurchaseNotification.transform, false);
			Host.Build.Label("PurchaseSuccessText", ui.PurchaseSuccessTab.transform, "Purchase successful!");
			Host.Build.Button("ClosePurchaseNotification", ui.PurchaseNotification.transform, "OK", ui.PurchaseNotification, "SetActive", false);

			ui.GetFBLinkReward = Host.Build.Panel("GetFBLinkReward", t, false);
			Host.Build.Label("FBLinkRewardText", ui.GetFBLinkReward.transform, "Link your Facebook account for free gems!");
			Host.Build.Button("LinkFacebookReward", ui.GetFBLinkReward.transform, "Link", ui, "GetLinkReward");
			Host.Build.Button("CloseFBLinkReward", ui.GetFBLinkReward.transform, "Later", ui, "ToggleGetFBLinkReward", false);

			// The subscribe panel is not stored on SharedUI, so only events reach it:
			// OnNewUserSubscribe shows it, OnFailedSubscription hides it, and its Subscribe button
			// hides it before calling ConfirmSubscription. OnConfirmSubscription starts with no
			// calls.
			GameObject subscribe = Host.Build.Panel("SubscribePanel", t, false);
			Host.Build.Label("SubscribeText", subscribe.transform, "Subscribe to join the tournament leaderboard.");
			Button yes = Host.Build.Button("ConfirmSubscription", subscribe.transform, "Subscribe", subscribe, "SetActive", false);
			Host.Build.Wire(yes.onClick, ui, "ConfirmSubscription");
			Host.Build.Button("CancelSubscription", subscribe.transform, "Not now", ui, "ToggleOffSubscription");
			ui.OnNewUserSubscribe = new UnityEngine.Events.UnityEvent();
			Host.Build.Wire(ui.OnNewUserSubscribe, subscribe, "SetActive", true);
			ui.OnFailedSubscription = new UnityEngine.Events.UnityEvent();
			Host.Build.Wire(ui.OnFailedSubscription, subscribe, "SetActive", false);
			ui.OnConfirmSubscription = new UnityEngine.Events.UnityEvent();

			GameObject nonUser = Host.Build.Panel("NonUserSubscribePanel", t, false);
			// The label itself is kept as OnNonUserSubscribeMessage so its text can be replaced;
			// the panel is shown only through OnNonUserSubscribe and hidden by its own OK button.
			ui.OnNonUserSubscribeMessage = Host.Build.Label("NonUserSubscribeText", nonUser.transform, "The game tournament leaderboard is only available to subscribers.");
			Host.Build.Button("CloseNonUserSubscribe", nonUser.transform, "OK", nonUser, "SetActive", false);
			ui.OnNonUserSubscribe = new UnityEngine.Events.UnityEvent();
			Host.Build.Wire(ui.OnNonUserSubscribe, nonUser, "SetActive", true);

			// The background and the preview camera both start inactive and are siblings, so
			// switching one on does not switch on the other.
			ui.Menu3DBackground = Host.Build.Obj("Menu3DBackground", t, false);
			ui.PreviewCamera = Host.Build.Add<Camera>("PreviewCamera", t, false);
			// The outfit, shoes and socks renderers are children of the dress model, which sits
			// under the background.
			ui.DressModel = Host.Build.Add<SkinnedMeshRenderer>("DressModel", ui.Menu3DBackground.transform);
			ui.OutfitRenderer = Host.Build.Add<SkinnedMeshRenderer>("Outfit", ui.DressModel.transform);
			ui.ShoeRenderer = Host.Build.Add<SkinnedMeshRenderer>("Shoes", ui.DressModel.transform);
			ui.SocksRenderer = Host.Build.Add<SkinnedMeshRenderer>("Socks", ui.DressModel.transform);
			// One hair object per item of the first equipment list, in list order, named from its
			// ID (the first one "Hair1001" when that type's value is 0) and given that item's
			// texture, so HairTransforms lines up index for index with that list.
			ui.HairTransforms = vault.EquipmentAssetListReference[0].EquipmentDataList.Select(d =>
			{
				SkinnedMeshRenderer hair = Host.Build.Add<SkinnedMeshRenderer>("Hair" + d.ItemID, ui.DressModel.transform);
				hair.material.mainTexture = d.EquipmentTexture;
				return hair.gameObject;
			}).ToList();
			return ui;
		}
	}
}
