using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Events;

/// <summary>
/// The account panel of the Game scene: raises GameOverEvent at game over and asks for a name when
/// none has been set.
/// </summary>
public class AccountManager_Ingame : AccountManager {

	public UnityEvent GameOverEvent;

	public void CheckUpdateName() {
		if (!ObscuredPrefs.GetBool("NAMEUPDATED", false)) {
			TogglePanel(true);
			NameUpdateTab.SetActive(true);
		}
	}
}
