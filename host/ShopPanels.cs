// The Menu scene's shops: gem shop, equipment shop, power-up shop, lucky chest and lucky spin.
using UnityEngine;

namespace Host
{
	public static class ShopPanels
	{
		/// <summary>Builds the shops under the menu's canvas; returns the gem shop the menu opens.</summary>
		public static InAppPurchaseManager Build(Transform canvas)
		{
			InAppPurchaseManager gems = Host.Build.Add<InAppPurchaseManager>("GemShop", canvas);
			gems.UIBlocker = Host.Build.Panel("GemShopBlocker", canvas, false);
			gems.MainPanel = Host.Build.Panel("GemShopPanel", canvas, false);
			return gems;
		}
	}
}
