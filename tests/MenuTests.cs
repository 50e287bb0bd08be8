/*
 * Tests the Menu scene through a Play session: its buttons, the settings, the leaderboard, the
 * share and Facebook rewards, the garage and push messages. Printed captures what the game writes
 * to the console, to check requests that end up as printed platform calls such as opened links,
 * Android intents and server replies. AtMenu and AtLeaderboard are the shared starting points;
 * AtLeaderboard seeds the local server's board before the panel opens. One test instead starts the
 * built game as a separate process and drives it through standard input, to check that the quit
 * prompt really ends the program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using Firebase.Messaging;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs 8-13, 19 and 20: main menu, exit prompt, settings, leaderboard, sharing, Facebook reward, vehicle selection, push.</summary>
public class MenuTests
{
	/// <summary>Runs the commands, then frames until the game has printed TEXT; returns what it printed.</summary>
	static string Printed(Play play, string text, params string[] commands)
	{
		// Console output is redirected only for the duration of the commands, and the finally
		// block restores it even if a command throws.
		TextWriter console = Console.Out;
		var printed = new StringWriter();
		Console.SetOut(printed);
		try
		{
			foreach (string command in commands) play.Do(command);
			// Frames run for up to 15 seconds; the assert below fails with the full capture if the
			// text never came.
			Engine.Run(15, () => printed.ToString().Contains(text));
		}
		finally { Console.SetOut(console); }
		Assert.Contains(text, printed.ToString());
		// The whole capture is returned so the caller can check details printed alongside the
		// awaited line.
		return printed.ToString();
	}

	/// <summary>A first run to the main menu, once its components have started.</summary>
	static Play AtMenu()
	{
		Play play = new Play().Start().ToMenu();
		// The Facebook reward prompt shows that the menu's components have started and finished
		// their first requests.
		play.WaitFor("[LinkFacebookReward]");
		return play;
	}

	/// <summary>The main menu's leaderboard, open, the server's board holding that many ranked players.</summary>
	static Play AtLeaderboard(int players)
	{
		Play play = AtMenu();
		// Seeded before Rankings is clicked, because opening the panel is what fetches the board.
		play.Server.SeedBoard(players);
		play.Do("click Rankings");
		play.WaitFor("Rank: ---");
		return play;
	}

	static string Text(string name) { return Commands.Find(name).GetComponent<Text>().text; }
	/// <summary>
	/// True when any sound-effect channel is playing a clip of that name.
	/// </summary>
	static bool Playing(string clip) { return SFXManager.instance.channels.Any(c => c.Source.isPlaying && c.Source.clip.name == clip); }

	[Fact]
	public void MainMenuShowsItsLabelsAndEachButtonOpensItsPanel()
	{
		using Play play = AtMenu();
		// A fresh device gets the daily login reward on its first menu visit.
		play.WaitFor("You have received 2 gems as a daily login reward.");
		Assert.Contains("[LinkFacebookReward]", play.Screen());
		Assert.Equal("v1.0.0", Text("Version"));
		Assert.True(Object.FindObjectOfType<MenuBGM>().BGM.isPlaying);

		MenuManager menu = Object.FindObjectOfType<MenuManager>();
		play.Do("click Play");
		Assert.True(Playing("menureturn"));
		Assert.All(menu.ScalingButtons, a => Assert.True(a.GetBool("scale")));
		// Frames run for up to 2 seconds until the effect that follows the menu animation starts.
		Engine.Run(2, () => Playing("freestyle_sfx"));
		Assert.True(menu.MenuObject.GetBool("menu"));
		Assert.True(Playing("freestyle_sfx"));

		// Each tuple gives a button, text its panel shows, and the button that closes the panel.
		foreach (var (sign, shown, close) in new[] { ("Credits", "CreditsText", "CloseCredits"), ("Help", "HelpText", "CloseHelp"), ("Rankings", "Striker Sam", "CloseLeaderboard"), ("Share", "0/5 Claimed", "CloseShare") })
		{
			play.Do("click " + sign);
			play.WaitFor(shown);
			play.Do("click " + close);
			Assert.DoesNotContain(shown, play.Screen());
			play.Wait(0.6f); // signs wait for the menu to come back
		}
		play.Do("click Settings");
		Assert.Contains("[MusicToggle]", play.Screen());
		// Printed confirms the link was handed to the platform's URL opener.
		Printed(play, "[OpenURL] https://www.google.com", "click Terms");
		play.Do("click GemCount");
		Assert.True(menu.inAppPurchaseManager.MainPanel.activeSelf);
	}

	[Fact]
	public void ExitPromptNoHidesItAndYesEndsTheProgram()
	{
		string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		// The built game runs in its own process, so that its exit can be observed.
		var start = new ProcessStartInfo("dotnet", "\"" + typeof(Game).Assembly.Location + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
		// The environment settings are removed so the process runs on its defaults, with only its
		// data folder set.
		foreach (string setting in new[] { "GAME_SERVER", "GAME_CARRIER", "GAME_NETWORK", "GAME_ROOTED" }) start.Environment.Remove(setting);
		start.Environment["GAME_DATA"] = data;
		using Process host = Process.Start(start);
		var printed = new StringBuilder();
		// Output lines arrive on another thread; the lock keeps appends and reads from
		// interleaving.
		host.OutputDataReceived += (sender, line) => { lock (printed) printed.AppendLine(line.Data); };
		host.BeginOutputReadLine();
		void Send(string commands) { host.StandardInput.Write(commands); host.StandardInput.Flush(); }
		string Output() { lock (printed) return printed.ToString(); }
		// Polls by asking for a screen every 300 ms, up to 100 times, about 30 seconds. It returns
		// without failing, and later asserts catch a miss.
		void Until(string text) { for (int i = 0; i < 100 && !Output().Contains(text); i++) { Send("screen\n"); Thread.Sleep(300); } }
		try
		{
			Send("press Intro\n");
			Until("[Tap]");
			Send("click Tap\n");
			Until("screen: Menu");
			// One batch: Escape shows the prompt, No hides it, Quit brings it back, and Yes ends
			// the program. Each screen command marks one snapshot.
			Send("key Escape\nwait 0.1\nscreen\nclick ExitNo\nscreen\nclick Quit\nwait 0.5\nscreen\nclick ExitYes\n");
			Assert.True(host.WaitForExit(10000)); // standard input is still open: the yes ended it
		}
		finally
		{
			if (!host.HasExited) host.Kill();
			// The temporary data folder is removed even when the process had to be killed.
			Directory.Delete(data, true);
		}
		// The last three snapshots are the three screens requested in the batch, counted from the
		// end, because the polling also printed screens.
		string[] screens = Output().Split("--- screen:");
		Assert.Contains("Do you want to quit the game?", screens[^3]);
		Assert.DoesNotContain("[ExitYes]", screens[^2]);
		Assert.Contains("[ExitYes]", screens[^1]);
	}

	[Fact]
	public void BackFromTwoMinutesAwayAsksForARestart()
	{
		using Play play = AtMenu();
		play.Do("pause");
		play.Do("resume");
		Assert.DoesNotContain("idle", play.Screen());
		play.Do("pause");
		// The pause time is backdated 2 minutes, the same away time that otherwise passes between
		// pause and resume.
		ObscuredPrefs.SetString("PauseTime", DateTime.Now.AddMinutes(-2).ToString());
		play.Do("resume");
		Assert.Contains("You have went idle for too long. Please restart the game.", play.Screen());
		Assert.Contains("[Reconnect]", play.Screen());
	}

	/// <summary>
	/// Icons follow a naming rule: the name plus _on or _off.
	/// </summary>
	static void AssertShows(bool on, Image icon, string name) { Assert.Equal(name + (on ? "_on" : "_off"), icon.sprite.name); }

	[Fact]
	public void SettingsToggleMusicSoundVibrationAndControls()
	{
		using Play play = AtMenu();
		play.Do("click Settings");
		// With no controls stored the menu starts on TAP here, even though the Game tests set TILT
		// explicitly.
		Assert.Contains("[ControlsToggle] TAP", play.Screen());
		Assert.DoesNotContain("[Unsubscribe]", play.Screen());
		SettingsManager settings = Object.FindObjectOfType<SettingsManager>();
		AssertShows(true, settings.VIBButton, "vibration");
		// Each toggle is pressed once from its stored state.
		foreach (string toggle in new[] { "MusicToggle", "SoundToggle", "VibrationToggle", "ControlsToggle" }) play.Do("click " + toggle);
		Assert.False(ObscuredPrefs.GetBool("BGM"));
		Assert.False(ObscuredPrefs.GetBool("SFX"));
		AssertShows(false, settings.BGMButton, "music");
		AssertShows(false, settings.SFXButton, "sound");
		// The default of true is passed, so false here means vibration was stored off.
		Assert.False(ObscuredPrefs.GetBool("VIBRATION", true));
		AssertShows(false, settings.VIBButton, "vibration");
		Assert.Contains("[ControlsToggle] TILT", play.Screen());
		Assert.All(SFXManager.instance.channels, c => Assert.True(c.Source.mute));
		play.Wait(0.5f);
		// The menu music's volume stays above zero half a second later.
		Assert.True(Object.FindObjectOfType<MenuBGM>().BGM.volume > 0);

		UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
		// The same settings panel is read back from the Game scene's pause menu, where the
		// controls setting persisted.
		play.WaitFor("screen: Game");
		play.Wait(0.2f);
		play.Do("click Pause");
		play.Do("click Settings");
		Assert.Contains("[ControlsToggle] TILT", play.Screen());
		// Unsubscribe is absent in both scenes here; the restart test, which logs in first, finds
		// it.
		Assert.DoesNotContain("[Unsubscribe]", play.Screen());
	}

	[Fact]
	public void SettingsWithNothingStoredShowSoundOnAndTheFirstPressesTurnSoundAndMusicOff()
	{
		using Play play = new Play().Start(debugLauncher: true);
		play.WaitFor("[LinkFacebookReward]", 20);
		Assert.False(ObscuredPrefs.HasKey("SFX") || ObscuredPrefs.HasKey("BGM"));
		play.Do("click Settings");
		SettingsManager settings = Object.FindObjectOfType<SettingsManager>();
		AssertShows(true, settings.SFXButton, "sound");
		Assert.All(SFXManager.instance.channels, c => Assert.False(c.Source.mute));
		play.Do("click SoundToggle");
		Assert.True(Playing("menuselect"));
		// Reading with a default of true proves false was actually stored by the first press.
		Assert.False(ObscuredPrefs.GetBool("SFX", true));
		AssertShows(false, settings.SFXButton, "sound");
		play.Do("click MusicToggle");
		Assert.False(ObscuredPrefs.GetBool("BGM", true));
		AssertShows(false, settings.BGMButton, "music");
	}

	[Fact]
	public void MusicTurnedBackOnFadesOutAndInAgainAtEachEndOfItsTrack()
	{
		using Play play = AtMenu();
		AudioSource music = SFXManager.instance.BGM;
		// Only 4 seconds of track, so both ends are reached within the 9 seconds run below.
		music.clip.length = 4; // a short track, so its ends come quickly
		play.Do("click Settings");
		play.Do("click MusicToggle");
		play.Do("click MusicToggle");
		int fadeOuts = 0;
		float last = music.volume;
		// A fade-out is counted when the volume first drops from full, so each fade counts once.
		// Two of them mean the track faded both times after music was turned back on.
		Engine.Run(9, () => { if (music.volume < last && last >= 1) fadeOuts++; last = music.volume; return fadeOuts == 2; });
		Assert.Equal(2, fadeOuts);
	}

	[Fact]
	public void SettingsAreReadBackAfterARestart()
	{
		using Play play = AtMenu();
		play.Do("click Account");
		play.WaitFor("[SubmitLogin]");
		play.Do("type MSISDNInput 60123456789");
		play.Do("click SubmitLogin");
		// The name prompt after login shows the account is linked; settings are changed only after
		// that.
		play.WaitFor("[SubmitName]");
		play.Do("click Settings");
		play.Do("click MusicToggle");
		play.Do("click SoundToggle");
		play.Do("click ControlsToggle");
		// The restart keeps the stored prefs, which are then read back.
		play.Restart();
		play.Do("press Intro");
		play.WaitFor("[LinkFacebookReward]", 20);
		play.Do("click Settings");
		SettingsManager settings = Object.FindObjectOfType<SettingsManager>();
		AssertShows(false, settings.BGMButton, "music");
		AssertShows(false, settings.SFXButton, "sound");
		Assert.Contains("[ControlsToggle] TILT", play.Screen());
		Assert.All(SFXManager.instance.channels, c => Assert.True(c.Source.mute));
		// After login, the settings offer Unsubscribe, which opens a link.
		Printed(play, "[OpenURL] http://lorrolia.example/unsubscribe", "click Unsubscribe");
	}

	[Fact]
	public void LeaderboardPagesThroughTheServersPlayersAndOffersTheTournament()
	{
		using Play play = AtLeaderboard(25);
		string first = play.Screen();
		Assert.Contains("LeaderboardTitle: Only for Lorrolia GamePortal subscribers", first);
		// The player's own row comes first and is unranked, with no score.
		Assert.Contains("Rank: ---\nPlayer: " + ObscuredPrefs.GetString("DISPLAYNAME") + "\nScore: ---", first);
		Assert.Contains("Rank: 1\nPlayer: Runner 1\nScore: 2500", first);
		// A page holds ten players, so the eleventh isn't shown yet.
		Assert.DoesNotContain("Runner 11", first);
		Assert.Contains("RM3 per week", first);

		play.Do("click NextPage");
		play.WaitFor("Rank: 20\nPlayer: Runner 20");
		// Dragging the list down loads the following page.
		play.Do("drag LeaderboardScroll 0 2000");
		play.WaitFor("Rank: 25\nPlayer: Runner 25");
		play.Do("click PreviousPage"); // loads page 2 again, below the rest
		Engine.Run(5, () => Object.FindObjectsOfType<EntryElementLeaderboard>().Length > 26);
		// 1 own row + 25 players + page 2's 10 players again = 36; frames first run until more
		// than 26 rows exist.
		Assert.Equal(36, Object.FindObjectsOfType<EntryElementLeaderboard>().Length);

		play.Do("click UploadScore");
		play.Do("click ConfirmSubscription");
		play.WaitFor("[SubmitName]");
		play.Do("click SubmitName");
		// Frames run for up to 10 seconds until the name update is stored.
		Engine.Run(10, () => ObscuredPrefs.GetBool("NAMEUPDATED"));
		Assert.True(ObscuredPrefs.GetBool("NAMEUPDATED"));
		Assert.Equal("True", ObscuredPrefs.GetString("LINKEDPLAYER"));
	}

	[Fact]
	public void EmptyLeaderboardPageShowsOnlyThePlayersRow()
	{
		using Play play = AtLeaderboard(0);
		play.Do("click NextPage");
		play.Wait(0.5f);
		Assert.Single(Object.FindObjectsOfType<EntryElementLeaderboard>());
		Assert.Contains("[CloseLeaderboard]", play.Screen());
	}

	[Fact]
	public void SharingEarnsAGemAndHandsTheShareToTheDevice()
	{
		using Play play = AtMenu();
		int gems = ObscuredPrefs.GetInt("premium_leagueofstrikers");
		play.Do("click Share");
		// The share goes out as a plain-text Android send intent; its printed text is checked
		// next.
		string shared = Printed(play, "[Android] startActivity android.intent.action.SEND text/plain", "click ShareForGems");
		Assert.Contains("League of Strikers", shared);
		Assert.Contains("ClaimedText: 1/5 Claimed", play.Screen());
		Assert.Equal((gems + 1).ToString(), Text("GemCount"));

		shared = Printed(play, "chooser \"Share Via\"", "click ShareScreenshot");
		Assert.Contains("image/*", shared);
		// The screenshot is shared as a file in the game's data folder.
		Assert.Contains("STREAM=\"file://" + play.Data, shared);
	}

	[Fact]
	public void FreeGemClaimIsRefusedWhenTheServerHasCountedFive()
	{
		using Play play = AtMenu();
		using var http = new HttpClient();
		// Five claims posted straight to the server use up the account's count, while the device
		// still shows none.
		for (int i = 0; i < 5; i++) // the same account claims its five gems on another device
			http.PostAsync(play.Server.Url + "/", new FormUrlEncodedContent(new Dictionary<string, string> { ["c"] = "do_get_free_credit", ["token"] = ObscuredPrefs.GetString("TOKEN") })).Result.EnsureSuccessStatusCode();
		play.Do("click Share");
		play.Do("click ShareForGems");
		play.WaitFor("You have claimed all of your free gems.");
		Assert.Contains("ClaimedText: 0/5 Claimed", play.Screen());

		// With five claimed stored locally, the button refuses without contacting the server, so
		// no loading shows.
		ObscuredPrefs.SetInt("FREECREDITSCLAIMED", 5);
		play.Do("click ShareForGems");
		Assert.DoesNotContain("Loading...", play.Screen());
	}

	[Fact]
	public void FacebookLinkRewardAddsTheServersGems()
	{
		using Play play = AtMenu();
		play.Do("click LinkFacebookReward");
		play.WaitFor("Linking success!", 20);
		Assert.Equal(AccessToken.CurrentAccessToken.UserId, ObscuredPrefs.GetString("FACEBOOKID"));
		// The gem count is the total after the server's reward.
		Assert.Equal("22", Text("GemCount"));
		Assert.DoesNotContain("[LinkFacebookReward]", play.Screen());
	}

	[Fact]
	public void FailedFacebookLogInOrUnansweredRewardBringsTheRewardPromptBack()
	{
		using Play play = AtMenu();
		// Only the next Facebook login fails.
		FB.NextLoginFails = true;
		play.Do("click LinkFacebookReward");
		play.WaitFor("Login failed. You need to be logged in to Facebook to proceed.");
		Assert.Contains("[LinkFacebookReward]", play.Screen());
		Assert.False(FB.IsLoggedIn);

		play.Unanswered(() =>
		{
			play.Do("click LinkFacebookReward");
			// Waits up to 16 seconds for the failure message.
			play.WaitFor("Linking failed. Please try again later.", 16);
		}, silent: true);
		Assert.Contains("[LinkFacebookReward]", play.Screen());
	}

	[Fact]
	public void VehicleSelectionSwipesBothWaysAndStartsTheGame()
	{
		using Play play = AtMenu();
		// Before Play is clicked, swiping the garage leaves Go disabled.
		play.Do("drag Garage 400");
		play.Wait(0.6f);
		Assert.Contains("[StartGame] Go! (disabled)", play.Screen());
		play.Do("click Play");
		play.WaitFor("[StartGame] Go!\n");
		// The swipes go one right and two left, a net one to the left of where Play started.
		foreach (string dx in new[] { "400", "-400", "-400" })
		{
			play.Do("drag Garage " + dx);
			play.WaitFor("[StartGame] Go!\n");
		}
		play.Do("click StartGame");
		play.WaitFor("screen: Game");
		Assert.Equal("MARCLAURENT", ObscuredPrefs.GetString("CARSELECTION"));
		// Starting from the garage stores the selected car and the level.
		Assert.Equal(3, ObscuredPrefs.GetInt("LEVEL"));
	}

	[Fact]
	public void PushTokenIsLinkedAndACampaignMessageIsPostedBack()
	{
		using Play play = AtMenu();
		Assert.Equal(FirebaseMessaging.Token, ObscuredPrefs.GetString("FIREBASETOK;EN"));
		// The first post for a campaign succeeds; the same campaign again is refused by the
		// server.
		Printed(play, "Post Firebase Campaign Success", "push deeplink=Campaign CampaignId=spring");
		Printed(play, "Post Firebase Campaign Failed : [330] Already Claim", "push deeplink=Campaign CampaignId=spring");
	}
}
