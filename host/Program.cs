// The example host: does the engine's part for the game's scripts. Starts the game at scene 0 and
// runs its frames, reading one typed command a line from standard input (see the README).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Stubs.GameServer.GameServer server = Game.Start(args.Contains("--debug-launcher"));
			var lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			while (!Engine.QuitRequested)
			{
				if (lines.TryTake(out string line))
				{
					Console.WriteLine("> " + line);
					if (!Commands.Execute(line)) break;
				}
				else if (lines.IsCompleted) break;
				Engine.Run(0.001f);
			}
			Engine.SendToAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
			server?.Dispose();
			return 0;
		}
	}
}
