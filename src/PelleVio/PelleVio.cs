/*
 * Holds per-carrier configuration and device helpers behind a singleton. Serialized TelcoData
 * entries are looked up by carrier, and the connection type is updated from string messages. Start
 * fetches the Android activity and a native utility object, binds them, and asks the native side
 * whether the device is rooted. A coroutine pings ServerURL for up to five seconds to judge
 * connection stability, and ObscuredPrefs are saved on quit.
 */
using System.Collections;
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Events;

namespace PelleVio
{
    public class PelleVio : Singleton<PelleVio>
    {

		[SerializeField]
		string ServerURL;
		[SerializeField]
		string GameID;

		public bool isSubscribeUser { get; set;}

		[SerializeField]
		public TELCO_HOST ContestTelco;
		[SerializeField]
		public TELCO_HOST EditorTelco;
		[SerializeField]
		public TelcoData[] TelcoDataAry;

		/// <summary>
		/// Holds the default TELCO_HOST value until SetExistingTelco is called.
		/// </summary>
		TELCO_HOST existingTelco;

		public void SetExistingTelco (TELCO_HOST telco) {
			this.existingTelco = telco;
		}
		public TELCO_HOST GetExistingTelco () {
			return existingTelco;
		}



		AndroidJavaObject _melrevexUtils;
		AndroidJavaObject _currentActivity;

        /// <summary>
        /// Starts as NO_CONNECTION and changes only through OnNetworkTypeChange; GetConnection
        /// reads reachability but never writes this field.
        /// </summary>
        CONNECTION_TYPE connectionType = CONNECTION_TYPE.NO_CONNECTION;

        [Obsolete("Method1 is deprecated, new API no required GameId.")]
		public string GetGameID (){
			return GameID;
		}

		public string GetServerURL () {
			return ServerURL;
		}

		void Awake(){
			checkConfigFile();
		}

        void Start() {
            bool rootDevice = false;

			AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaClass RootDetection = new AndroidJavaClass ("com.melrevex.telcomanager.RootDetection");

			// _currentActivity and _melrevexUtils stay null until Start runs, so GetDeviceInfo and
			// shareMessage depend on Start having run.
			_currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			_melrevexUtils = RootDetection.CallStatic<AndroidJavaObject>("instance");
			_melrevexUtils.Call ("setContext", _currentActivity);
			rootDevice = check_RootDevices ();
        }
			

        void checkConfigFile(){
		}

		/// <summary>
		/// Logs only when Debug.isDebugBuild is true, so release player builds drop the message.
		/// </summary>
		public static void DebugLog(string msg){
			if(Debug.isDebugBuild){
				Debug.Log(msg);
			}
		}

        public string GetDeviceInfo(){
			return _melrevexUtils.Call<string>("getDeviceInfo");
        }

        public CONNECTION_TYPE GetConnectionType () {
            return connectionType;
        }

        /// <summary>
        /// Must be run with StartCoroutine. It polls every 0.1 s until the ping finishes or five
        /// seconds of Time.time pass, then calls the callback once; for example, a start at time 10
        /// gives up at about 15.
        /// </summary>
        public IEnumerator IsConnectionStable(Action<bool> callback){
            Ping pingMasterServer = new Ping(ServerURL);
            float startTime = Time.time;

            while (!pingMasterServer.isDone && Time.time < (startTime + 5)) {
                yield return new WaitForSeconds(0.1f);
            }

            // A ping still pending after the window, or done without a reply, reports false.
            if( pingMasterServer.isDone && pingMasterServer.time >= 0 ){
                callback(true);
            }else{
                callback(false);
            }
        }

        /// <summary>
        /// Maps LAN reachability to WIFI and carrier data to DATA; anything else counts as
        /// NO_CONNECTION.
        /// </summary>
        CONNECTION_TYPE GetConnection () {
            switch (Application.internetReachability) {
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    return CONNECTION_TYPE.WIFI;
                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    return CONNECTION_TYPE.DATA;
                default:
                    return CONNECTION_TYPE.NO_CONNECTION;
            }
        }

        /// <summary>
        /// Matches exact, case-sensitive strings, so a value such as "wifi" leaves connectionType
        /// unchanged; a null argument throws on Equals.
        /// </summary>
        public void OnNetworkTypeChange(string connectionType) {
            if (connectionType.Equals("WIFI")) {
                this.connectionType = CONNECTION_TYPE.WIFI;
            } else if(connectionType.Equals("Mobile")) {
                this.connectionType = CONNECTION_TYPE.DATA;
            } else if (connectionType.Equals("NoConnection")) {
                this.connectionType = CONNECTION_TYPE.NO_CONNECTION;
            }
        }

		/// <summary>
		/// Uses a local instance that hides the field and returns whatever the native
		/// isDeviceRooted call reports.
		/// </summary>
		bool check_RootDevices(){
			AndroidJavaClass unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaClass RootDetection = new AndroidJavaClass ("com.melrevex.telcomanager.RootDetection");

			AndroidJavaObject _melrevexUtils = RootDetection.CallStatic<AndroidJavaObject>("instance");
			bool rooted = _melrevexUtils.Call<bool>("isDeviceRooted");

			return rooted;
		}

		/// <summary>
		/// Returns true if any listed path exists; the loop keeps checking after a match, which
		/// does not change the result.
		/// </summary>
		bool check_jailbroken(){
			string[] SuspiciousAppPath=new string[]{   
				"/Applications/Cydia.app",
				"/private/var/lib/cydia",
				"/private/var/tmp/cydia.log",
				"/System/Library/LaunchDaemons/com.saurik.Cydia.Startup.plist",
				"/usr/libexec/sftp-server",
				"/usr/bin/sshd",
				"/usr/sbin/sshd",
				"/Applications/FakeCarrier.app",
				"/Applications/SBSettings.app",
				"/Applications/WinterBoard.app",
			};

			int i;
			bool isJailBroken=false;
			for(i=0;i<SuspiciousAppPath.Length;i++)
			{
				if(System.IO.File.Exists(SuspiciousAppPath[i]))
				{
					isJailBroken=true;
				}
			}
          
			return isJailBroken;
		}


        #region Mobile Scripting region
		/// <summary>
		/// Created with the field initializer, so it exists before Start, while the
		/// _currentActivity that shareMessage passes does not.
		/// </summary>
		UGM_Utility mUtility = new UGM_Utility();
		public void shareMessage(string title, string message){
			mUtility.ShareMessage(_currentActivity, title, message);
		}

		public string GetTelco()
		{
			return mUtility.GetTelcoName();
		}
        /// <summary>
        /// The answer comes through the callback from a coroutine started on this object, not as a
        /// return value.
        /// </summary>
        public void IsContestTelco(UnityEngine.Events.UnityAction<bool> isContestTelco)
        {
            StartCoroutine(mUtility.CheckCurrentTelco(isContestTelco));
        }
		/// <summary>
		/// Flushes ObscuredPrefs at quit so values written through it are kept.
		/// </summary>
		public void OnApplicationQuit () {
            ObscuredPrefs.Save();
		}
		#endregion

        #region Package Receive Notification
        public void OnMessageReceivedCode(string message) {
            Debug.Log ("%%%% message from notification");
		}
		#endregion

		/// <summary>
		/// FENTETOR reads entry 1 and every other carrier reads entry 0, so TelcoDataAry needs two
		/// entries whenever FENTETOR can be requested.
		/// </summary>
		public TelcoData GetTelcoData ( TELCO_HOST telcoHost) {
			switch (telcoHost) {
				case TELCO_HOST.FENTETOR:
					// With fewer than two entries this index throws IndexOutOfRangeException.
					return TelcoDataAry [1];
				case TELCO_HOST.LORROLIA:
				case TELCO_HOST.TELDERIA:
				case TELCO_HOST.QUALAZO:
				default:
					return TelcoDataAry [0];
			}
		}

	}

}
