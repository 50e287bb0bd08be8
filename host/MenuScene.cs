// Scene 2, Menu: the main menu (3D signs, counters, music), its panels (credits, help, settings,
// leaderboard, sharing), the account panel, the shops, vehicle selection and the exit prompt.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Variables;

namespace Host
{
	public static class MenuScene
	{
		/// <summary>
		/// Builds the whole Menu scene on one canvas. ShopPanels.Build must follow AccountPanel,
		/// because the lucky spin looks up the account manager as the canvas child named
		/// "AccountManager".
		/// </summary>
		public static void Build()
		{
			GameObject canvas = Host.Build.Panel("MenuCanvas", null);
			Transform c = canvas.transform;
			// The tag lets Camera.main find this camera.
			Host.Build.Add<Camera>("MainCamera").gameObject.tag = "MainCamera";
			Host.Build.Label("MenuTitle", c, "Main Menu");
			// This count label is updated by GemCounter, opens the gem shop when clicked, and is
			// also added to the gem shop's CurrencyCounters.
			Text gems = Host.Build.Label("GemCount", c, "0");
			gems.gameObject.AddComponent<GemCounter>();
			Host.Build.Label("HighScore", c, "0").gameObject.AddComponent<HiscoreUpdater>();
			Text version = Host.Build.Label("Version", c, "");
			version.gameObject.AddComponent<VersionControl>().version = version;
			// The menu uses the base AccountManager, where the Login scene uses
			// AccountManager_Login.
			AccountManager account = LoginScene.AccountPanel<AccountManager>(c);
			Button accountButton = Host.Build.Button("Account", c, "Account", account, "StartProcess");

			MenuManager menu = Host.Build.Add<MenuManager>("MenuManager", c);
			// GemShop has already set CurrencyCounters to a list holding its own label, so the ??=
			// on the next line keeps that list and the menu's count becomes its second entry.
			menu.inAppPurchaseManager = ShopPanels.Build(c);
			(menu.inAppPurchaseManager.CurrencyCounters ??= new List<Text>()).Add(gems);
			gems.gameObject.AddComponent<CashShopButtonOverride>().clickEvent = Event(menu, "Shop", null);
			menu.DirectBuy = Host.Build.Button("BuyGems", c, "+ Gems", menu, "Shop");
			// ScalingButtons is built from MenuButtons, one Animator per button in the same order:
			// buy gems, account, settings, terms.
			menu.MenuButtons = new List<Button> { menu.DirectBuy, accountButton, Host.Build.Button("Settings", c, "Settings", menu, "Setting"), Host.Build.Button("Terms", c, "Terms & Conditions", menu, "TnC") };
			menu.ScalingButtons = menu.MenuButtons.Select(b => b.gameObject.AddComponent<Animator>()).ToList();

			// The 3D menu: a sign for each action, and the player model whose freestyle clip plays its sound.
			menu.MenuObject = Host.Build.Add<Animator>("MainMenu3D");
			// Six signs, each a label given a BoxCollider and a ThreeDimensionalButton carrying
			// its MenuAction.
			foreach (var (name, action) in new[] { ("Shop", MenuAction.SHOP), ("Rankings", MenuAction.RANKINGS), ("Share", MenuAction.SHARE), ("Credits", MenuAction.CREDITS), ("Help", MenuAction.HELP), ("Quit", MenuAction.EXIT) })
			{
				GameObject sign = Host.Build.Label(name, menu.MenuObject.transform, name).gameObject;
				sign.AddComponent<BoxCollider>();
				sign.AddComponent<ThreeDimensionalButton>().menuAction = action;
			}
			Animator model = Host.Build.Add<Animator>("MenuPlayer", menu.MenuObject.transform);
			model.gameObject.AddComponent<MainMenuSFXController>();
			// The player model's animator gets a PlaySFX event at 1 second, on the object that
			// also holds MainMenuSFXController.
			model.AddEvent(null, 1f, "PlaySFX");
			MenuBGM bgm = Host.Build.Add<MenuBGM>("MenuBGM", c);
			bgm.BGM = bgm.gameObject.AddComponent<AudioSource>();
			bgm.BGM.clip = Host.Build.Clip("crowd");
			bgm.BGM.loop = true;
			// The crowd loop starts at volume 0.
			bgm.BGM.volume = 0;

			// Credits and Help are built with the menu, so their close buttons also call
			// ToggleMainMenuNoSound(true).
			menu.creditsManager = Slide("Credits", c, menu);
			Host.Build.Label("CreditsText", menu.creditsManager.MainPanel.transform, "League of Strikers, by Melrevex.");
			menu.helpManager = Slide("Help", c, menu);
			Host.Build.Label("HelpText", menu.helpManager.MainPanel.transform, "Steer past the defenders, jump the obstacles and collect coins.");
			// Settings is built without a menu, so closing it does not bring the menu back; its
			// music button, found by the name SettingsPanel gives it, gets a second call,
			// UpdateMute on the menu music, after ToggleMuteBGM.
			menu.settingsManager = SettingsPanel(c);
			Host.Build.Wire(menu.settingsManager.MainPanel.transform.Find("MusicToggle").GetComponent<Button>().onClick, bgm, "UpdateMute");
			// The account manager is passed so the leaderboard's join button can call its
			// MainMenuLeaderboardFlow.
			menu.leaderboardManager = Leaderboard(c, account);

			SocialManager social = Host.Build.Add<SocialManager>("SocialManager", c);
			// The share panel follows the same blocker-and-panel pattern; its close button passes
			// false to TogglePanel.
			social.UIBlocker = Host.Build.Panel("ShareBlocker", c, false);
			social.MainPanel = Host.Build.Panel("SharePanel", c, false);
			Transform share = social.MainPanel.transform;
			social.ClaimedText = Host.Build.Label("ClaimedText", share, "");
			Host.Build.Button("ShareForGems", share, "Share for a free gem", social, "ShareText");
			Host.Build.Button("ShareScreenshot", share, "Share a screenshot", social, "DoNativeShareScreenshot");
			Host.Build.Button("CloseShare", share, "Close", social, "TogglePanel", false);
			menu.socialManager = social;

			// Vehicle selection: Play hides the menu and brings the cars in; swipe the garage to change car.
			VehicleSelectionManager vehicles = Host.Build.Label("Garage", c, "Swipe to change car").gameObject.AddComponent<VehicleSelectionManager>();
			// The garage's 2D collider starts disabled.
			vehicles.gameObject.AddComponent<BoxCollider2D>().enabled = false;
			vehicles.menuBGM = bgm;
			vehicles.waitSelection = 0.5f;
			vehicles.vehicleSelectionButtons = Host.Build.Add<Animator>("VehicleButtons", c);
			Transform buttons = vehicles.vehicleSelectionButtons.transform;
			// One selection per CarType, in enum order: the car's animator under the garage and
			// its info animator under the vehicle buttons.
			vehicles.SelectionList = Enum.GetValues(typeof(CarType)).Cast<CarType>().Select(car => new VehicleSelectionManager.Selection
			{
				carType = car, animator = Host.Build.Add<Animator>(car.ToString(), vehicles.transform), infoPanel = Host.Build.Add<Animator>(car + "Info", buttons),
			}).ToList();
			// Go calls StartGame, and Back calls EndSelection and then ToggleMainMenu(true); both
			// start non-interactable.
			Button go = Host.Build.Button("StartGame", buttons, "Go!", vehicles, "StartGame");
			Button back = Host.Build.Button("BackToMenu", buttons, "Back", vehicles, "EndSelection");
			Host.Build.Wire(back.onClick, menu, "ToggleMainMenu", true);
			go.interactable = back.interactable = false;
			// The assignment yields the event it stores, so play is the Play label's
			// buttonDownEvent: pressing Play calls ToggleMainMenu(false) first and then
			// StartSelection.
			UnityEvent play = Host.Build.Label("Play", c, "Play").gameObject.AddComponent<MultiParameterButtonOverrider>().buttonDownEvent = Event(menu, "ToggleMainMenu", false);
			Host.Build.Wire(play, vehicles, "StartSelection");

			// The exit prompt hangs inactive under BackButtonExit, with Yes calling DoExit and No
			// calling DenyExit.
			BackButtonExit exit = Host.Build.Add<BackButtonExit>("BackButtonExit");
			exit.ExitCanvas = Host.Build.Panel("ExitPrompt", exit.transform, false);
			Host.Build.Label("ExitText", exit.ExitCanvas.transform, "Do you want to quit the game?");
			Host.Build.Button("ExitYes", exit.ExitCanvas.transform, "Yes", exit, "DoExit");
			Host.Build.Button("ExitNo", exit.ExitCanvas.transform, "No", exit, "DenyExit");

			SmoothLogoAnimation logo = Host.Build.Add<SmoothLogoAnimation>("SmoothLogo");
			logo.PreviewCamera = Host.Build.Add<Camera>("LogoCamera", logo.transform);
			logo.DressModel = Host.Build.Add<SkinnedMeshRenderer>("LogoPlayer", logo.transform);
			// The logo player is given five material slots.
			logo.DressModel.materials = Enumerable.Range(0, 5).Select(i => new Material((Shader)null)).ToArray();
		}

		/// <summary>The settings panel (SlideInPanelManager and SettingsManager on "SettingsManager"), as the Menu and Game scenes hold it.</summary>
		public static SlideInPanelManager SettingsPanel(Transform parent)
		{
			// Settings uses Slide with no menu, then adds SettingsManager to the same object, so
			// both components sit on "SettingsManager".
			SlideInPanelManager slide = Slide("Settings", parent, null);
			SettingsManager settings = slide.gameObject.AddComponent<SettingsManager>();
			Transform panel = slide.MainPanel.transform;
			// The three toggles keep their button's Image, next to the on and off sprites set
			// below; Controls keeps the button's child Text instead.
			settings.BGMButton = Host.Build.Button("MusicToggle", panel, "Music", settings, "ToggleMuteBGM").GetComponent<Image>();
			settings.SFXButton = Host.Build.Button("SoundToggle", panel, "Sound", settings, "ToggleMuteSFX").GetComponent<Image>();
			settings.VIBButton = Host.Build.Button("VibrationToggle", panel, "Vibration", settings, "ToggleVibrate").GetComponent<Image>();
			settings.ControlType = Host.Build.Button("ControlsToggle", panel, "Controls", settings, "ToggleControls").GetComponentInChildren<Text>();
			settings.UnsubscribeButton = Host.Build.Button("Unsubscribe", panel, "Unsubscribe", settings, "Unsubscribe").gameObject;
			// The unsubscribe button starts hidden.
			settings.UnsubscribeButton.SetActive(false);
			settings.BGM_ON = Host.Build.Sprite("music_on");
			settings.BGM_OFF = Host.Build.Sprite("music_off");
			settings.SFX_ON = Host.Build.Sprite("sound_on");
			settings.SFX_OFF = Host.Build.Sprite("sound_off");
			settings.VIB_ON = Host.Build.Sprite("vibration_on");
			settings.VIB_OFF = Host.Build.Sprite("vibration_off");
			return slide;
		}

		/// <summary>A panel that NAME's SlideInPanelManager opens; its close button brings the menu back when there is one.</summary>
		static SlideInPanelManager Slide(string name, Transform parent, MenuManager menu)
		{
			// The manager, blocker and panel are siblings under parent, named from name: "Help"
			// gives HelpManager, HelpBlocker, HelpPanel and a CloseHelp button inside the panel.
			SlideInPanelManager slide = Host.Build.Add<SlideInPanelManager>(name + "Manager", parent);
			slide.UIBlocker = Host.Build.Panel(name + "Blocker", parent, false);
			slide.MainPanel = Host.Build.Panel(name + "Panel", parent, false);
			Button close = Host.Build.Button("Close" + name, slide.MainPanel.transform, "Close", slide, "TogglePanel", false);
			// Only when a menu is given does closing also bring the menu back.
			if (menu != null) Host.Build.Wire(close.onClick, menu, "ToggleMainMenuNoSound", true);
			return slide;
		}

		public static LeaderboardManager Leaderboard(Transform parent, AccountManager account)
		{
			LeaderboardManager board = Host.Build.Add<LeaderboardManager>("LeaderboardManager", parent);
			board.UIBlocker = Host.Build.Panel("LeaderboardBlocker", parent, false);
			board.MainPanel = Host.Build.Panel("LeaderboardPanel", parent, false);
			Transform panel = board.MainPanel.transform;
			board.LeaderboardTitleText = Host.Build.Label("LeaderboardTitle", panel, "");
			// The player panel and the scroll view start active, sized 1000 by 100 and 1000 by
			// 600.
			board.PlayerPanel = Host.Build.Panel("PlayerPanel", panel, true, 1000, 100);
			board.scrollRect = Host.Build.Panel("LeaderboardScroll", panel, true, 1000, 600).AddComponent<ScrollRect>();
			board.Leaderboard = Host.Build.Panel("LeaderboardList", board.scrollRect.transform, true, 1000, 600);
			board.Leaderboard.AddComponent<VerticalLayoutGroup>();
			// The cast needs the list's transform to be a RectTransform.
			board.scrollRect.content = (RectTransform)board.Leaderboard.transform;
			// Every change of scroll position calls StreamNextPage.
			Host.Build.Wire(board.scrollRect.onValueChanged, board, "StreamNextPage");
			board.LeaderboardEntryPrefab = Row("LeaderboardEntry");
			board.PlayerEntryPrefab = Row("PlayerEntry");
			Host.Build.Button("PreviousPage", panel, "Previous", board, "Previous");
			Host.Build.Button("NextPage", panel, "Next", board, "Next");
			Host.Build.Button("CloseLeaderboard", panel, "Close", board, "TogglePanel", false);

			// The field holds the whole subscription notice, active from the start, rather than a
			// button; its Not now button deactivates it through a Popup.
			board.UploadScoreButton = Host.Build.Panel("SubscribeNotice", panel);
			Transform notice = board.UploadScoreButton.transform;
			ChangeSubscribeText price = notice.gameObject.AddComponent<ChangeSubscribeText>();
			price.price = Host.Build.Label("SubscribePrice", notice, "");
			price.msgType = 1;
			Host.Build.Button("UploadScore", notice, "Join the tournament", account, "MainMenuLeaderboardFlow");
			Host.Build.Button("CloseNotice", notice, "Not now", notice.gameObject.AddComponent<Popup>(), "Deactivate");
			return board;
		}

		/// <summary>A leaderboard row prefab: rank, name and score over alternating backgrounds.</summary>
		static GameObject Row(string name)
		{
			GameObject row = Engine.Prefab(name);
			// Each row gets a fixed preferred height of 100 in the list's vertical layout.
			row.AddComponent<LayoutElement>().preferredHeight = 100;
			EntryElementLeaderboard entry = row.AddComponent<EntryElementLeaderboard>();
			entry.Icon = Host.Build.Panel("Icon", row.transform, true, 80, 80).AddComponent<Image>();
			entry.Rank = Host.Build.Label("Rank", row.transform, "");
			entry.Name = Host.Build.Label("Player", row.transform, "");
			entry.Hiscore = Host.Build.Label("Score", row.transform, "");
			// Two background panels for alternating rows, both inactive.
			entry.PanelAlternatives = new List<GameObject> { Host.Build.Panel("RowLight", row.transform, false), Host.Build.Panel("RowDark", row.transform, false) };
			return row;
		}

		/// <summary>An event (a component's serialized UnityEvent) with one persistent call.</summary>
		static UnityEvent Event(UnityEngine.Object target, string method, object arg)
		{
			// Used where a component takes a ready-made event, such as CashShopButtonOverride and
			// the Play label.
			var e = new UnityEvent();
			Host.Build.Wire(e, target, method, arg);
			return e;
		}
	}
}
