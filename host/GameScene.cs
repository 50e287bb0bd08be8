// Scene 3, Game: the run.
using UnityEngine;

namespace Host
{
	public static class GameScene
	{
		public static void Build()
		{
			GameObject canvas = Host.Build.Panel("GameCanvas", null);
			Host.Build.Label("GameTitle", canvas.transform, "Game");
		}
	}
}
