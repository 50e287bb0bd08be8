/*
 * Serializable per-carrier record of links, game ID and price text, kept in PelleVio.TelcoDataAry
 * and editable in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class TelcoData
{
    public string TelcoName;
    public string APILink;
    public string MSISDNLink;
	public int GameID;
	public string HomePage;
	public string TncLink;
	public string luckySpinURL;
	public string GamePortalName;
	public string unsubscribeLink;
	public string subscriptionPrice;
}
