using UnityEngine;
using System;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// All power ups sold by the IAP processor and which are purchasable in the ingame shops
/// </summary>
[Serializable]
public class MultipleArguments{
	public Variables.PurchasablePowerupType purchasablePowerType;
	public GameObject toggleImage;
	public Text counter;
}

[Serializable]
public class PurchasablePowerUpButton : MonoBehaviour {

	public MultipleArguments multipleArguments;

	/// <summary>
	/// The counter shows the stored count keyed by the enum name, with 0 when nothing is stored.
	/// </summary>
	void Start(){
		multipleArguments.counter.text = ObscuredPrefs.GetInt (multipleArguments.purchasablePowerType.ToString (),0).ToString ();
	}
}
