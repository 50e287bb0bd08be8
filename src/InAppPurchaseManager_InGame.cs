using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The in-game gem shop, which also holds the current stage's revive cost.
/// </summary>
public class InAppPurchaseManager_InGame : InAppPurchaseManager {

	public ObscuredInt reviveCost;
}
