/*
 * Lets the player choose a car by swiping or with buttons, then starts the game with that choice.
 * StartSelection shows the first car. DoSelect hides the current car, steps the index with
 * wraparound and shows the next car. While a swap runs, swapRoutine stays set, so taps are ignored
 * until the wait ends. StartGame stores the chosen car type, clears stored run progress and loads
 * the Game scene.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class VehicleSelectionManager : MonoBehaviour
{
    public MenuBGM menuBGM;
    public Animator vehicleSelectionButtons;
    bool isGameStarting;

    /// <summary>
    /// Seconds the buttons stay disabled after each swap.
    /// </summary>
    public ObscuredFloat waitSelection;

    [System.Serializable]
    public class Selection {
        public Animator animator;
        public Animator infoPanel;
        public Variables.CarType carType;
    }
    public List<Selection> SelectionList;
    
    /// <summary>
    /// Index into SelectionList of the car on show.
    /// </summary>
    int SelectionIndex;
    /// <summary>
    /// Viewport x of the press, shifted so the screen centre is 0.
    /// </summary>
    float startTapX;
    Coroutine swapRoutine;

    public void StartSelection() {
        ToggleSelectionButtonsInteractivity(false);
        vehicleSelectionButtons.SetTrigger("toggle");
        SelectionIndex = 0;
        GetComponent<BoxCollider2D>().enabled = true;
        // The same "drive" and "toggle" triggers are fired both to bring a car in and to take it
        // out, as EndSelection and DoSelect show.
        swapRoutine = StartCoroutine(InitialSelection());
    }

    IEnumerator InitialSelection() {
        ToggleSelectionButtonsInteractivity(false);
        SelectionList[SelectionIndex].animator.SetTrigger("drive");
        SelectionList[SelectionIndex].infoPanel.SetTrigger("toggle");
        yield return new WaitForSeconds(waitSelection);
        ToggleSelectionButtonsInteractivity(true);
        swapRoutine = null;
    }

    public void EndSelection() {
        vehicleSelectionButtons.SetTrigger("toggle");
        GetComponent<BoxCollider2D>().enabled = false;
        SelectionList[SelectionIndex].animator.SetTrigger("drive");
        SelectionList[SelectionIndex].infoPanel.SetTrigger("toggle");
    }

    /// <summary>
    /// Fires the triggers on the old car, moves the index, then fires them on the new car, so each
    /// pair reaches a different entry.
    /// </summary>
    public IEnumerator DoSelect(bool next) {
        ToggleSelectionButtonsInteractivity(false);
        SelectionList[SelectionIndex].animator.SetTrigger("drive");
        SelectionList[SelectionIndex].infoPanel.SetTrigger("toggle");
        Select(next);
        SelectionList[SelectionIndex].animator.SetTrigger("drive");
        SelectionList[SelectionIndex].infoPanel.SetTrigger("toggle");
        yield return new WaitForSeconds(waitSelection);
        ToggleSelectionButtonsInteractivity(true);
        swapRoutine = null;
    }

    public void ToggleInfoPanel(bool toggle) {
        SelectionList[SelectionIndex].infoPanel.SetTrigger("toggle");
    }

    /// <summary>
    /// Wraps around, so with three cars next from 2 goes to 0 and previous from 0 goes to 2.
    /// </summary>
    public void Select(bool next) {
        if (next) SelectionIndex++;
        else SelectionIndex--;

        if (SelectionIndex > SelectionList.Count - 1) {
            SelectionIndex = 0;
        } else if (SelectionIndex < 0) {
            SelectionIndex = SelectionList.Count - 1;
        }
    }

    private void OnMouseDown() {
        // Presses are ignored while a swap is still running.
        if (swapRoutine == null) {
            startTapX = Camera.main.ScreenToViewportPoint(Input.mousePosition).x - 0.5f;
        }
    }

    private void OnMouseUp() {
        if (swapRoutine == null) {
            // A swipe must cover more than a quarter of the screen width: a press at viewport 0.2
            // and a release at 0.6 gives 0.4, so the next car is chosen; a leftward swipe chooses
            // the previous car.
            if (Mathf.Abs((Camera.main.ScreenToViewportPoint(Input.mousePosition).x - 0.5f) - startTapX) > 0.25f) {
                if (Camera.main.ScreenToViewportPoint(Input.mousePosition).x - 0.5f - startTapX > 0)
                    swapRoutine = StartCoroutine(DoSelect(true));
                else
                if (Camera.main.ScreenToViewportPoint(Input.mousePosition).x - 0.5f - startTapX < 0)
                    swapRoutine = StartCoroutine(DoSelect(false));
            }
        }
    }

    public void StartGame() {
        StartCoroutine(StartGameRoutine());
    }

    IEnumerator StartGameRoutine() {
        ToggleSelectionButtonsInteractivity(false);

        // write into CarSelection Prefs
        ObscuredPrefs.SetString("CARSELECTION", SelectionList[SelectionIndex].carType.ToString());
        ObscuredPrefs.Save();

        menuBGM.UnloadBGM();
        ResetGameVariables();
        // LEVEL is written after ResetGameVariables, which deletes it, so this value survives the
        // reset.
        ObscuredPrefs.SetInt("LEVEL", 3);
        ObscuredPrefs.Save();
        yield return new WaitForSeconds(1f);
        SceneManager.LoadSceneAsync("Game");
    }

    /// <summary>
    /// Acts on every Button under the button group's animator.
    /// </summary>
    void ToggleSelectionButtonsInteractivity(bool toggle) {
        foreach (Button button in vehicleSelectionButtons.GetComponentsInChildren<Button>()) {
            button.interactable = toggle;
        }
    }

    void ResetGameVariables() {
        ObscuredPrefs.DeleteKey("CURRENTPOINTS");
        ObscuredPrefs.DeleteKey("CURRENTSCORE");
        ObscuredPrefs.DeleteKey("DISTANCETRAVELLED");
        ObscuredPrefs.DeleteKey("LEVEL");
        ObscuredPrefs.DeleteKey("STAGE");
        ObscuredPrefs.Save();
    }
}
