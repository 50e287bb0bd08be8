/*
 * Opens and closes a panel by sliding it through an Animator, and falls back to the base
 * PanelManager behaviour when no animator is assigned. Each toggle opens or closes the panel,
 * shows or hides the inherited UI blocker, sets the animator's "isOpen" flag and flips the
 * inherited toggled state.
 */
using UnityEngine;

public class SlideInPanelManager : PanelManager {

    public Animator sliderAnimation;

    public UnityEngine.UI.Button backButton;

    public override void TogglePanel() {
        if (sliderAnimation == null) {
            base.TogglePanel();
        } else {
            // The back button is disabled first and re-enabled only on the opening path, so it
            // stays off after closing.
            backButton.interactable = false;
            if (toggled) {

                ClosePanel();
                UIBlocker.SetActive(false);

            } else {

                OpenPanel();
                UIBlocker.SetActive(true);
                backButton.interactable = true;

            }
            // The animator gets the new state, so "isOpen" is true when the panel was closed and is
            // now opening.
            sliderAnimation.SetBool("isOpen", !toggled);
            toggled = !toggled;
        }

    }

    public void PlaySound() {

        SFXManager.instance.PlaySound(Variables.SoundEffects.MENUSELECT);

    }

    public override void TogglePanel(bool open) {
        if (sliderAnimation == null) {
            base.TogglePanel(open);
        } else {
            backButton.interactable = true;
            // Acts only when the requested state differs from the current one. Opening an open
            // panel, or closing a closed one, changes nothing.
            if (toggled && !open) {

                ClosePanel();
                UIBlocker.SetActive(false);
                sliderAnimation.SetBool("isOpen", false);
                toggled = !toggled;

            } else if (!toggled && open) {

                OpenPanel();
                UIBlocker.SetActive(true);
                backButton.interactable = true;
                sliderAnimation.SetBool("isOpen", true);
                toggled = !toggled;

            }

        }

    }

}
