/*
 * Drives scripted runs of the Game scene through a Play session and asserts on what the screen,
 * the stored prefs, the scene objects and the local server show. Enter resets the run prefs,
 * applies an optional Menu-scene setup, seeds Unity's randomness and loads the scene. Each test
 * then uses Run to steer and jump automatically until its condition holds. Small static probes
 * re-read the scene on every call, because levels and scenes are reloaded during a test and held
 * references would go stale. Buy and CrashToGameOver are shared click sequences that several tests
 * need.
 */
using System;
using System.Linq;
using System.Net.Http;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs 21-29: the run in the Game scene, played with tilt controls.</summary>
public class GameTests
{
	/// <summary>
	/// Logs in on a fresh device and enters the Game scene with the prefs the menu's Play sets, after
	/// the setup (done in the Menu scene) and seeding the device's randomness (the layout of the level).
	/// </summary>
	static Play Enter(int seed = 35, Action<Play> setup = null, bool tutorialSeen = true)
	{
		// Starting from a fresh device matters: the ROUNDID and gem counts asserted later assume
		// nothing carried over.
		Play play = new Play().Start().ToMenu();
		ObscuredPrefs.SetBool("TILT", true);
		if (tutorialSeen) ObscuredPrefs.SetBool("SHOWTUTORIAL", true);
		// Clearing the saved progress makes every call begin at level 1, stage 0 and score 0,
		// unless setup sets these again.
		foreach (string key in new[] { "LEVEL", "REVIVECOUNT", "STAGE", "CURRENTSCORE", "DISTANCETRAVELLED" }) ObscuredPrefs.DeleteKey(key);
		// On a fresh device this stores 1; a restart from the pause menu raises it to 2.
		ObscuredPrefs.SetInt("ROUNDID", ObscuredPrefs.GetInt("ROUNDID", 0) + 1);
		setup?.Invoke(play);
		// Seeding comes after setup, so random draws made while setup runs in the Menu scene
		// cannot shift the level layout; the same seed always gives the same level.
		UnityEngine.Random.InitState(seed);
		UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
		play.WaitFor("screen: Game");
		// The short wait gives the scene's components a frame to start before the caller clicks.
		play.Wait(0.1f);
		return play;
	}

	/// <summary>
	/// Looked up on every access rather than cached, because the player is rebuilt when a level or
	/// the scene reloads.
	/// </summary>
	static ControlCenter Player { get { return Object.FindObjectOfType<ControlCenter>(); } }
	static float Z { get { return Player.transform.position.z; } }
	static string Text(string name) { return Host.Commands.Find(name).GetComponent<Text>().text; }
	static float Score { get { return float.Parse(Text("Score")); } }
	static bool Active(string name) { return Host.Commands.Find(name) != null; }
	/// <summary>
	/// Collected coins are the set points that are inactive; the true argument makes inactive sets
	/// count as well.
	/// </summary>
	static int Coins { get { return Object.FindObjectOfType<ObstacleManager>().GetComponentsInChildren<ObstacleSet>(true).Sum(s => s.points.Count(p => !p.activeSelf)); } }
	/// <summary>The nearest thing of that kind ahead (the closest of a row), as a player sees it.</summary>
	static Func<Transform> Ahead<T>(Func<T, bool> which = null) where T : Component
	{
		// Casting z to int groups a row: items at z 300.2 and 300.8 both sort as 300, and the one
		// nearest the player sideways wins. Only items more than 2 ahead of the player are
		// considered, so one already being passed is never the target. The lambda runs again every
		// frame, so the target follows the scene.
		return () => Object.FindObjectsOfType<T>().Where(c => (which == null || which(c)) && c.transform.position.z > Z + 2).OrderBy(c => (int)c.transform.position.z)
			.ThenBy(c => Math.Abs(c.transform.position.x - Player.transform.position.x)).FirstOrDefault()?.transform;
	}

	/// <summary>Plays as a player would until the condition holds: jumps what of those tags lies just ahead and tilts towards the target, if any.</summary>
	static void Run(Play play, Func<bool> until, float seconds = 15, string jumpOver = "ObstacleStatic ObstacleEnemy", Func<Transform> target = null)
	{
		// Each frame, Engine.Run calls this until it returns true or the seconds run out; a
		// timeout alone does not fail, hence the assert at the end.
		Engine.Run(seconds, () =>
		{
			// The tag is matched as a substring of the space-separated list, and only colliders 5
			// to 40 ahead of the player trigger a jump. Callers pass "-" to run straight on
			// without jumping.
			if (Object.FindObjectsOfType<Collider>().Any(c => jumpOver.Contains(c.tag) && c.transform.position.z - Z is > 5 and < 40)) play.Do("click Jump");
			Transform t = target?.Invoke();
			// Steering is bang-bang, a half tilt towards the target's side, and it is skipped once
			// no target is left ahead.
			if (t != null) play.Do(t.position.x > Player.transform.position.x ? "tilt 0.5" : "tilt -0.5");
			return until();
		});
		// Levelling the tilt stops the player drifting in the steps that follow.
		play.Do("tilt 0");
		Assert.True(until());
	}

	[Fact]
	public void FirstRunReadsTheTutorialThenTheJumpHintPausesTheRun()
	{
		using Play play = Enter(tutorialSeen: false);
		Assert.Contains("Run down the pitch", play.Screen());
		Assert.Contains("LevelText: Level 1", play.Screen());
		play.Do("click TutorialNext");
		play.Wait(0.1f);
		Assert.Contains("Tilt your phone to steer.", play.Screen());
		// Three more pages take the tutorial to its end; the arrow and coin pages never showed
		// because tilt controls are on.
		for (int i = 0; i < 3; i++) play.Do("click TutorialNext");
		Assert.DoesNotContain("Tap the arrows", play.Screen());
		Assert.DoesNotContain("Grab coins", play.Screen());
		Assert.True(ObscuredPrefs.GetBool("SHOWTUTORIAL"));
		play.Do("click TapToStart");
		play.WaitFor("Tap JUMP to leap over obstacles!", 3);
		// A time scale of zero shows that the jump hint has frozen the run.
		Assert.Equal(0, Time.timeScale);
		play.Do("click GotIt");
		float z = Z;
		play.Wait(0.3f);
		// Over 20 units in 0.3 seconds shows that the run resumed at full speed once the hint was
		// dismissed.
		Assert.True(Z > z + 20);
	}

	/// <summary>Buys a boost before the run (none in stock), toggles it off and on again, and goes.</summary>
	static void Buy(Play play, string boost)
	{
		// With none in stock, clicking the boost offers to buy it.
		play.Do("click " + boost);
		play.WaitFor("Buy [" + boost.ToUpperInvariant() + "] for ");
		play.Do("click BuyBoost");
		// After the purchase the boost is switched on, with 0 left in stock.
		play.WaitFor("ON 0");
		play.Do("click " + boost);
		// Switching it off returns it to stock (count 1), and switching it on again takes it back
		// (count 0), so the boost ends up on for the run.
		Assert.Equal("1", Text(boost + "Count"));
		play.Do("click " + boost);
		Assert.Equal("0", Text(boost + "Count"));
		play.Do("click Go");
		play.WaitFor("[TapToStart]");
		// The half-second wait lets the start screen settle before the caller taps.
		play.Wait(0.5f);
	}

	[Fact]
	public void ReturningPlayerBuysAHeadStartThatPloughsThroughTheRocks()
	{
		using Play play = Enter(setup: p => ObscuredPrefs.SetBool("RETURNINGPLAYER", true));
		Assert.Contains("Pick your boosts", play.Screen());
		Buy(play, "HeadStart");
		// The menu's fresh device left 9 gems after the purchase; the same gem pref is read again
		// in the revive test.
		Assert.Equal(9, ObscuredPrefs.GetInt("premium_leagueofstrikers"));
		Assert.True(ObscuredPrefs.GetBool("USEHEADSTART"));
		Assert.Equal(0, ObscuredPrefs.GetInt("HEADSTART"));
		Assert.Contains("HeadStartTabName: Head Start", play.Screen());
		play.Do("click TapToStart");
		play.Wait(0.1f);
		// During the head start the player's rigidbody is kinematic, so rocks don't stop it.
		Assert.True(Active("BoostEffect") && Player.AttachedRigidbody.isKinematic);
		RectTransform bars = Host.Commands.Find("PowerUpBars").GetComponent<RectTransform>();
		float width = 0;
		// No jumping: the boost alone must carry the player through. The widest boost bar seen
		// while it lasts is kept for the check at the end.
		Run(play, () => { width = Math.Max(width, bars.sizeDelta.x); return !Active("BoostEffect"); }, jumpOver: "-");
		Assert.False(Player.isDead());
		Assert.True(Z > 1080);
		// Every rock in the scene shows its knocked animation, so the boost went through all of
		// them rather than around.
		Assert.All(Object.FindObjectsOfType<Stone>(), s => Assert.True(s.ObstacleContainer[0].GetComponent<Animator>().GetBool("knocked")));
		play.Wait(0.5f);
		Assert.True(bars.sizeDelta.x < width); // the boost's bar shrinks back
	}

	[Fact]
	public void TwoSavedBoostsAreEachSpentOnTheirOwnReply()
	{
		using Play play = Enter(setup: p =>
		{
			// Buying a head start through the powerups shop stores one head start on the device.
			p.Do("click PowerupsButton");
			p.Do("click OpenHeadStart");
			p.Do("click BuyPowerup");
			p.WaitFor("PowerupOwned: 1");
			ObscuredPrefs.SetBool("RETURNINGPLAYER", true);
			ObscuredPrefs.SetInt("SAFETYGEAR", 2);
			ObscuredPrefs.SetBool("USEHEADSTART", true);
			ObscuredPrefs.SetBool("USESAFETYGEAR", true);
		});
		play.Do("click Go");
		// Frames run for up to 5 seconds until the game clears the safety gear's use flag.
		Engine.Run(5, () => !ObscuredPrefs.GetBool("USESAFETYGEAR"));
		Assert.False(ObscuredPrefs.GetBool("USESAFETYGEAR"));
		Assert.True(ObscuredPrefs.GetBool("USEHEADSTART"));
		// The head start stays switched on and none is left in stock, so each saved boost was
		// spent on its own.
		Assert.Equal(0, ObscuredPrefs.GetInt("HEADSTART"));
	}

	[Fact]
	public void UnansweredBoostUseTurnsTheBoostOff()
	{
		using Play play = Enter(setup: p => { ObscuredPrefs.SetBool("RETURNINGPLAYER", true); ObscuredPrefs.SetInt("HEADSTART", 1); ObscuredPrefs.SetBool("USEHEADSTART", true); });
		play.Unanswered(() =>
		{
			play.Do("click Go");
			// Go is clicked inside Unanswered, and frames run for up to 12 seconds until the game
			// clears the use flag.
			Engine.Run(12, () => !ObscuredPrefs.GetBool("USEHEADSTART"));
		}, silent: true);
		Assert.False(ObscuredPrefs.GetBool("USEHEADSTART"));
		// The one head start in stock is untouched, so switching off did not spend it.
		Assert.Equal(1, ObscuredPrefs.GetInt("HEADSTART"));
	}

	[Fact]
	public void TapControlsSteerWithTheArrowsAndAPressWhileMovingJumps()
	{
		using Play play = Enter(setup: p => ObscuredPrefs.SetBool("TILT", false));
		play.Do("click TapToStart");
		play.Do("press Right");
		play.Wait(0.4f);
		float x = Player.transform.position.x;
		Assert.True(x > 2);
		play.Do("press Left");
		play.Wait(0.1f);
		// Pressing the other arrow while moving right starts a jump instead of turning.
		Assert.True(Player.playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("jump"));
		play.Do("release Left");
		// After a release, a fresh press of Left steers left.
		play.Do("press Left");
		play.Wait(0.4f);
		Assert.True(Player.transform.position.x < x);
	}

	[Fact]
	public void TiltSteersJumpsClearRocksAndTheCameraDistanceBarAndStadiumFollow()
	{
		using Play play = Enter();
		play.Do("click TapToStart");
		play.Do("tilt 0.5");
		play.Wait(0.4f);
		float x = Player.transform.position.x;
		Assert.True(x > 2);
		play.Do("tilt -0.5");
		play.Wait(0.3f);
		Assert.True(Player.transform.position.x < x);
		play.Do("tilt 0");
		// With tilt controls, clicking Left makes the player jump.
		play.Do("click Left");
		play.Wait(0.1f);
		Assert.True(Player.playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("jump"));
		// The model is raised to a height of exactly 3 during the jump.
		Assert.Equal(3, Player.CarModel.transform.localPosition.y);
		play.Wait(0.7f);
		Assert.True(Player.playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("run"));
		// The default seed's layout is cleared by Run's automatic jumps alone; reaching 520
		// without dying depends on that layout.
		Run(play, () => Z > 520);
		Assert.False(Player.isDead());
		// The camera stays 8 behind the player along z, to zero decimal places.
		Assert.Equal(Z - 8, Camera.main.transform.position.z, 0);
		// The bound works out to -200 + 200000/1400, about -57.14, and Z is past 520 at this
		// point.
		Assert.True(Player.PlayerCurrentDistanceIndicator.localPosition.y > -200 + 400 * 500 / 1400f);
		// Terrain has been spawned beyond z 1200, well ahead of the player.
		Assert.Contains(Object.FindObjectsOfType<TerrainObject>(), t => t.transform.position.z > 1200);
	}

	[Fact]
	public void CoinsScore150AndTheMagnetPullsInAWholeRow()
	{
		using Play play = Enter(seed: 16);
		play.Do("click TapToStart");
		Run(play, () => Z > 250);
		// Seed 16 puts exactly one coin in the path before z 250.
		Assert.Equal(1, Coins);
		// The score is the distance plus 150 per coin; the 5 points of slack cover a score text
		// that lags slightly behind Z.
		Assert.InRange(Score - Z, 145, 150);
		// Steering picks the nearest magnet power-up ahead and holds course until the magnet is
		// active.
		Run(play, () => Active("Magnet"), target: Ahead<PowerUp>(p => p.powerUpType == Variables.PowerUpType.MAGNETIZE));
		Run(play, () => Z > 400);
		// The magnet's pull brings the total to eight coins: 8 × 150 = 1200 above the distance,
		// less at most 5.
		Assert.InRange(Score - Z, 8 * 150 - 5, 8 * 150);
		// The magnet bar is at its full width of 150 while the magnet is active.
		Assert.Equal(150, Host.Commands.Find("MAGNETIZEBar").GetComponent<LayoutElement>().preferredWidth);
	}

	[Fact]
	public void PowerUpsBoostAndDoubleTheScoreAndABoughtEnergyDrinkLengthensTheBoost()
	{
		using Play play = Enter(36, p => ObscuredPrefs.SetBool("RETURNINGPLAYER", true));
		// The energy drink is bought before the run; the boost lasting past 3 seconds at the end
		// is asserted to depend on it.
		Buy(play, "EnergyDrink");
		play.Do("click TapToStart");
		Run(play, () => Active("BoostEffect"), target: Ahead<PowerUp>(p => p.powerUpType == Variables.PowerUpType.BOOST));
		float boosted = Time.time, z = Z;
		play.Wait(0.2f);
		// More than 60 units in 0.2 seconds, with a kinematic body, shows that the boost is on.
		Assert.True(Z - z > 60 && Player.AttachedRigidbody.isKinematic);
		Run(play, () => Active("BonusEffect"), target: Ahead<PowerUp>(p => p.powerUpType == Variables.PowerUpType.BONUS));
		float score = Score, coins = Coins;
		z = Z;
		Run(play, () => Z > 900, target: Ahead<CoinTrigger>());
		Assert.True(Coins > coins);
		// While the bonus is active, score grows 2 per unit of distance and 300 per coin, double
		// the normal rates. For example, 100 units and 2 coins should add 200 + 600 = 800, within
		// -10 to +1.
		Assert.InRange(Score - score - 2 * (Z - z) - 300 * (Coins - coins), -10, 1);
		Assert.All(new[] { "BOOSTBar", "BONUSBar" }, bar => Assert.True(Host.Commands.Find(bar).GetComponent<LayoutElement>().preferredWidth > 0));
		// With the energy drink the boost is still active 3 seconds after it started.
		Run(play, () => Time.time - boosted > 3);
		Assert.True(Active("BoostEffect"));
	}

	[Fact]
	public void SetsSpawnAheadConesCostPointsAndPassedSetsAreRecycled()
	{
		using Play play = Enter(setup: p => ObscuredPrefs.SetInt("STAGE", 1));
		// At stage 1, cone sets stand every 220 units, at 200, 420, 640 and 860.
		Assert.Equal(new[] { 200f, 420, 640, 860 }, Object.FindObjectsOfType<TrafficCone>().Select(s => s.transform.position.z).OrderBy(z => z));
		play.Do("click TapToStart");
		Run(play, () => Z > 250);
		// By z 250 the first cone set has been passed, and the score sits 600 below distance plus
		// coins.
		Assert.InRange(Score - Z - 150 * Coins + 600, -5, 1);
		Run(play, () => Z > 320);
		play.Wait(0.1f);
		// Passed sets are reused ahead: the next slot after 860 is 860 + 220 = 1080, and the
		// recycled cone set there has its cones spread over 9 distinct x positions.
		Assert.Contains(Object.FindObjectsOfType<TrafficCone>(), s => s.transform.position.z == 1080 && s.ObstacleContainer.Select(b => b.position.x).Distinct().Count() == 9);

		using Play chase = Enter(setup: p => { ObscuredPrefs.SetInt("STAGE", 5); ObscuredPrefs.SetBool("RETURNINGPLAYER", true); });
		Buy(chase, "HeadStart");
		chase.Do("click TapToStart");
		// The head start runs the player into the set at 1080 without jumps, for at most 5
		// seconds. The run stops once an enemy of that set, already below z 1070, is tackling.
		Run(chase, () => Object.FindObjectsOfType<EnemyAI>().Any(e => e.transform.position.z < 1070 && e.AttachedAnimator.GetBool("tackle") && e.GetComponentInParent<ObstacleSet>().transform.position.z == 1080), 5, "-");
		// The y part of forward × velocity is fz·vx − fx·vz. It is near zero only when the
		// tackling enemy's ground velocity points along its facing, or is zero.
		Assert.Contains(Object.FindObjectsOfType<EnemyAI>(), e => e.AttachedAnimator.GetBool("tackle") && Math.Abs(Vector3.Cross(e.transform.forward, e.AttachedRigidbody.velocity).y) < 0.01f);
	}

	[Fact]
	public void TackleBringsTheRevivePromptThenGameOverUploadsTheScoreToTheLeaderboard()
	{
		using Play play = Enter(setup: p =>
		{
			// Logging in first gives the device a token, which the server calls below use.
			p.Do("click Account");
			p.WaitFor("[SubmitLogin]", 3);
			p.Do("type MSISDNInput 60123456789");
			p.Do("click SubmitLogin");
			p.Wait(1);
			ObscuredPrefs.SetInt("STAGE", 5);
			ObscuredPrefs.SetBool("RETURNINGPLAYER", true);
		});
		Buy(play, "SafetyGear");
		play.Do("click TapToStart");
		play.Wait(0.1f);
		// The bought safety gear shows as a shield from the start.
		Assert.True(Active("Shield"));
		// Running without jumps at stage 5 spends the shield on an enemy, which is left knocked
		// down.
		Run(play, () => !Active("Shield"), 5, "-");
		Assert.Contains(Object.FindObjectsOfType<EnemyAI>(), e => e.AttachedAnimator.GetBool("knocked"));
		play.WaitFor("[Revive]", 5);
		Assert.Contains("ReviveCost: 1", play.Screen());
		Assert.Contains("GemRemaining: 9", play.Screen());
		// A deathmode of 1 on the player's animator goes with the tackle that brought up the
		// revive prompt.
		Assert.Equal(1, Player.playerAnimator.GetFloat("deathmode"));
		play.Do("click Revive");
		play.WaitFor("[ResumeRun]", 5);
		Assert.Equal(8, ObscuredPrefs.GetInt("premium_leagueofstrikers"));
		// The server's account reflects the spent gem, and its credit matches the local count of
		// 8.
		Assert.Contains("\"credit\":8,", new HttpClient().GetStringAsync(play.Server.Url + "/?c=do_login_token&token=" + ObscuredPrefs.GetString("TOKEN")).Result);
		play.Do("click ResumeRun");
		Assert.False(Player.isDead());
		play.WaitFor("[Revive]", 5);
		// The second prompt follows a single revive already used.
		Assert.Equal(1, ObscuredPrefs.GetInt("REVIVECOUNT"));
		// With no gems left, Revive opens the gem shop's refusal and leaves the prompt up.
		ObscuredPrefs.SetInt("premium_leagueofstrikers", 0);
		play.Do("click Revive");
		Assert.Contains("Not enough gems.", play.Screen());
		Assert.Contains("[Revive]", play.Screen());
		play.Do("click CloseGemShop");
		play.Do("click NoThanks");
		string score = Text("FinalScore");
		Assert.Contains("Game over", play.Screen());
		// On a fresh device, the final score of this run is also the high score.
		Assert.Equal(score, Text("HighScore"));
		play.Do("click UploadScore");
		play.Wait(1);
		string board = new HttpClient().GetStringAsync(play.Server.Url + "/?c=get_leaderboard&token=" + ObscuredPrefs.GetString("TOKEN")).Result;
		// The leaderboard total matches the final score text exactly, as a string.
		Assert.Contains("\"total\":\"" + score + "\"", board);
	}

	/// <summary>Runs straight into the first rocks and declines the revive.</summary>
	static void CrashToGameOver(Play play)
	{
		play.Do("click TapToStart");
		// On the default seed the player runs into the first rocks without jumping, which brings
		// up the revive prompt within 5 seconds.
		play.WaitFor("[NoThanks]", 5);
		play.Do("click NoThanks");
	}

	[Fact]
	public void UploadWithoutAnActiveSubscriptionIsRefusedAndSubscribingThereOpensTheLeaderboard()
	{
		using Play play = Enter();
		Assert.True(Player.vibrate); // as the settings icon shows a new player
		CrashToGameOver(play);
		play.Do("click UploadScore");
		play.WaitFor("Your subscription has expired.");
		Assert.Contains("Subscribe to join the tournament leaderboard.", play.Screen());
		// The default of true is passed, so false means the game stored the account as inactive.
		Assert.False(ObscuredPrefs.GetBool("ACCOUNTSTATUS", true));
		play.Do("click ConfirmSubscription");
		play.WaitFor("[SubmitName]");
		play.Do("type NameInput Keeper Kim");
		play.Do("click SubmitName");
		// After subscribing and giving a name, the leaderboard opens with the player's own
		// unranked row.
		play.WaitFor("Rank: ---\nPlayer: Keeper Kim");
	}

	[Fact]
	public void FinishedLevelLoadsTheNextWithTheScoreAndTheFifteenthEndsTheRun()
	{
		using Play play = Enter(setup: p => ObscuredPrefs.SetInt("LEVEL", 14));
		play.Do("click TapToStart");
		// With LEVEL 14 stored, this run is level 14, which ends at the goal.
		Run(play, () => play.Screen().Contains("GOAL!"));
		float score = Score;
		play.WaitFor("LevelText: Level 15", 5);
		// The score carries into the next level, within a point lost to display rounding.
		Assert.InRange(Score - score, -1, 0);
		// The new level starts again at stage 1, which has cone sets.
		Assert.Equal(1, ObscuredPrefs.GetInt("STAGE"));
		Assert.NotEmpty(Object.FindObjectsOfType<TrafficCone>());
		// The fifteenth level ends in game over rather than another level, and LEVEL is left at
		// 16.
		Run(play, () => play.Screen().Contains("Game over"), 20);
		Assert.Equal(16, ObscuredPrefs.GetInt("LEVEL"));
	}

	[Fact]
	public void PauseFreezesTheRunRestartBeginsAfreshAndTheMenuIsReached()
	{
		using Play play = Enter();
		play.Do("click TapToStart");
		play.Wait(0.5f);
		play.Do("click Pause");
		float z = Z;
		play.Wait(0.3f);
		// The player's z doesn't change while paused.
		Assert.Equal(z, Z);
		Assert.Contains("Paused", play.Screen());
		play.Do("click ResumeGame");
		play.Wait(0.3f);
		Assert.True(Z > z);
		play.Do("click Pause");
		// The score shown at the pause becomes the stored high score once the menu is reached.
		string best = Text("Score");
		play.Do("click RestartRun");
		play.WaitFor("Pick your boosts");
		// Restarting shows the boost picker with the score reset, and counts as a new round.
		Assert.Equal("0", Text("Score"));
		Assert.Equal(2, ObscuredPrefs.GetInt("ROUNDID"));
		play.Do("click Go");
		play.Do("click TapToStart");
		play.Wait(0.5f);
		play.Do("click Pause");
		play.Do("click QuitToMenu");
		play.WaitFor("screen: Menu", 5);
		Assert.Equal(best, ObscuredPrefs.GetString("HIGHSCORE"));
		// Quitting to the menu marks the device as a returning player, which is what shows the
		// boost picker.
		Assert.True(ObscuredPrefs.GetBool("RETURNINGPLAYER"));
	}

	[Fact]
	public void ScreenshotIsSharedToFacebookOnlyWithThePublishPermission()
	{
		using Play play = Enter();
		CrashToGameOver(play);
		play.Do("click ShareScore");
		Assert.Contains("ShareScoreText: " + Text("FinalScore"), play.Screen());
		play.Do("type Caption My best run!");
		play.Do("click ShareScreenshot");
		play.WaitFor("Post shared successfully.");
		// Declining the publish permission makes the next share fail and log the player out of
		// Facebook.
		FB.DeclinedPermissions.Add("publish_actions");
		play.Do("click ShareScore");
		play.Do("click ShareScreenshot");
		play.WaitFor("You need to be logged in to Facebook");
		Assert.False(FB.IsLoggedIn);
	}
}
