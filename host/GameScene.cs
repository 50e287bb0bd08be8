// Scene 3, Game: the run. The player with its cameras and effects, the level's stages, obstacle sets,
// power-ups and stadium, the HUD and controls, the pre-run boosts, tutorial, pause, revive,
// game-over, gem shop, account and share panels.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Obstacle = Variables.ObstacleType;

namespace Host
{
	/// <summary>
	/// Build creates the whole Game scene in code. Each section wires objects made by earlier ones
	/// (control, powerUps, levels, score, gemShop), so the sections must keep this order.
	/// </summary>
	public static class GameScene
	{
		/// <summary>The animator controllers' exit-time transitions: that many seconds into a state (null: the first), the next one.</summary>
		static readonly List<(Animator animator, string from, float after, string to)> Exits = new List<(Animator, string, float, string)>();
		/// <summary>
		/// The player's animator, kept so the per-frame step can lift the body during the jump
		/// state.
		/// </summary>
		static Animator runner;

		/// <summary>The animator controllers, as far as the game relies on them: a trigger plays the state of its name, states
		/// with an exit time move on, and the jump clip lifts the runner off the road.</summary>
		static GameScene()
		{
			// This handler is static and stays subscribed across scenes, so it checks the scene
			// name and plays the trigger's state only during the game.
			Animator.TriggerSet += (animator, trigger) => { if (SceneManager.GetActiveScene().name == "Game") animator.Play(trigger); };
			Engine.BeforeFrame += () =>
			{
				// The implicit bool of a Unity object is false once it is destroyed, so entries
				// for animators that were torn down are dropped before they are read.
				Exits.RemoveAll(e => !e.animator);
				foreach (var e in Exits.ToList())
				{
					AnimatorStateInfo state = e.animator.GetCurrentAnimatorStateInfo(0);
					// normalizedTime is the fraction of the state's length, so the runner's entry
					// moves jump back to run once the clip is 60% through. Disabled animators are
					// left where they are.
					if (e.animator.isActiveAndEnabled && state.IsName(e.from) && state.normalizedTime >= e.after) e.animator.Play(e.to);
				}
				// The runner is lifted 3 units for the whole jump state and put back at the origin
				// in every other state.
				if (runner) runner.transform.localPosition = runner.GetCurrentAnimatorStateInfo(0).IsName("jump") ? Vector3.up * 3 : Vector3.zero;
			};
		}

		public static void Build()
		{
			DataVault vault = DataVault.instance;
			// The MainCamera tag is what Camera.main looks up.
			var camera = Host.Build.Add<Camera>("MainCamera");
			camera.tag = "MainCamera";
			GameObject canvas = Host.Build.Panel("GameCanvas", null);
			Transform ui = canvas.transform;

			// The world: stadium, trees, obstacle sets, power-ups and the stages that place them.
			EnvironmentManager environment = Host.Build.Add<EnvironmentManager>("Environment");
			// A single level entry; every stage uses this stadium, skybox and tree spacing.
			environment.LevelAssetsList = new List<EnvironmentManager.Level> { new EnvironmentManager.Level
			{
				LevelTerrainPrefab = Stadium(), Skybox = new Material(Shader.Find("Skybox/Procedural")), FogColor = Color.white,
				Offset = 30, RandomOffset = 5, randomTreeGap = new EnvironmentManager.RandomTreeGap { minValue = 40, maxValue = 80 },
			} };
			// Places 13 trees from z 150 to 1950, 150 apart, alternating sides: multiples of 300
			// go to x 30, the rest to x -30 (150 at -30, 300 at 30).
			for (int z = 150; z < 2100; z += 150)
				Host.Build.Obj("Tree", environment.transform).AddComponent<EnvironmentObject>().transform.localPosition = new Vector3(z % 300 == 0 ? 30 : -30, 0, z);

			GameObject twinkle = Engine.Prefab("Twinkle");
			// The twinkle prefab removes itself after one second; the chasers and the impaler
			// share it.
			twinkle.AddComponent<TimedDestroy>().DestroyTimer = 1f;
			ObstacleManager obstacles = Host.Build.Add<ObstacleManager>("ObstacleManager");
			obstacles.Tunnel = EndTunnel();
			// The list order is the level order used by the stages below, and the chaser code
			// depends on Chaser being at index 5. The numbers are count, width and height; for
			// example Cones is a row of 9 boxes, each 2 wide and 1.5 high.
			var sets = new List<ObstacleManager.ObstaclePrefab>
			{
				Set<Stone>("Rocks", Obstacle.STONE, "ObstacleStatic", "ObstacleSweeperStone", 1, 18, 2.5f),
				Set<TrafficCone>("Cones", Obstacle.STONEALT, "Cone", null, 9, 2, 1.5f),
				Set<OilSlick>("OilSlick", Obstacle.FUNNEL2, "ObstacleStatic", null, 1, 20, 0.2f),
				Set<FreshTar>("FreshTar", Obstacle.FUNNEL3, "ObstacleStatic", null, 1, 20, 0.2f),
				Set<Funnel>("Defenders", Obstacle.FUNNEL1, "ObstacleEnemy", "ObstacleSweeper", 5, 3, 2f),
				Set<ObstacleSet>("Chaser", Obstacle.ENEMYAI, "ObstacleEnemy", "ObstacleSweeper", 1, 12, 2f),
			};
			foreach (Funnel funnel in sets.Select(s => s.obstaclePrefab.GetComponent<Funnel>()).Where(f => f != null))
			{
				// Only sets with a Funnel component get the two override controllers; their
				// uniform list is left empty.
				funnel.randomAnimators = new List<AnimatorOverrideController> { new AnimatorOverrideController { name = "DefenderRed" }, new AnimatorOverrideController { name = "DefenderBlue" } };
				funnel.randomUniforms = new List<Funnel.EnemyTextureSet>();
			}
			// The chaser runs on its own body below the set's, which the set puts back and holds still.
			ObstacleSet chasers = sets[5].obstaclePrefab.GetComponent<ObstacleSet>();
			// Each chaser body is wrapped in a new kinematic Rigidbody under the original holder,
			// and the container then holds the wrappers instead of the bodies.
			chasers.ObstacleContainer = chasers.ObstacleContainer.Select(enemy =>
			{
				Rigidbody body = Host.Build.Add<Rigidbody>("Chaser", enemy.transform.parent);
				body.isKinematic = true;
				body.gameObject.AddComponent<Animator>();
				enemy.transform.SetParent(body.transform, false);
				// The inner body becomes non-kinematic so it can move by physics, with Y frozen so
				// it stays at road height.
				enemy.isKinematic = false;
				enemy.constraints = RigidbodyConstraints.FreezePositionY;
				EnemyAI chaser = enemy.gameObject.AddComponent<EnemyAI>();
				chaser.AttachedAnimator = enemy.GetComponent<Animator>();
				chaser.AttachedRigidbody = enemy;
				chaser.twinkle = twinkle;
				chaser.runspeedMultiplier = 1f;
				return body;
			}).ToList();

			PowerUpManager powerUps = Host.Build.Add<PowerUpManager>("PowerUpManager");
			// The power-ups are built in the order magnet, boost, bonus.
			powerUps.PowerupUISize = 150;
			// Each entry is (pickup name, type, tag). Every power-up has drop rate 1; boost lasts
			// 2 seconds and the others 5.
			powerUps.PowerUpList = new[] { ("MagnetPickup", Variables.PowerUpType.MAGNETIZE, "MagnetPower"), ("BoostPickup", Variables.PowerUpType.BOOST, "BoostDistance"), ("BonusPickup", Variables.PowerUpType.BONUS, "ScoreBonus") }
				.Select(p => new PowerUpManager.PowerUpPrefab { powerUpType = p.Item2, powerUpPrefab = PowerUpPrefab(p.Item1, p.Item2, p.Item3), dropRate = 1, duration = p.Item2 == Variables.PowerUpType.BOOST ? 2f : 5f }).ToList();

			// Level 1 has rocks; each next level brings its own obstacle, and from level 7 on they all come.
			LevelManager levels = Host.Build.Add<LevelManager>("LevelManager");
			// sets.Count + 1 gives seven stages. Stage i needs 1400 + 100i distance at speed 3 +
			// 0.1i: stage 2 needs 1600 at 3.2 and gets only Cones, while stage 6 gets all six
			// sets.
			levels.Stages = Enumerable.Range(0, sets.Count + 1).Select(i => new LevelManager.Stage
			{
				PowerUpStartCount = 3, ObstacleStartCount = 4, DistanceThreshold = 1400 + 100 * i, ReviveCost = 1,
				PowerUpGap = 250, ObstacleGap = 220, PowerUpStartPosition = 50, ObstacleStartPosition = 200, CarSpeed = 3f + 0.1f * i,
				ObstaclePrefabList = sets.Where((s, k) => k == i || i == sets.Count).ToList(),
			}).ToList();

			// The player: the runner's body carries the collider the obstacles switch on; the ball, magnet, impaler and effects go along.
			GameObject player = Host.Build.Obj("Player");
			ControlCenter control = player.AddComponent<ControlCenter>();
			control.AttachedRigidbody = player.AddComponent<Rigidbody>();
			// Gravity is off, so the player's height comes only from the runner's jump offset.
			control.AttachedRigidbody.useGravity = false;
			player.AddComponent<FollowCamera>().cameraFollowOffset = new Vector3(0, 4, -8);
			// The camera starts at the follow offset, so the first frame already matches where it
			// will be.
			camera.transform.position = new Vector3(0, 4, -8);
			// A 1x2x2 box tagged Player; with its centre raised by 1 the collider spans y 0 to 2,
			// from the feet up.
			GameObject body = Box("Runner", player.transform, Vector3.zero, new Vector3(1, 2, 2), "Player");
			body.GetComponent<BoxCollider>().center = Vector3.up;
			control.CarModel = body;
			control.playerAnimator = runner = body.AddComponent<Animator>();
			runner.Play("run");
			// Without this exit entry the runner would stay in jump and keep being held 3 units
			// up.
			Exits.Add((runner, "jump", 0.6f, "run"));
			body.AddComponent<PlayerAnimationEvents>().animator = runner;
			runner.AddEvent("kick", 0.05f, "ResetSpeed");
			control.PlayerMeshRenderer = Host.Build.Add<SkinnedMeshRenderer>("RunnerMesh", body.transform);
			control.OutfitRenderer = Host.Build.Add<SkinnedMeshRenderer>("RunnerOutfit", body.transform);
			control.SockRenderer = Host.Build.Add<SkinnedMeshRenderer>("RunnerSocks", body.transform);
			control.ShoeRenderer = Host.Build.Add<SkinnedMeshRenderer>("RunnerShoes", body.transform);
			// One hair renderer per entry of the first equipment list, each textured from that
			// entry's data and named by its item ID.
			Host.Build.Set(control, "HairRenderers", vault.EquipmentAssetListReference[0].EquipmentDataList.Select(d =>
			{
				SkinnedMeshRenderer hair = Host.Build.Add<SkinnedMeshRenderer>("RunnerHair" + d.ItemID, body.transform);
				hair.material.mainTexture = d.EquipmentTexture;
				return hair.gameObject;
			}).ToList());
			control.BallHolder = Host.Build.Obj("BallHolder", player.transform).transform;
			// The ball sits 1.5 units ahead of the player.
			control.BallHolder.localPosition = new Vector3(0, 0, 1.5f);
			control.PlayerFX = Host.Build.Obj("PlayerFX", player.transform).transform;
			control.FootballPrefab = Engine.Prefab("Football");
			control.FootballPrefab.AddComponent<Rigidbody>().isKinematic = true;
			control.FootballPrefab.AddComponent<Animator>();
			control.FootballShadow = Host.Build.Add<HorizontalTracker>("BallShadow");
			// A 50x6x60 trigger around the player, kept inactive until a magnet power-up turns it
			// on.
			control.Magnet = Box("Magnet", player.transform, Vector3.zero, new Vector3(50, 6, 60), "Untagged", true);
			control.Magnet.SetActive(false);
			Magnetizer magnetizer = control.Magnet.AddComponent<Magnetizer>();
			magnetizer.target = body.transform;
			magnetizer.playerAnimator = runner;
			GameObject impaler = Host.Build.Obj("Impaler", player.transform);
			control.ImpalerCollider = impaler.AddComponent<SphereCollider>();
			// A radius 4 trigger, disabled here until something switches it on.
			control.ImpalerCollider.radius = 4;
			control.ImpalerCollider.isTrigger = true;
			control.ImpalerCollider.enabled = false;
			Impaler impalerFX = impaler.AddComponent<Impaler>();
			impalerFX.twinkle = impalerFX.rockcrush = twinkle;
			impalerFX.forceStrength = 2000;
			// The shield, boost and bonus effects are created inactive.
			control.Shield = Host.Build.Obj("Shield", player.transform, false);
			control.BoostEffect = Host.Build.Obj("BoostEffect", player.transform, false);
			control.Bonus = Host.Build.Obj("BonusEffect", player.transform, false);
			control.steerAngle = 30;
			control.BoostMultiplier = 2;
			control.SteeringMultiplier = 0.4f;
			control.obstacleManager = obstacles;
			control.powerUpManager = powerUps;
			control.levelManager = levels;

			// The first run's hint on the road, shown once the tutorial pages are read.
			GameObject hints = Host.Build.Obj("FirstRunHints", null, false);
			// A 60-wide trigger across the road, 100 units from the start, tied to its own pause
			// panel with a "Got it" button that calls Resume.
			Tutorial jumpHint = Box("JumpHint", hints.transform, new Vector3(0, 1, 100), new Vector3(60, 10, 2), "Untagged", true).AddComponent<Tutorial>();
			jumpHint.TutorialPanel = Host.Build.Panel("JumpHintPanel", ui, false);
			Host.Build.Label("JumpHintText", jumpHint.TutorialPanel.transform, "Tap JUMP to leap over obstacles!");
			Host.Build.Button("GotIt", jumpHint.TutorialPanel.transform, "Got it", jumpHint, "Resume");

			// The HUD: score, distance bar, power-up bars, chosen boosts, coin pickups, pause and the controls.
			ScoreManager score = Host.Build.Add<ScoreManager>("ScoreManager");
			control.scoreManager = score;
			score.currentScore = Host.Build.Label("Score", ui, "0");
			score.UploadSuccessEvent = new UnityEngine.Events.UnityEvent();
			score.pickupManager = Host.Build.Add<CoinPickupUIManager>("CoinPickups", ui);
			score.pickupManager.target = Host.Build.Obj("CoinIcon", score.pickupManager.transform).transform;
			// The coin icon is placed 180 units below the pickup manager, as the target of the
			// coin pickup UI.
			score.pickupManager.target.localPosition = new Vector3(0, -180, 0);
			score.pickupManager.coinUIPrefab = Engine.Prefab("CoinUI");
			score.pickupManager.coinUIPrefab.AddComponent<CoinUI>();
			// The pause button calls TogglePauseGame with true, while the pause menu's Resume
			// below passes false.
			control.PauseButton = Host.Build.Button("Pause", ui, "II", control, "TogglePauseGame", true);
			// A 40 by 400 bar whose marker child shows the player's progress.
			control.DistanceIndicator = Host.Build.Panel("DistanceBar", ui, true, 40, 400).GetComponent<RectTransform>();
			control.DistanceIndicator.gameObject.AddComponent<Animator>();
			control.PlayerCurrentDistanceIndicator = Host.Build.Panel("DistanceMarker", control.DistanceIndicator, true, 40, 40).transform;
			control.DebugText = Host.Build.Label("DebugText", ui, "");
			RectTransform bars = Host.Build.Panel("PowerUpBars", ui, true, 0, 60).GetComponent<RectTransform>();
			// One bar per power-up type, each tied to the power-up manager and laid out inside the
			// shared bars panel.
			control.PowerUpUIList = new[] { Variables.PowerUpType.MAGNETIZE, Variables.PowerUpType.BOOST, Variables.PowerUpType.BONUS }.Select(type =>
			{
				PowerUpUI bar = Host.Build.Add<PowerUpUI>(type + "Bar", bars);
				bar.gameObject.AddComponent<LayoutElement>();
				bar.animator = bar.gameObject.AddComponent<Animator>();
				bar.remainder = Host.Build.Add<Image>(type + "BarFill", bar.transform);
				bar.powerUpType = type;
				bar.powerUpManager = powerUps;
				bar.powerUpUIPanel = bars;
				return new ControlCenter.PowerUpUIElement { powerUpUI = bar, powerUpType = type };
			}).ToList();
			control.ControlButtons = Host.Build.Panel("ControlButtons", ui);
			foreach (var (name, direction) in new[] { ("Left", MoveDirection.Left), ("Right", MoveDirection.Right) })
			{
				var arrow = Host.Build.Panel(name, control.ControlButtons.transform, true, 200, 200).AddComponent<HorizontalMovementButtonOverrider>();
				arrow.reference = control;
				arrow.direction = direction;
				// Both arrow buttons are set to tiltControl.
				arrow.tiltControl = true;
			}
			// The jump button is a plain panel whose component calls into the control centre.
			Host.Build.Panel("Jump", control.ControlButtons.transform, true, 200, 200).AddComponent<JumpButtonOverrider>().reference = control;

			control.LevelTransition = Host.Build.Panel("LevelTransition", ui);
			control.LevelTransition.AddComponent<LevelTransition>().LevelText = Host.Build.Label("LevelText", control.LevelTransition.transform, "");
			// An animation event 1.5 seconds in, given no state name, calls EndAnimation on the
			// transition.
			control.LevelTransition.AddComponent<Animator>().AddEvent(null, 1.5f, "EndAnimation");
			control.GoalUI = Host.Build.Panel("GoalUI", ui, false);
			Host.Build.Label("GoalText", control.GoalUI.transform, "GOAL!");
			Animator goalUI = control.GoalUI.AddComponent<Animator>();
			control.GoalUI.AddComponent<AnimationRandomizer>();
			goalUI.AddEvent("Show", 0.1f, "SelectRandomAnimation");
			// These two exit entries play Show as soon as the animator reports its first state,
			// then Done 1.5 seconds into Show. Show fires SelectRandomAnimation at 0.1 on the way.
			Exits.Add((goalUI, null, 0f, "Show"));
			Exits.Add((goalUI, "Show", 1.5f, "Done"));

			// The gem shop and the pre-run boosts: toggle with stock, buy when none, go, then tap to start.
			InAppPurchaseManager_InGame gemShop = Host.Build.Add<InAppPurchaseManager_InGame>("GemShop", ui);
			gemShop.UIBlocker = Host.Build.Panel("GemShopBlocker", ui, false);
			gemShop.MainPanel = Host.Build.Panel("GemShopPanel", ui, false);
			Host.Build.Label("GemShopText", gemShop.MainPanel.transform, "Not enough gems. Get more in the shop!");
			Host.Build.Button("CloseGemShop", gemShop.MainPanel.transform, "Close", gemShop, "TogglePanel", false);
			IAPPowerUpUIManager boosts = Host.Build.Add<IAPPowerUpUIManager>("PreRun", ui);
			boosts.IAPManager = gemShop;
			boosts.GoEvent = new UnityEngine.Events.UnityEvent();
			boosts.PurchasablePowerupsManagerReference = Host.Build.Add<PurchasablePowerupsManager>("BoostShop", ui);
			control.PurchasablePowerupsUI = Host.Build.Panel("PreRunUI", boosts.transform);
			control.startAnimator = control.PurchasablePowerupsUI.AddComponent<Animator>();
			control.NewSessionPowerups = Host.Build.Panel("BoostPanel", control.PurchasablePowerupsUI.transform);
			Host.Build.Label("BoostTitle", control.NewSessionPowerups.transform, "Pick your boosts");
			Text gems = Host.Build.Label("BoostGems", control.NewSessionPowerups.transform, "0");
			gems.gameObject.AddComponent<GemCounter>();
			// The same gem label serves both as the shop's currency counter and as the GemCounter
			// shown on the boost panel.
			gemShop.CurrencyCounters = new List<Text> { gems };
			boosts.Tabs = new List<IAPPowerUpUITab>();
			var buttons = new[] { ("HeadStart", "Head Start"), ("SafetyGear", "Safety Gear"), ("MagnetBoost", "Magnet Boost"), ("EnergyDrink", "Energy Drink") }.Select((b, i) =>
			{
				// The i-th button takes the i-th declared value of PurchasablePowerupType, so the
				// titles follow the enum's declaration order, and the enum needs at least four
				// values.
				var type = (Variables.PurchasablePowerupType)System.Enum.GetValues(typeof(Variables.PurchasablePowerupType)).GetValue(i);
				Button button = Host.Build.Button(b.Item1, control.NewSessionPowerups.transform, b.Item2);
				PurchasablePowerUpButton boost = button.gameObject.AddComponent<PurchasablePowerUpButton>();
				boost.multipleArguments = new MultipleArguments { purchasablePowerType = type, toggleImage = Host.Build.Label(b.Item1 + "On", button.transform, "ON", false).gameObject, counter = Host.Build.Label(b.Item1 + "Count", button.transform, "0") };
				// The click toggles that boost through the manager, passing the button's own
				// component as the argument.
				button.onClick.AddPersistentListener(boosts, "TogglePowerup", boost);
				GameObject tab = Host.Build.Panel(b.Item1 + "Tab", ui, false, 200, 60);
				Host.Build.Label(b.Item1 + "TabName", tab.transform, b.Item2);
				PowerUpCounter stock = tab.AddComponent<PowerUpCounter>();
				stock.purchaseType = type;
				stock.counter = Host.Build.Label(b.Item1 + "Stock", tab.transform, "0");
				// Each stock tab's count refreshes when Go fires.
				Host.Build.Wire(boosts.GoEvent, stock, "UpdateCounter");
				boosts.Tabs.Add(new IAPPowerUpUITab { type = type, tab = tab });
				return boost;
			}).ToArray();
			// The indexes follow the order of the titles array above.
			boosts.HeadstartButton = buttons[0];
			boosts.SafetyGearButton = buttons[1];
			boosts.MagnetBoostButton = buttons[2];
			boosts.EnergyDrinkButton = buttons[3];
			Host.Build.Button("Go", control.NewSessionPowerups.transform, "Go!", boosts, "Go");
			// The start flow: Go hides the boost panel and shows this button, which starts
			// inactive. Tapping it hides the whole pre-run UI and calls StartGame.
			GameObject tapToStart = Host.Build.Button("TapToStart", control.PurchasablePowerupsUI.transform, "Tap to start", control, "StartGame").gameObject;
			tapToStart.SetActive(false);
			Host.Build.Wire(tapToStart.GetComponent<Button>().onClick, control.PurchasablePowerupsUI, "SetActive", false);
			Host.Build.Wire(boosts.GoEvent, control.NewSessionPowerups, "SetActive", false);
			Host.Build.Wire(boosts.GoEvent, tapToStart, "SetActive", true);
			boosts.PurchasePanel = Host.Build.Panel("BoostPurchasePanel", control.PurchasablePowerupsUI.transform, false);
			boosts.purchasetext = Host.Build.Label("BoostPurchaseText", boosts.PurchasePanel.transform, "");
			boosts.purchasebutton = Host.Build.Button("BuyBoost", boosts.PurchasePanel.transform, "Buy");
			// Declining a purchase only hides the purchase panel; the boost choice stays open.
			Host.Build.Button("CancelBoostPurchase", boosts.PurchasePanel.transform, "No thanks", boosts.PurchasePanel, "SetActive", false);

			// The tutorial pages of a first run (the other control scheme's page is left out).
			TutorialManager tutorial = Host.Build.Add<TutorialManager>("Tutorial", ui);
			tutorial.TutorialPanel = Host.Build.Panel("TutorialPanel", tutorial.transform);
			tutorial.TapStartAnimator = hints;
			tutorial.DialogueHolder = Host.Build.Panel("TutorialPages", tutorial.TutorialPanel.transform).transform;
			// Five pages are created and only the first is visible at first; page 1 is the tilt
			// help and page 2 the tap help.
			GameObject[] pages = new[] { "Run down the pitch and score a goal at the end of each level.", "Tilt your phone to steer.", "Tap the arrows to steer.", "Tap JUMP to leap over obstacles.", "Grab coins and power-ups on the way!" }
				.Select((text, i) => Host.Build.Label("TutorialPage" + i, tutorial.DialogueHolder, text, i == 0).gameObject).ToArray();
			tutorial.TiltHelpList = new List<GameObject> { pages[1] };
			tutorial.TapHelpList = new List<GameObject> { pages[2] };
			tutorial.LeftButton = Host.Build.Button("TutorialBack", tutorial.TutorialPanel.transform, "Back", tutorial, "Previous").gameObject;
			tutorial.RightButton = Host.Build.Button("TutorialNext", tutorial.TutorialPanel.transform, "Next", tutorial, "Next").gameObject;

			// Pause, revive, resume and game over.
			control.PauseUI = Host.Build.Panel("PauseMenu", ui, false);
			Host.Build.Label("PausedText", control.PauseUI.transform, "Paused");
			Host.Build.Button("ResumeGame", control.PauseUI.transform, "Resume", control, "TogglePauseGame", false);
			Host.Build.Button("RestartRun", control.PauseUI.transform, "Restart", control, "DoRestart");
			// Both pause-menu exits pass "Menu" to LoadScene.
			Host.Build.Button("QuitToMenu", control.PauseUI.transform, "Main menu", control, "LoadScene", "Menu");
			// The settings panel is the same one the menu scene builds, and the control centre
			// keeps its SettingsManager.
			SlideInPanelManager settings = MenuScene.SettingsPanel(ui);
			control.settingsManager = settings.GetComponent<SettingsManager>();
			Host.Build.Button("Settings", control.PauseUI.transform, "Settings", settings, "TogglePanel", true);
			control.ResumePanel = Host.Build.Panel("ResumePanel", ui, false);
			Host.Build.Label("ResumeText", control.ResumePanel.transform, "Ready?");
			// The resume panel's Go! button calls DoRevive.
			Host.Build.Button("ResumeRun", control.ResumePanel.transform, "Go!", control, "DoRevive");

			ReviveManager revive = Host.Build.Add<ReviveManager>("ReviveManager", ui);
			control.reviveManager = revive;
			revive.UIBlocker = Host.Build.Panel("ReviveBlocker", ui, false);
			revive.RevivePanel = Host.Build.Panel("RevivePanel", ui, false);
			Host.Build.Label("ReviveText", revive.RevivePanel.transform, "You crashed! Revive for gems:");
			revive.ReviveCostCounters = new List<Text> { Host.Build.Label("ReviveCost", revive.RevivePanel.transform, "0") };
			Host.Build.Label("GemsLeftText", revive.RevivePanel.transform, "Your gems:");
			revive.GemRemaining = Host.Build.Label("GemRemaining", revive.RevivePanel.transform, "0");
			// The revive button calls the gem shop's Revive, while "No thanks" calls the revive
			// manager's GameOver.
			Host.Build.Button("Revive", revive.RevivePanel.transform, "Revive", gemShop, "Revive");
			Host.Build.Button("NoThanks", revive.RevivePanel.transform, "No thanks", revive, "GameOver");
			revive.GameOverPanel = Host.Build.Panel("GameOverPanel", ui, false);
			Transform over = revive.GameOverPanel.transform;
			Host.Build.Label("GameOverText", over, "Game over");
			score.ScoreTextReference = new List<Text> { Host.Build.Label("FinalScore", over, "0") };
			score.HiScoreUITextReference = new List<Text> { Host.Build.Label("HighScoreText", over, "High score") };
			score.HiScoreTextReference = new List<Text> { Host.Build.Label("HighScore", over, "0") };

			AccountManager_Ingame account = LoginScene.AccountPanel<AccountManager_Ingame>(ui);
			account.GameOverEvent = new UnityEngine.Events.UnityEvent();
			// On GameOverEvent the listeners are wired to hide the revive panel, show the
			// game-over panel, end the level and refresh the score texts, in that order.
			Host.Build.Wire(account.GameOverEvent, revive.RevivePanel, "SetActive", false);
			Host.Build.Wire(account.GameOverEvent, revive.GameOverPanel, "SetActive", true);
			Host.Build.Wire(account.GameOverEvent, score, "EndLevel");
			Host.Build.Wire(account.GameOverEvent, score, "UpdateScoreUI");
			// The upload button's own child text is what the account manager updates.
			account.UploadScoreButton = Host.Build.Button("UploadScore", over, "Upload score", score, "SendScoreSecure");
			account.UploadScoreText = account.UploadScoreButton.GetComponentInChildren<Text>();
			MenuScene.Leaderboard(ui, account);

			// Sharing the score's screenshot to Facebook.
			SocialManager_Ingame social = Host.Build.Add<SocialManager_Ingame>("SocialManager", ui);
			social.scoreManager = score;
			social.UIBlocker = Host.Build.Panel("ShareBlocker", ui, false);
			social.MainPanel = Host.Build.Panel("SharePanel", ui, false);
			Transform share = social.MainPanel.transform;
			social.ClaimedText = Host.Build.Label("ClaimedText", share, "");
			social.PlayerScoreText = Host.Build.Label("ShareScoreText", share, "0");
			// The share panel's score text is added to the score texts, so the final score is
			// written there as well.
			score.ScoreTextReference.Add(social.PlayerScoreText);
			social.CaptionsTab = Host.Build.Panel("CaptionsTab", share);
			social.playerCaption = Host.Build.Input("Caption", social.CaptionsTab.transform);
			Host.Build.Button("ShareScreenshot", social.CaptionsTab.transform, "Share to Facebook", social, "ShareScreenshotToFacebook");
			social.ScreenshotTab = Host.Build.Panel("ScreenshotTab", share, false);
			social.ScreenshotBackground = Host.Build.Panel("ScreenshotBackground", share, false);
			social.FakeSnapshotAnimation = Host.Build.Panel("SnapshotFlash", share, false);
			social.FakeSnapshotAnimation.AddComponent<Animator>();
			Host.Build.Button("CloseShare", share, "Close", social, "TogglePanel", false);
			// The game-over panel offers share, replay and menu; replay and menu call the same
			// methods as the pause menu.
			Host.Build.Button("ShareScore", over, "Share", social, "TogglePanel", true);
			Host.Build.Button("PlayAgain", over, "Play again", control, "DoRestart");
			Host.Build.Button("BackToMenu", over, "Main menu", control, "LoadScene", "Menu");
		}

		static GameObject Box(string name, Transform parent, Vector3 at, Vector3 size, string tag, bool trigger = false)
		{
			// Box places a named child at a local position and passes it to Collide.
			GameObject g = Host.Build.Obj(name, parent);
			g.transform.localPosition = at;
			return Collide(g, size, tag, trigger);
		}

		static GameObject Collide(GameObject g, Vector3 size, string tag, bool trigger)
		{
			// Sets the tag, adds a box collider of the given size with the trigger flag, and
			// returns the same object.
			g.tag = tag;
			BoxCollider box = g.AddComponent<BoxCollider>();
			box.size = size;
			box.isTrigger = trigger;
			return g;
		}

		/// <summary>An obstacle set: its bodies, each under a holder in a row across the road (kinematic, animated, solid with the tag the
		/// player's crash switches on, a sweeper trigger the impaler knocks away), and a row of coins before them.</summary>
		static ObstacleManager.ObstaclePrefab Set<T>(string name, Obstacle type, string tag, string sweeper, int count, float width, float height) where T : ObstacleSet
		{
			// Each call creates its own prefab, so the sets share no objects apart from those made
			// inside here.
			GameObject prefab = Engine.Prefab(name);
			T set = prefab.AddComponent<T>();
			set.obstacleType = type;
			set.ObstacleContainer = Enumerable.Range(0, count).Select(i =>
			{
				Transform holder = Host.Build.Obj(name + "Holder" + i, prefab.transform).transform;
				// Bodies are centred across the road with 1 unit between them. For Cones, with 9
				// bodies 2 wide, x runs from (0 - 4) * 3 = -12 to 12; y = height / 2 rests each
				// box on the road.
				holder.localPosition = new Vector3((i - (count - 1) / 2f) * (width + 1), height / 2, 0);
				// Defender and chaser bodies are all named "Enemy"; the others take the set's name
				// plus their index.
				GameObject body = Box(type == Obstacle.FUNNEL1 || type == Obstacle.ENEMYAI ? "Enemy" : name + i, holder, Vector3.zero, new Vector3(width, height, 3), tag);
				body.AddComponent<Animator>();
				Host.Build.Add<SkinnedMeshRenderer>("Mesh", body.transform);
				Host.Build.Add<ParticleSystem>("Dust", body.transform);
				// The sweeper is a trigger of the same size as the body, with its own tag.
				if (sweeper != null) Box("Sweeper", body.transform, Vector3.zero, new Vector3(width, height, 3), sweeper, true);
				Rigidbody rigidbody = body.AddComponent<Rigidbody>();
				rigidbody.isKinematic = true;
				return rigidbody;
			}).ToList();
			GameObject shadow = Engine.Prefab("CoinShadow");
			Transform coins = Host.Build.Obj("Coins", prefab.transform).transform;
			// The coins sit 60 units before the obstacles and 1 unit up, as seven triggers from x
			// -9 to 9, 3 apart.
			coins.localPosition = new Vector3(0, 1, -60);
			for (int i = -3; i <= 3; i++)
			{
				CoinTrigger coin = Box("Coin", coins, new Vector3(3 * i, 0, 0), new Vector3(2, 1.5f, 5), "Coin", true).AddComponent<CoinTrigger>();
				coin.CoinShadowPrefab = shadow;
				coin.scoreBonus = Host.Build.Add<ParticleSystem>("Sparkle", coin.transform);
				coin.scoreBonus.gameObject.AddComponent<ParticleRenderer>();
			}
			// Every set has exactly this one fixed coin row and no random coin containers.
			set.CoinContainers = new List<Transform> { coins };
			set.RandomCoinContainers = new List<Transform>();
			return new ObstacleManager.ObstaclePrefab { obstacleType = type, obstaclePrefab = prefab, dropRate = 1 };
		}

		static GameObject PowerUpPrefab(string name, Variables.PowerUpType type, string tag)
		{
			// A 4x4x5 trigger tagged with the power-up's own tag.
			GameObject prefab = Collide(Engine.Prefab(name), new Vector3(4, 4, 5), tag, true);
			prefab.AddComponent<PowerUp>().powerUpType = type;
			return prefab;
		}

		/// <summary>Three stretches of pitch with road and crowd, each leapfrogging ahead once passed.</summary>
		static GameObject Stadium()
		{
			GameObject prefab = Engine.Prefab("Stadium");
			GameObject road = Engine.Prefab("RoadSegment");
			road.AddComponent<MeshRenderer>();
			for (int i = 0; i < 3; i++)
			{
				GameObject pitch = Host.Build.Obj("Pitch" + i, prefab.transform);
				// Three pitch sections at z 0, 486 and 972; each gets its own road from the shared
				// segment prefab and a crowd animator.
				pitch.transform.localPosition = new Vector3(0, 0, 486 * i);
				pitch.AddComponent<TerrainObject>();
				pitch.AddComponent<Road>().RoadPrefab = road;
				Host.Build.Add<Animator>("Crowd", pitch.transform);
			}
			return prefab;
		}

		/// <summary>The tunnel at the level's end: the finish line, the goal whose scoring clip kicks the ball in, and its fireworks.</summary>
		static GameObject EndTunnel()
		{
			GameObject prefab = Engine.Prefab("EndTunnel");
			// The mouth trigger is 20 units before the finish line, and both span 60 by 10.
			Box("TunnelMouth", prefab.transform, new Vector3(0, 5, -20), new Vector3(60, 10, 4), "Untagged", true).AddComponent<Tunnel>();
			Box("FinishLine", prefab.transform, new Vector3(0, 5, 0), new Vector3(60, 10, 4), "Finish", true);
			Goal goal = Host.Build.Add<Goal>("Goal", prefab.transform);
			goal.Goalscoring = goal.gameObject.AddComponent<Animator>();
			// The scoring event fires 0.3 seconds into the goal's scoring state and calls
			// DoScoringAnimation.
			goal.Goalscoring.AddEvent("scoring", 0.3f, "DoScoringAnimation");
			goal.GoalTransform = Host.Build.Obj("GoalMouth", goal.transform).transform;
			// The goal mouth is 120 units past the finish line, and the ball is kicked toward it
			// with strength 60.
			goal.GoalTransform.localPosition = new Vector3(0, 1, 120);
			goal.Fireworks = Host.Build.Obj("Fireworks", goal.transform, false);
			goal.Fireworks.AddComponent<ParticleSystem>();
			goal.Offset = new Vector3(0, 2, -6);
			goal.KickStrength = 60;
			return prefab;
		}
	}
}
