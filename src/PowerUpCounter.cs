/*
 * UpdateCounter shows the stock stored under purchaseType's enum name in ObscuredPrefs, or 0 when
 * none is stored.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class PowerUpCounter : MonoBehaviour
{
    public Variables.PurchasablePowerupType purchaseType;

    public Text counter;

    public void UpdateCounter()
    {
        counter.text = ObscuredPrefs.GetInt(purchaseType.ToString(), 0).ToString();
    }
}
