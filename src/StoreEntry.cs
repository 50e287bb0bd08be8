using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One provider's gem store: parallel lists indexed by pack, read by StoreBuilder.
/// </summary>
[Serializable]
public class StoreEntry
{
    public string ItemID;
    public string Currency;
    public List<int> Packs;
    public List<string> ProductName;
    public List<int> totalGem;
    public List<Sprite> ProductImage;
    public List<double> PriceList;
}
