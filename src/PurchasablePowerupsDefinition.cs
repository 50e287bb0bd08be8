/*
 * Serializable data for one purchasable power-up: its type, item id, name, cost, sprite and
 * description.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[Serializable]
public class PurchasablePowerupsDefinition
{
    public Variables.PurchasablePowerupType type;

    public int item_id;
    public string name;
    public ObscuredInt cost;
    public Sprite image;
    public string description;
}
