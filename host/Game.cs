// The example host's start: the server stand-in (unless GAME_SERVER names one), the four scenes in
// build order, then scene 0, as the engine loads it.
using System;
using UnityEngine.SceneManagement;

namespace Host
{
	public static class Game
	{
		/// <summary>Starts the game; returns the server stand-in it started, if any.</summary>
		public static Stubs.GameServer.GameServer Start(bool debugLauncher = false)
		{
			Stubs.GameServer.GameServer server = null;
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER")))
			{
				// Its players are kept in the data folder, beside the device's prefs, as the real server keeps them.
				server = Stubs.GameServer.GameServer.Start(System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "server.json"));
				Environment.SetEnvironmentVariable("GAME_SERVER", server.Url);
			}
			SceneManager.Register(0, "Launch", () => LaunchScene.Build(debugLauncher));
			SceneManager.Register(1, "Login", LoginScene.Build);
			SceneManager.Register(2, "Menu", MenuScene.Build);
			SceneManager.Register(3, "Game", GameScene.Build);
			SceneManager.Load(0);
			return server;
		}
	}
}
