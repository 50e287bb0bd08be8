/*
 * Holds the game's named constants in abstract classes that cannot be instantiated and are read as
 * ClassName.Member. Most are string keys, and a key's value, not its member name, is what gets
 * looked up, so changing a value stops anything saved under the old text from being found.
 * InGameConstants also carries material slot indexes and counts, and LevelNames maps scenes to
 * build indexes.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Variables {
    #region Level keys
    /// <summary>
    /// Fifteen numbered keys plus the bare LV, matching FinalLevel of 15.
    /// </summary>
    public abstract class LevelKeys {
        public const string LV = "LV";
        public const string LV1 = "LV1";
        public const string LV2 = "LV2";
        public const string LV3 = "LV3";
        public const string LV4 = "LV4";
        public const string LV5 = "LV5";
        public const string LV6 = "LV6";
        public const string LV7 = "LV7";
        public const string LV8 = "LV8";
        public const string LV9 = "LV9";
        public const string LV10 = "LV10";
        public const string LV11 = "LV11";
        public const string LV12 = "LV12";
        public const string LV13 = "LV13";
        public const string LV14 = "LV14";
        public const string LV15 = "LV15";
    }
    
    #endregion

    #region Game Variables

    public abstract class GameVariables {
        public const string CurrentScore = "CURRENTSCORE";
        public const string CurrentPoints = "CURRENTPOINTS";
        public const string Level = "LEVEL";
        public const string RoundID = "ROUNDID";
        public const string ReviveCount = "REVIVECOUNT";
        public const string DistanceTravelled = "DISTANCETRAVELLED";
        public const string Stage = "STAGE";
        public const string CarryOverXPos = "CARRYOVERXPOS";
        public const string CarSelection = "CARSELECTION";
        public const string NewSession = "NEWSESSION";
        public const string LogoTiming = "LOGOTIMING";
        public const string Launch = "LAUNCH";

        public const string UseHeadstart = "USEHEADSTART";
        public const string UseSafetyGear = "USESAFETYGEAR";
        public const string UseMagnetBoost = "USEMAGNETBOOST";
        public const string UseEnergyBoost = "USEENERGYBOOST";
    }
    
    #endregion

    #region Saved in Prefs Values

    #region Settings
    
    public abstract class Settings {

        /* USER SETTINGS */
        public const string SFX = "SFX";
        public const string BGM = "BGM";
        public const string Vibration = "VIBRATION";
        /// <summary>
        /// TutorialManager reads this same text as a literal with ObscuredPrefs.GetBool, defaulting
        /// to true, so both must change together.
        /// </summary>
        public const string Tilt = "TILT";
    }

    #endregion

    #region Account Management Variables

    public abstract class AccountManagementVariables {
        /* PLAYER DETAILS */
        public const string Token = "TOKEN";
        public const string UserID = "USERID";
        public const string DisplayName = "DISPLAYNAME";
        public const string FreeCreditsClaimed = "FREECREDITSCLAIMED";
        public const string HighScore = "HIGHSCORE";
        public const string Credits = "CREDITS";
        public const string MSISDN = "MSISDN";
        public const string EquippedJersey = "EQUIPPEDJERSEY";
        public const string EquippedShoe = "EQUIPPEDSHOE";
        public const string EquippedSocks = "EQUIPPEDSOCKS";
        public const string EquippedHairband = "EQUIPPEDHAIRBAND";
        public const string NameUpdated = "NAMEUPDATED";
        public const string AccountStatus = "ACCOUNTSTATUS";
        public const string FacebookID = "FACEBOOKID";
        public const string DailyGemsClaimed = "DAILYGEMSCLAIMED";
        public const string FirebaseToken = "FIREBASETOK;EN";
        public const string IsLinkedTelco = "isTelcoLink";
    }

    #endregion

    #region API Variables

    public abstract class APIVariables {
        /* API DETAILS */
        public const string Version = "VERSION";
    }

    #endregion

    #region Preferences

    public abstract class Preferences {
        /* INVENTORY DETAILS */
        public const string LinkedPlayer = "LINKEDPLAYER";
        public const string ReturningPlayer = "RETURNINGPLAYER";

        /* NOTIFICATION */
        public const string DontAskAgain = "DONTSASKAGAIN";

        /* TUTORIALS */
        public const string LevelKey = "LEVELKEY";

        /* CHARACTER SELECTION */
        public const string SelectedCharacter = "SELECTEDCHARACTER";

        /// <summary>
        /// TutorialManager writes and checks the literal SHOWTUTORIAL rather than this constant;
        /// its mere presence hides the tutorial in the Game scene.
        /// </summary>
        public const string ShowTutorial = "SHOWTUTORIAL";
    }

    #endregion

    #region Game Constants

    /// <summary>
    /// Mixes string keys with numeric constants used directly in code.
    /// </summary>
    public abstract class InGameConstants {

        /* DEBUG */
        public const string MobileWebLink = "MOBILEWEBLINK";
        public const string EnableCashShop = "ENABLECASHSHOP";

        /* GEMS */
        public const string GemCurrencyID = "premium_leagueofstrikers";

        /* VERSIONING */
        public const string CurrentGameVersion = "14";

        public const string BundleIdentifier = "com.melrevex.leagueofstrikers";

        public const string Acquiring = "ACQUIRING";
        public const string Retry = "RETRY";

        /// <summary>
        /// The standard HTTP header name for credentials.
        /// </summary>
        public const string HeaderKey = "Authorization";

        /// <summary>
        /// Material slots on the dress model that SetupPlayerModel overwrites; they must match the
        /// renderer's material order, and slot 0 is left alone.
        /// </summary>
        public const int HairbandMaterialIndex = 1;
        public const int JerseyMaterialIndex = 2;
        public const int SocksMaterialIndex = 3;
        public const int ShoeMaterialIndex = 4;

        public const int DailyGemCount = 2;
        public const int FinalLevel = 15;

        public const float CoinSpawnHorizontalVariance = 3f;
    }

    #endregion

    #region Level Names

    /// <summary>
    /// Build indexes compared with OnLevelWasLoaded's level argument; they must follow the scene
    /// order in the build settings.
    /// </summary>
    public abstract class LevelNames {
        public const int Launch = 0;
        public const int Login = 1;
        public const int Menu = 2;
        /// <summary>
        /// SmoothLogoAnimation destroys itself when this index loads.
        /// </summary>
        public const int Game = 3;
    }

    #endregion

    #endregion
}
