/*
 * Plain data classes that hold JSON replies from a game server's mobile endpoints, plus a few
 * payloads from outside services. Most replies share one envelope: a wrapper with status, result
 * and description strings and a data property typed to an endpoint-specific payload class. A
 * caller reads the envelope first and then the nested data, which may nest further into lists such
 * as leaderboard rows or shop items. No class has logic beyond setting a default status; each has
 * a public parameterless constructor and settable properties, so a serializer can create an object
 * and then assign its fields.
 */
using System.Collections.Generic;

//For game info api
public class GameInfoData
{
    /// <summary>
    /// Not wrapped in a status envelope here, so a game info reply maps straight onto these fields;
    /// the msisdn and store URL fields are plain strings with no format rules applied.
    /// </summary>
    public GameInfoData()
    {
    }

    public int game_id { get; set; }
    public string title { get; set; }
    public string msisdn { get; set; }
    public string android_appstore_url { get; set; }
    public string ios_appstore_url { get; set; }
    public string android_version { get; set; }
    public string ios_version { get; set; }
    public string mobile_web { get; set; }
}

//For Registration API
public class RegistrationJSON
{
    public RegistrationJSON()
    {
        // Starts as RETRY so that a reply without a status key, or an object never filled, reads
        // as a retry request instead of null; any incoming status value overwrites it.
        status = "RETRY";
    }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    public RegistrationData data { get; set; }
}

public class RegistrationData
{
    public RegistrationData()
    {
    }

    public int user_id { get; set; }
    public int refer_id { get; set; }
    public string name { get; set; }
    public string email { get; set; }
    public int credit { get; set; }
    public int credit_free { get; set; }
    public string facebook_id { get; set; }
    public string mphone { get; set; }
    public string name_updated { get; set; }
    public string account_status { get; set; }
    /// <summary>
    /// Uses the same PowerupShopData type as the shop reply, so power-up entries from registration,
    /// login and the shop have one shape.
    /// </summary>
    public List<PowerupShopData> powerup { get; set; }
    public int credit_claimed { get; set; }
    public int score { get; set; }
    public string q { get; set; }
    public string v { get; set; }
    public string link { get; set; }
    public string mobile_web { get; set; }
    public bool daily_gem { get; set; }
    public string token { get; set; }
}

//For Login API
public class LoginJSON
{
    public LoginJSON()
    {
        // Same RETRY default as RegistrationJSON, for the same reason.
        status = "RETRY";
    }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    public LoginData data { get; set; }
}

/// <summary>
/// Mirrors RegistrationData field for field, plus is_telco_link and firebase_id.
/// </summary>
public class LoginData
{
    public LoginData()
    {
    }

    public int user_id { get; set; }
    public int refer_id { get; set; }
    public string name { get; set; }
    public string email { get; set; }
    public int credit { get; set; }
    public int credit_free { get; set; }
    public string facebook_id { get; set; }
    public string mphone { get; set; }
    public string name_updated { get; set; }
    public string account_status { get; set; }
    public List<PowerupShopData> powerup { get; set; }
    public int credit_claimed { get; set; }
    public int score { get; set; }
    public string q { get; set; }
    public string v { get; set; }
    public string link { get; set; }
    public string mobile_web { get; set; }
    public bool daily_gem { get; set; }
    public string token { get; set; }
    public string is_telco_link { get; set; }
    public string firebase_id { get; set; }
}

/// <summary>
/// Unlike the registration and login wrappers, status has no default here and stays null when the
/// reply omits it, so checks on status must allow for null.
/// </summary>
public class InAppPurchaseJson
{
    public InAppPurchaseJson()
    {
    }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    public Credit data { get; set; }
}

public class Credit
{
    public Credit()
    {
    }

    /// <summary>
    /// An int, so a reply without this key leaves it at 0, which cannot be told apart from a real
    /// zero balance.
    /// </summary>
    public int credit { get; set; }
}

//For Transaction API
public class TransactionJSON
{
    public TransactionJSON()
    {
        // RETRY default, as in RegistrationJSON.
        status = "RETRY";
    }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    public TransactionData data { get; set; }
}

public class TransactionData
{
    public TransactionData()
    {
    }

    public string transaction_id { get; set; }
}

//For BuyIntent API
public class BuyIntentJSON
{
    public BuyIntentJSON()
    {
        status = "RETRY";
    }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    public BuyIntentData data { get; set; }
}

public class BuyIntentData
{
    public BuyIntentData()
    {
    }

    /// <summary>
    /// Holds a single string named empty, which stays null unless the reply supplies that key.
    /// </summary>
    public string empty { get; set; }
}

//For ConsumeCredits API
public class ConsumeCreditsJSON
{
    public ConsumeCreditsJSON()
    {
        // RETRY default, as in RegistrationJSON.
        status = "RETRY";
    }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    public ConsumeCreditsData data { get; set; }
}

public class ConsumeCreditsData
{
    public ConsumeCreditsData()
    {
    }

    /// <summary>
    /// Same single empty field as BuyIntentData.
    /// </summary>
    public string empty { get; set; }
}

//For Leader Board API
public class LeaderboardJSON
{
    /// <summary>
    /// No status default; status stays null if the reply omits it.
    /// </summary>
    public LeaderboardJSON()
    {

    }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    public LeaderboardData data { get; set; }
}

public class LeaderboardData
{
    public LeaderboardData()
    {

    }
    /// <summary>
    /// total and total_page are ints and fall back to 0 when absent, so an empty board and a
    /// missing field look the same.
    /// </summary>
    public int total { get; set; }
    public int total_page { get; set; }
    public List<UserProfiles> data { get; set; }
    /// <summary>
    /// Kept apart from the row list: one UserData record besides the page of UserProfiles rows.
    /// </summary>
    public UserData user_data { get; set; }
}

public class UserData
{
    public UserData()
    {

    }

    public string name { get; set; }
    public int total { get; set; }
    /// <summary>
    /// rank is a string while total is an int, so comparing ranks numerically needs parsing first.
    /// </summary>
    public string rank { get; set; }
}

public class UserProfiles
{
    public UserProfiles()
    {

    }

    /// <summary>
    /// rownumber and total are strings while score_id is an int; ordering rows by these needs
    /// parsing, since string order puts "10" before "9".
    /// </summary>
    public string rownumber { get; set; }
    public int score_id { get; set; }
    public string total { get; set; }
    public string name { get; set; }

}

//For FacebookLogin API
public class FBEmailRequestData
{
    public FBEmailRequestData()
    {

    }

    public string email { get; set; }
    public string name { get; set; }
    public string id { get; set; }
}

public class PermissionData
{
    public PermissionData()
    {
    }

    /// <summary>
    /// Each entry pairs a permission name with its status string; FBResultJSON carries a list of
    /// these.
    /// </summary>
    public string permission { get; set; }
    public string status { get; set; }
}

public class FBResultJSON
{
    public FBResultJSON()
    {
    }

    public List<PermissionData> data { get; set; }
}

//For MSISDN only
public class MSISDNJSON
{
    public MSISDNJSON()
    {
        // RETRY default, as in RegistrationJSON.
        status = "RETRY";
    }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    public MSISDNData data { get; set; }
}

public class MSISDNData
{
    public MSISDNData()
    {
    }

    public string msisdn { get; set; }
}

public class SoomlaExtra
{
    public SoomlaExtra()
    {
    }

    /// <summary>
    /// Every field, dates included, is a string, so parsing dates or decoding receiptBase64 is left
    /// to the caller.
    /// </summary>
    public string transactionDate { get; set; }
    public string originalTransactionDate { get; set; }
    public string originalTransactionIdentifier { get; set; }
    public string receiptBase64 { get; set; }
    public string receiptUrl { get; set; }
    public string transactionIdentifier { get; set; }
    public string payload { get; set; }
}

//For EquipmentShop API
public class EquipmentShopJSON
{
    public EquipmentShopJSON() { }

    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    /// <summary>
    /// Typed ShopData, not EquipmentShopData: the equipment lists sit one level deeper under
    /// data.item, with the power-up list beside them under data.powerup.
    /// </summary>
    public ShopData data { get; set; }
}

public class EquipmentShopData
{
    public EquipmentShopData() { }

    /// <summary>
    /// Upper-case property names, one list per gear slot; the four entry types share the same
    /// item_id and is_purchased shape.
    /// </summary>
    public List<HeadbandInfoData> HEADBAND { get; set; }
    public List<ShoesInfoData> SHOES { get; set; }
    public List<JerseyInfoData> JERSEY { get; set; }
    public List<SocksInfoData> SOCKS { get; set; }
}

public class HeadbandInfoData
{
    public HeadbandInfoData() { }

    public int item_id { get; set; }
    /// <summary>
    /// is_purchased is a string, not a bool, so callers compare its text instead of testing it as
    /// true or false.
    /// </summary>
    public string is_purchased { get; set; }
}

public class JerseyInfoData
{
    public JerseyInfoData() { }

    public int item_id { get; set; }
    public string is_purchased { get; set; }
}

public class ShoesInfoData
{
    public ShoesInfoData() { }

    public int item_id { get; set; }
    public string is_purchased { get; set; }
}

public class SocksInfoData
{
    public SocksInfoData() { }

    public int item_id { get; set; }
    public string is_purchased { get; set; }
}

public class ShopData
{
    public ShopData() { }

    /// <summary>
    /// Nests the equipment lists as item next to the powerup list, which gives the two-level path
    /// described on EquipmentShopJSON.data.
    /// </summary>
    public EquipmentShopData item { get; set; }
    public List<PowerupShopData> powerup { get; set; }
}

public class PowerupShopData
{
    public PowerupShopData() { }

    public int item_id { get; set; }
    public string name { get; set; }
    public string category { get; set; }
    /// <summary>
    /// cost and balance are ints, so either is 0 when its key is absent.
    /// </summary>
    public int cost { get; set; }
    public int balance { get; set; }
}

public class ReviveJSON
{
    /// <summary>
    /// No status default; status stays null if the reply omits it.
    /// </summary>
    public ReviveJSON() { }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    public ReviveData data { get; set; }
}

public class ReviveData
{
    public ReviveData() { }
    public int credit { get; set; }
}

public class LinkRewardData
{
    public LinkRewardData() { }
    public int credit { get; set; }
}

public class LinkRewardJSON
{
    /// <summary>
    /// No status default; status stays null if the reply omits it.
    /// </summary>
    public LinkRewardJSON() { }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    public LinkRewardData data { get; set; }
}

public class BalanceJSON
{
    public BalanceJSON() { }
    /// <summary>
    /// Despite the JSON suffix, this is not an envelope: it serves as the data payload of
    /// GearPurchaseJSON, holding a credit balance with an item name and category.
    /// </summary>
    public int credit_balance { get; set; }
    public string item_name { get; set; }
    public string category { get; set; }
}
public class GearPurchaseJSON
{ 
    /// <summary>
    /// Envelope with no status default whose data is the BalanceJSON payload.
    /// </summary>
    public GearPurchaseJSON() { }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    public BalanceJSON data { get; set; }
}

public class LuckyChestResult
{ 
    public LuckyChestResult() { }
    public string status { get; set; }
    public string result { get; set; }
    public string description { get; set; }
    /// <summary>
    /// No status default; data holds the message, image and credit_balance fields below.
    /// </summary>
    public LuckyChestData data { get; set; }
}

public class LuckyChestData
{
    public LuckyChestData() { }
    public string message { get; set; }
    public string image { get; set; }
    /// <summary>
    /// An int, so a missing credit_balance reads as 0.
    /// </summary>
    public int credit_balance { get; set; }
}
