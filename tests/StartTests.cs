/*
 * Runs the start-up flows end to end through Play: first launch with the control choice, later
 * runs with a stored token, and the rooted-device and version checks. It also covers the debug
 * launcher, reconnect after a refused token or a lost server, telco number linking, Facebook
 * linking, the name prompt and log out. Tests check screen text, the obscured preferences the game
 * writes and, where needed, standard output. Restart keeps stored preferences but brings up a new
 * game server object, so tests change preferences between runs to steer the next launch.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using Xunit;

/// <summary>Jobs 1-7: launch, debug launcher, log in, telco subscription, Facebook link, name, log out.</summary>
public class StartTests
{
	[Fact]
	public void FirstLaunchAsksForControlsThenLogsInToTheMenu()
	{
		using Play play = new Play().Start();
		play.Wait(0.1f);
		play.Do("press Intro");
		// The control choice appears after the intro. Picking Tilt stores TILT, and login carries
		// on to the menu within 20 seconds.
		play.Wait(1.5f);
		Assert.Contains("[Tap]", play.Screen());
		play.Do("click Tilt");
		play.WaitFor("screen: Menu", 20);
		play.Wait(0.2f);
		Assert.True(ObscuredPrefs.GetBool("TILT"));
		// A new player starts on 12 gems and gets a token, the default carrier's version string
		// and the unpacked public key.
		Assert.Equal("12", Host.Commands.Find("GemCount").GetComponent<UnityEngine.UI.Text>().text);
		Assert.NotEqual("", ObscuredPrefs.GetString("TOKEN"));
		Assert.Equal("LORROLIA", ObscuredPrefs.GetString("VERSION"));
		Assert.NotNull(Singleton<Utils>.Instance.PublicKeyParam);
	}

	[Fact]
	public void LaterRunsSkipTheChoiceAndLogInWithTheStoredToken()
	{
		using Play play = new Play().Start().ToMenu();
		string token = ObscuredPrefs.GetString("TOKEN");
		int user = ObscuredPrefs.GetInt("USERID");
		using (var http = new System.Net.Http.HttpClient())
		{
			// Changed on the server only: the next run shows them only if its new server kept them.
			foreach (var (c, name) in new[] { ("do_get_free_credit", ""), ("do_update_profile", "Keeper Kim") })
				http.PostAsync(play.Server.Url + "/", new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
					{ ["c"] = c, ["token"] = token, ["name"] = name })).Result.EnsureSuccessStatusCode();
		}
		// Standard output is captured across the restart so the test can check that the link
		// message is not printed on a later run.
		Stubs.GameServer.GameServer first = play.Server;
		var printed = new System.IO.StringWriter();
		System.IO.TextWriter console = System.Console.Out;
		System.Console.SetOut(printed);
		try { play.Restart().ToMenu(); }
		finally { System.Console.SetOut(console); }
		Assert.DoesNotContain("Link Firebase", printed.ToString());
		// The server object is new, yet the same token and user id still log in. The name and the
		// free credit, 12 plus 1 giving 13, come from it.
		Assert.NotSame(first, play.Server);
		Assert.DoesNotContain("[Tap]", play.Screen());
		Assert.Equal(token, ObscuredPrefs.GetString("TOKEN"));
		Assert.Equal(user, ObscuredPrefs.GetInt("USERID"));
		Assert.Equal("Keeper Kim", ObscuredPrefs.GetString("DISPLAYNAME"));
		Assert.Contains("GemCount: 13", play.Screen());
	}

	[Fact]
	public void RootedDeviceIsCaughtAndGoesNoFurther()
	{
		using Play play = new Play(rooted: true).Start();
		play.Do("press Intro");
		// A rooted device stops on the launch screen with the rooted message and is never offered
		// the control choice.
		play.Wait(3);
		Assert.Contains("rooted device", play.Screen());
		Assert.Contains("screen: Launch", play.Screen());
		Assert.DoesNotContain("[Tap]", play.Screen());
	}

	[Fact]
	public void FentetorCarrierPicksItsSkinAndApi()
	{
		using Play play = new Play(carrier: "Fentetor").Start().ToMenu();
		// The carrier chosen at start sets the contest provider, the stored version string, the
		// API address and the game id.
		Assert.Equal(Variables.Providers.FENTETOR, DataVault.instance.ContestProvider);
		Assert.Equal("FENTETOR", ObscuredPrefs.GetString("VERSION"));
		Assert.Equal("http://api.fentetor.example/api.php", API.instance.SERVER_URL);
		Assert.Equal("8", API.instance.GAME_ID);
	}

	[Fact]
	public void DebugLauncherWipesDataAndGoesToLogin()
	{
		using Play play = new Play().Start();
		ObscuredPrefs.SetString("TOKEN", "old");
		// Starting with the debug launcher wipes stored data, so the stale token is gone, and goes
		// to Login; LEVEL is expected to be 3 afterwards.
		play.Start(debugLauncher: true);
		play.WaitFor("screen: Login", 5);
		Assert.Equal(3, ObscuredPrefs.GetInt("LEVEL"));
		Assert.False(ObscuredPrefs.HasKey("TOKEN"));
	}

	[Fact]
	public void NewerServerVersionPromptsForAnUpdate()
	{
		using Play play = new Play().Start();
		// This is set before the intro so the version check sees a newer server, and UpdateApp
		// leaves the player on the Login screen.
		play.Server.GameVersion = "1.1.0";
		play.Do("press Intro");
		play.WaitFor("[Tap]");
		play.Do("click Tap");
		play.WaitFor("A new version", 20);
		play.Do("click UpdateApp");
		Assert.Contains("screen: Login", play.Screen());
	}

	[Fact]
	public void OlderServerMajorVersionGoesOnToTheMenu()
	{
		string version = UnityEngine.Application.version;
		// Application.version is static, so it is restored in finally. A server on a lower major
		// version than 2.0 brings no update prompt.
		UnityEngine.Application.version = "2.0";
		try
		{
			using Play play = new Play().Start();
			play.Server.GameVersion = "1.5.0";
			play.ToMenu();
			Assert.DoesNotContain("A new version", play.Screen());
		}
		finally { UnityEngine.Application.version = version; }
	}

	[Fact]
	public void RefusedTokenAndUnreachableServerOfferReconnect()
	{
		using Play play = new Play().Start().ToMenu();
		// A token the server refuses leads to the Reconnect offer and is deleted from preferences.
		ObscuredPrefs.SetString("TOKEN", "stale");
		play.Restart();
		play.Do("press Intro");
		play.WaitFor("[Reconnect]", 20);
		Assert.False(ObscuredPrefs.HasKey("TOKEN"));

		// With the server gone, Reconnect returns to Login and offers Reconnect again within 40
		// seconds.
		play.Server.Dispose();
		play.Do("click Reconnect");
		play.WaitFor("screen: Login", 10);
		play.WaitFor("[Reconnect]", 40);
	}

	[Fact]
	public void TelcoSubscriptionLinksTheNumberAndEachStatusIsHandled()
	{
		using Play play = new Play("Fentetor").Start().ToMenu();
		string token = ObscuredPrefs.GetString("TOKEN");
		// A stale token makes the number link fail with Retry. With the real token back, Retry
		// links the number, stores LINKEDPLAYER as the string True and shows the name prompt with
		// a disabled control.
		ObscuredPrefs.SetString("TOKEN", "stale");
		play.Do("click Account");
		play.WaitFor("[SubmitLogin]");
		play.Do("type MSISDNInput 60123456789");
		play.Do("click SubmitLogin");
		play.WaitFor("[Retry]");

		ObscuredPrefs.SetString("TOKEN", token);
		play.Do("click Retry");
		play.WaitFor("[SubmitName]");
		Assert.Equal("True", ObscuredPrefs.GetString("LINKEDPLAYER"));
		Assert.Contains("(disabled)", play.Screen());

		// After a restart the link reads back as isTelcoLink Y, and submitting again reports the
		// number as already subscribed.
		play.Restart().ToMenu();
		Assert.Equal("Y", ObscuredPrefs.GetString("isTelcoLink"));
		play.Do("click Account");
		play.WaitFor("[SubmitLogin]");
		play.Do("click SubmitLogin");
		play.WaitFor("already subscribed");
	}

	[Fact]
	public void FacebookLinkNeedsALogInWithTheEmailPermission()
	{
		using Play play = new Play().Start().ToMenu();
		play.Do("click Account");
		// A failed login and a login that declines the email permission each show their own
		// message, and the second leaves Facebook logged out.
		FB.NextLoginFails = true;
		play.Do("click FacebookLogin");
		play.WaitFor("Facebook login failed.");

		FB.DeclinedPermissions.Add("email");
		play.Do("click FacebookLogin");
		play.WaitFor("Check your Facebook email settings.");
		Assert.False(FB.IsLoggedIn);

		FB.DeclinedPermissions.Clear();
		play.Do("click FacebookLogin");
		play.Wait(1);
		// With every permission granted, the Facebook user id is stored as FACEBOOKID.
		Assert.Equal(AccessToken.CurrentAccessToken.UserId, ObscuredPrefs.GetString("FACEBOOKID"));
	}

	[Fact]
	public void ReturningPlayerWithoutANameIsAskedAndTheNewNameShowsOnTheLeaderboard()
	{
		using Play play = new Play().Start().ToMenu();
		// A returning player with no name gets the name prompt once the menu has loaded.
		ObscuredPrefs.SetBool("RETURNINGPLAYER", true);
		play.Restart();
		play.Do("press Intro");
		play.WaitFor("screen: Menu", 20);
		play.WaitFor("[SubmitName]");
		play.Do("type NameInput Keeper Kim");
		play.Do("click SubmitName");
		// NAMEUPDATED is polled for up to 10 seconds of engine time, and the new name then shows
		// on the rankings with no rank yet.
		UnityEngine.Engine.Run(10, () => ObscuredPrefs.GetBool("NAMEUPDATED"));
		Assert.True(ObscuredPrefs.GetBool("NAMEUPDATED"));
		Assert.DoesNotContain("[SubmitName]", play.Screen());
		Assert.Equal("Keeper Kim", ObscuredPrefs.GetString("DISPLAYNAME"));
		play.Do("click Rankings");
		play.WaitFor("Rank: ---\nPlayer: Keeper Kim");
	}

	[Fact]
	public void LogoutForgetsTheAccount()
	{
		using Play play = new Play().Start().ToMenu();
		play.Do("click Account");
		play.Do("click Logout");
		// Logging out removes the token and the user id from preferences.
		Assert.Contains("You have successfully logged out.", play.Screen());
		Assert.False(ObscuredPrefs.HasKey("TOKEN"));
		Assert.False(ObscuredPrefs.HasKey("USERID"));
	}
}
