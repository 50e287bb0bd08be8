/*
 * Keeps one copy of this object alive across scene loads outside the Game scene, where any copy is
 * destroyed. In Menu it dresses the preview model with the applied equipment textures and hides
 * its Loading children. OnLevelWasLoaded repeats that hiding and turns the preview camera on for
 * Menu and off for other non-Game scenes. Awake matches scenes by name while OnLevelWasLoaded
 * matches LevelNames build indexes, so both must stay in step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SmoothLogoAnimation : MonoBehaviour
{
    public static SmoothLogoAnimation instance;

    public Camera PreviewCamera;
    public SkinnedMeshRenderer DressModel;

    private void Awake()
    {
        // In the Game scene both the surviving copy and this new one are destroyed.
        if (SceneManager.GetActiveScene().name.Equals("Game"))
        {
            if (instance != null)
                Destroy(instance.gameObject);
            Destroy(this.gameObject);
        }
        else
        {
            // The first copy outside Game persists; any later copy destroys itself.
            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;

                if (SceneManager.GetActiveScene().name.Equals("Menu"))
                {
                    SetupPlayerModel();

                    // Looping over a Transform visits only its direct children.
                    foreach (Transform child in transform)
                    {
                       if (child.gameObject.name.Equals("Loading")) {
                            child.gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }

    private void Start()
    {
        SFXManager.instance.PlaySound(Variables.SoundEffects.VUVUZELA, true, SFXManager.FadeMode.NOFADE, 0.1f, 0.1f);
    }

    private void OnLevelWasLoaded(int level)
    {
        if (level == Variables.LevelNames.Menu)
        {
            PreviewCamera.gameObject.SetActive(true);

            foreach (Transform child in transform)
            {
                if (child.gameObject.name.Equals("Loading")) {
                    child.gameObject.SetActive(false);
                }
            }
        }
        else if (level == Variables.LevelNames.Game)
        {
            Destroy(gameObject);
        }
        else
        {
            PreviewCamera.gameObject.SetActive(false);
        }
    }

    public void SetupPlayerModel()
	{
		// Reading materials gives this renderer its own material instances, leaving the shared
		// materials unchanged; the slot indexes come from InGameConstants.
		DressModel.materials[Variables.InGameConstants.JerseyMaterialIndex].mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.UNIFORM]; // Jersey
		DressModel.materials[Variables.InGameConstants.HairbandMaterialIndex].mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.HAIRBAND]; // Hairband
		DressModel.materials[Variables.InGameConstants.ShoeMaterialIndex].mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.SHOES]; // Shoes
		DressModel.materials[Variables.InGameConstants.SocksMaterialIndex].mainTexture = DataVault.instance.AppliedTexture[Variables.EquipmentType.SOCKS]; // Socks
	}
}
