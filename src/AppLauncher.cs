/*
 * At start, reads the carrier name from the PelleVio singleton and records the matching contest
 * provider on both the data vault and that singleton, swapping in a different animator controller
 * for one carrier. Launch starts the data vault's start process unless a stored flag is set;
 * Speedup changes the animation playback rate.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(Animator))]
public class AppLauncher : MonoBehaviour
{
    Animator attachedAnimator;
    public DataVault dataVault;
    public RuntimeAnimatorController fentetorAnimation;
    bool checkTelcoFlag;

    void Start() {
        // Cached here, so Speedup needs Start to have run before it is called.
        attachedAnimator = GetComponent<Animator>();
        string telco = PelleVio.PelleVio.Instance.GetTelco();
        // A carrier name containing "Fentetor" in any case picks the FENTETOR skin and provider; any other
        // name, empty included, falls back to LORROLIA.
        if (telco.IndexOf("Fentetor", System.StringComparison.OrdinalIgnoreCase)>=0)
        {
            dataVault.ContestProvider = Variables.Providers.FENTETOR;
            PelleVio.PelleVio.Instance.ContestTelco = PelleVio.TELCO_HOST.FENTETOR;
            attachedAnimator.runtimeAnimatorController = fentetorAnimation;
        } else
        {
            PelleVio.PelleVio.Instance.ContestTelco = PelleVio.TELCO_HOST.LORROLIA;
            dataVault.ContestProvider = Variables.Providers.LORROLIA;
        }
    }

	void Launch(){
        if(!ObscuredPrefs.GetBool("isRoot"))
        DataVault.instance.PrepStartProcess ();
	}

    public void Speedup(bool speedup) {
        // Four times normal playback while true, normal rate otherwise.
        attachedAnimator.speed = speedup ? 4f:1f;
    }

}
