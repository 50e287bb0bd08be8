using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SceneManagement;

/// <summary>
/// The account panel of the Login scene: after the version check it logs in with the stored token,
/// or registers a temporary player when there is none, then loads the Menu scene.
/// </summary>
public class AccountManager_Login : AccountManager {

	protected override void ExtendedStart() {
		base.ExtendedStart();
		StartCoroutine(VersionChecking(ObscuredPrefs.HasKey("TOKEN") ? VerifyToken() : DoRegisterTemp()));
	}

	protected override void ActionAfterSuccessfulLogin() {
		base.ActionAfterSuccessfulLogin();
		SceneManager.LoadSceneAsync("Menu");
	}
}
