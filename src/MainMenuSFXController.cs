/*
 * Plays the freestyle sound effect through the shared sound manager, releasing its channel first.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuSFXController : MonoBehaviour
{
    public void PlaySFX()
    {
        SFXManager.instance.ReleaseChannel(Variables.SoundEffects.FREESTYLE_SFX, true);
        SFXManager.instance.PlaySound(Variables.SoundEffects.FREESTYLE_SFX);
    }

}
