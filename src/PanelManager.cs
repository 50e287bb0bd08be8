/*
 * Base for UI panels. It tracks open state in toggled, shows or hides UIBlocker and MainPanel, and
 * calls the OpenPanel and ClosePanel hooks that subclasses override. Start forwards to
 * ExtendedStart, and the loading and error UI go through DataVault's shared element.
 */
using UnityEngine;

public class PanelManager : MonoBehaviour {

	public GameObject UIBlocker;
	public GameObject MainPanel;

	protected bool toggled; // Toggle value to check if this panel is open or not

	void Awake() {
		toggled = false;
	}

	void Start() {
		ExtendedStart();
	}

	protected virtual void ExtendedStart() {

	}

    protected void Loading(bool show) {
        DataVault.instance.SharedUIElement.ToggleLoading(show);
    }

    protected virtual void ShowError(string error) {
        DataVault.instance.SharedUIElement.ShowMessage(error);
        Loading(false);
    }

    public void HideError() {
        DataVault.instance.SharedUIElement.HideError();
    }

	/// <summary>
	/// Flips state on every call, whatever the current state.
	/// </summary>
	public virtual void TogglePanel() {
		if (toggled) {
			ClosePanel ();
			UIBlocker.SetActive (false);
			MainPanel.SetActive (false);
		} else {
			OpenPanel ();
			UIBlocker.SetActive (true);
			MainPanel.SetActive (true);
		}

		toggled = !toggled;
	}

	/// <summary>
	/// Acts only on a real change, opening while closed or closing while open; repeated calls with
	/// the same value do nothing.
	/// </summary>
	public virtual void TogglePanel(bool open) {
		if (toggled && !open) {
			ClosePanel();
			UIBlocker.SetActive(false);
			MainPanel.SetActive(false);
			toggled = !toggled;
		} else if (!toggled && open) {
			OpenPanel();
			UIBlocker.SetActive(true);
			MainPanel.SetActive(true);
			toggled = !toggled;
		}
	}

	protected virtual void OpenPanel() {

	}

	protected virtual void ClosePanel() {

	}
}
