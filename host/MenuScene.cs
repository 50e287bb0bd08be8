// Scene 2, Menu: the main menu, its counters and the account panel.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class MenuScene
	{
		public static void Build()
		{
			GameObject canvas = Host.Build.Panel("MenuCanvas", null);
			Host.Build.Label("MenuTitle", canvas.transform, "Main Menu");
			Host.Build.Label("GemCount", canvas.transform, "0").gameObject.AddComponent<GemCounter>();
			Host.Build.Label("HighScore", canvas.transform, "0").gameObject.AddComponent<HiscoreUpdater>();
			AccountManager account = LoginScene.AccountPanel<AccountManager>(canvas.transform);
			Host.Build.Button("Account", canvas.transform, "Account", account, "StartProcess");
			ShopPanels.Build(canvas.transform);
		}
	}
}
