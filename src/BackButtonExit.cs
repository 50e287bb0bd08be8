/*
 * Keeps one persistent instance that shows an exit prompt canvas when Escape is pressed. The
 * prompt's buttons either kill the running process or hide the canvas again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BackButtonExit : MonoBehaviour {

    public GameObject ExitCanvas;
    public static BackButtonExit instance;

    void Awake () {
        // The first instance survives scene loads. A later copy destroys only this component and
        // leaves its GameObject in place.
        if (instance == null) {
            DontDestroyOnLoad (gameObject);
            instance = this;
        } else Destroy (this);
    }

    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown (KeyCode.Escape)) {
            TogglePrompt (true);
        }
    }

    public void TogglePrompt (bool toggle) {
        if (toggle) {
            ExitCanvas.SetActive (true);
        } else {
            ExitCanvas.SetActive (false);
        }
    }

    public void DoExit () {
        System.Diagnostics.Process.GetCurrentProcess ().Kill ();
    }

    public void DenyExit () {
        TogglePrompt (false);
    }
}
