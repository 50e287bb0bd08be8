using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Facebook.Unity;
using Firebase.Messaging;
using Host;
using UnityEngine;
using Xunit;

/// <summary>
/// A fresh device (its own data folder and settings) and a fresh server stand-in, running the
/// host's scenes as the example host does; commands are the host's typed commands.
/// </summary>
public class Play : IDisposable
{
	public readonly string Data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	public Stubs.GameServer.GameServer Server { get; private set; }

	public Play(string carrier = null, bool rooted = false, string network = null)
	{
		Environment.SetEnvironmentVariable("GAME_DATA", Data);
		Environment.SetEnvironmentVariable("GAME_CARRIER", carrier);
		Environment.SetEnvironmentVariable("GAME_ROOTED", rooted ? "1" : null);
		Environment.SetEnvironmentVariable("GAME_NETWORK", network);
		Environment.SetEnvironmentVariable("GAME_SERVER", null);
	}

	/// <summary>Starts the process: scene 0, with a server stand-in started unless GAME_SERVER names one.</summary>
	public Play Start(bool debugLauncher = false)
	{
		Engine.Reset();
		PlayerPrefs.Reload();
		FB.Reset();
		FirebaseMessaging.Reset();
		API.instance = null;
		Stubs.GameServer.GameServer server = Game.Start(debugLauncher);
		Server ??= server;
		return this;
	}

	/// <summary>
	/// Quits the process as the host does and starts it again on the same device: the host starts a
	/// new server stand-in, which reads the state the last one left in the data folder.
	/// </summary>
	public Play Restart()
	{
		Engine.SendToAll("OnApplicationQuit", null);
		PlayerPrefs.Save();
		Server?.Dispose();
		Server = null;
		Environment.SetEnvironmentVariable("GAME_SERVER", null);
		return Start();
	}

	public void Do(string command) { Commands.Execute(command); }
	public void Wait(float seconds) { Engine.Run(seconds); }
	public string Screen() { return Commands.Screen(); }

	/// <summary>Runs frames until the text is on screen; fails after that many seconds.</summary>
	public void WaitFor(string text, float seconds = 15)
	{
		Engine.Run(seconds, () => Screen().Contains(text));
		Assert.Contains(text, Screen());
	}

	/// <summary>Through the intro (choosing tap controls on a first run) to the main menu.</summary>
	public Play ToMenu()
	{
		Wait(0.1f);
		Do("press Intro");
		if (!CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey("TILT"))
		{
			WaitFor("[Tap]");
			Do("click Tap");
		}
		WaitFor("screen: Menu", 20);
		Wait(0.2f);
		return this;
	}

	/// <summary>Runs the action with every request sent to a loopback port that answers each with an empty reply, or (silent) never answers.</summary>
	public void Unanswered(Action action, bool silent = false)
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		using var listener = new HttpListener();
		listener.Prefixes.Add(url + "/");
		listener.Start();
		_ = Task.Run(async () => { while (!silent) (await listener.GetContextAsync()).Response.Close(); });
		Environment.SetEnvironmentVariable("GAME_SERVER", url);
		try { action(); }
		finally { Environment.SetEnvironmentVariable("GAME_SERVER", Server.Url); }
	}

	public void Dispose()
	{
		Engine.Reset();
		Server?.Dispose();
		Environment.SetEnvironmentVariable("GAME_SERVER", null);
		if (Directory.Exists(Data)) Directory.Delete(Data, true);
	}
}
