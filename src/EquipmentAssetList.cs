/*
 * Serializable records that group purchasable equipment under one equipment type, each entry with
 * an id, cost, thumbnail and texture.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EquipmentAssetList
{
    public List<EquipmentData> EquipmentDataList;
    public Variables.EquipmentType EquipType;
}

[Serializable]
public class EquipmentData
{
    public int ItemID;
    public int Cost;
    public Sprite Thumbnail;
    public Texture EquipmentTexture;
}
