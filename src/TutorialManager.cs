/*
 * Steps through the tutorial panels under DialogueHolder one at a time, tracked by index. In the
 * Game scene it appears only until the SHOWTUTORIAL pref exists, and the TILT pref, true when
 * missing, picks tilt or tap mode. Next and Previous skip panels listed for the other mode, and
 * CheckTutorialButtons shows or hides the arrows from index. Running past the last panel calls
 * Resume, which saves the pref, rewinds to the first panel and deactivates the manager.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TutorialManager : MonoBehaviour
{
    public enum TutorialType { TAP, TILT }

    public GameObject TutorialPanel;
    public GameObject TapStartAnimator;
    public List<GameObject> TapHelpList;
    public List<GameObject> TiltHelpList;
    public Transform DialogueHolder;

    public GameObject LeftButton;
    public GameObject RightButton;

    /// <summary>
    /// Child index of the panel expected to be showing; Next and Previous hide that child before
    /// moving.
    /// </summary>
    private int index;
    public TutorialType tutorialtype;

    void Awake()
    {

        API.SendLog(22, "TutorialManager.cs");
        if (SceneManager.GetActiveScene().name.Equals("Game"))
        {
            API.SendLog(24, "TutorialManager.cs");
            // While the object is inactive Start does not run, so a finished tutorial does no
            // setup.
            gameObject.SetActive(!ObscuredPrefs.HasKey("SHOWTUTORIAL"));
        }
        API.SendLog(27, "TutorialManager.cs");
    }

    void Start()
    {
        API.SendLog(31, "TutorialManager.cs");
        if (TapStartAnimator != null)
        {
            TapStartAnimator.SetActive(false);
        }

        TutorialPanel.SetActive(true);

        if (SceneManager.GetActiveScene().name.Equals("Game"))
        {
            if (ObscuredPrefs.GetBool("TILT", true))
            {
                SeeTiltTutorial();
            }
            else
            {
                SeeTapTutorial();
            }
        }
        API.SendLog(43, "TutorialManager.cs");
        CheckTutorialButtons();
    }

    public void CheckTutorialButtons()
    {
        API.SendLog(48, "TutorialManager.cs");
        LeftButton.SetActive(true);
        RightButton.SetActive(true);

        // The branches are exclusive: Left hides at index 0, Right only once index is past the
        // last child, so Right stays on the last panel, where Next ends the tutorial.
        if (index < 1)
        {
            LeftButton.SetActive(false);
        }
        else if (index > DialogueHolder.childCount - 1)
        {
            RightButton.SetActive(false);
        }
        API.SendLog(56, "TutorialManager.cs");
    }

    public void SeeTapTutorial()
    {
        tutorialtype = TutorialType.TAP;
    }

    public void SeeTiltTutorial()
    {
        tutorialtype = TutorialType.TILT;

        // Tilt mode destroys the tap-only panels; tap mode keeps the tilt ones and leaves Next and
        // Previous to skip them.
        foreach (GameObject obj in TapHelpList)
        {
            Destroy(obj);
        }
    }

    public void Previous()
    {
        // At the first panel Previous changes nothing but the buttons.
        if (index != 0)
        {
            DialogueHolder.GetChild(index).gameObject.SetActive(false);

            index--;
            // Panels of the other control type are skipped back over, as Next skips them.
            while (index > 0 && (tutorialtype == TutorialType.TAP ? TiltHelpList : TapHelpList).Contains(DialogueHolder.GetChild(index).gameObject))
                index--;

            DialogueHolder.GetChild(index).gameObject.SetActive(true);
        }

        CheckTutorialButtons();
    }

    public void Next()
    {
        DialogueHolder.GetChild(index).gameObject.SetActive(false);

        index++;

        // Example in tap mode with children A, tilt-only B, C: from A, index 1 hits B, moves to 2,
        // and C is shown.
        if (index < DialogueHolder.childCount)
        {
            bool result = false;

            // This skips panels of the other control type; when they run to the end, the tutorial
            // ends as it does after the last panel.
            while (!result && index < DialogueHolder.childCount)
            {
                result = true;

                switch (tutorialtype)
                {
                    case TutorialType.TAP:

                        foreach (GameObject tiltobj in TiltHelpList)
                        {
                            if (DialogueHolder.GetChild(index).gameObject.Equals(tiltobj))
                            {
                                index++;
                                result = false;
                                break;
                            }
                        }

                        break;

                    case TutorialType.TILT:

                        foreach (GameObject tapobj in TapHelpList)
                        {
                            if (DialogueHolder.GetChild(index).gameObject.Equals(tapobj))
                            {
                                index++;
                                result = false;
                                break;
                            }
                        }

                        break;
                }
            }

            // The select sound plays even when the skip reaches the end and Resume follows.
            SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
            if (index < DialogueHolder.childCount)
                DialogueHolder.GetChild(index).gameObject.SetActive(true);
            else
                Resume();
        }
        else
        {
            SFXManager.instance.PlaySound(Variables.SoundEffects.MENURETURN, false, SFXManager.FadeMode.NOFADE, 1f, 1f);
            Resume();
        }

        CheckTutorialButtons();
    }

    private void Resume()
    {
        // Awake checks only that this key exists, so saving it at all marks the tutorial as seen.
        ObscuredPrefs.SetBool("SHOWTUTORIAL", true);

        ObscuredPrefs.Save();

        index = 0;

        // The last panel was hidden by Next, so the first is shown again for the next time the
        // object is enabled.
        DialogueHolder.GetChild(index).gameObject.SetActive(true);

        gameObject.SetActive(false);

        if (TapStartAnimator != null)
        {
            TapStartAnimator.SetActive(true);
        }
    }
}
