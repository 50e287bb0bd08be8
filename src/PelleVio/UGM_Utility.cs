/*
 * Android bridging and small helpers for a Unity game: text sharing through a system chooser,
 * carrier lookup through a Java helper, string normalizing, real-time waiting and string-to-stream
 * conversion. CheckCurrentTelco starts getCurrentTelcoName, which posts the lookup to the Android
 * UI thread, then polls the two shared fields until the callback marks the name as set.
 */
using System.Text.RegularExpressions;
using System.Collections;
using System;
using UnityEngine;
using System.IO;
using UnityEngine.Events;

namespace PelleVio
{
    public class UGM_Utility
    {
        // Written by the UI-thread callback of getCurrentTelcoName, read by CheckCurrentTelco.
        private string acquired_carrier_name = string.Empty;
        private bool carrier_name_acquired = false;

        /// <summary>
        /// Wraps a text/plain ACTION_SEND intent carrying subject and body in a chooser titled
        /// "Share Via" and starts it from the given activity.
        /// </summary>
        public void ShareMessage(UnityEngine.AndroidJavaObject currentActivity, string subject, string body)
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            intentObject.Call<AndroidJavaObject>("setType", "text/plain");
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), body);
            AndroidJavaObject intentChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share Via");

            currentActivity.Call("startActivity", intentChooser);
        }

        public void iOSShareMessage(string body)
        {
        }

        /// <summary>
        /// Drops every character that is not an ASCII letter or digit, then lowercases, so "Ab-1
        /// é!" becomes "ab1".
        /// </summary>
        public string AlphaNumericRegexToLowerInvariant(string unregexed_string)
        {
            return new Regex("[^a-zA-Z0-9]").Replace(unregexed_string, string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// Uses the real-time clock, so it still ends while Time.timeScale is zero; a non-positive
        /// duration ends at once.
        /// </summary>
        public IEnumerator WaitForRealSecondsRoutine(float seconds)
        {
            float timeout = Time.realtimeSinceStartup + seconds;

            while (Time.realtimeSinceStartup < timeout) yield return null;
        }

        /// <summary>
        /// Gives the Java helper the current activity as context, then reads the carrier name
        /// synchronously on the calling thread.
        /// </summary>
        public string GetTelcoName()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaClass melrevexUtils = new AndroidJavaClass("com.melrevex.telcomanager.MainActivity");

            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject _melrevexUtils = melrevexUtils.CallStatic<AndroidJavaObject>("instance");
            _melrevexUtils.Call("setContext", currentActivity);

            return _melrevexUtils.Call<string>("AccessCarrierName");
        }

        private Tuple<string, bool> getCurrentTelcoName()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaClass melrevexUtils = new AndroidJavaClass("com.melrevex.telcomanager.MainActivity");

            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject _melrevexUtils = melrevexUtils.CallStatic<AndroidJavaObject>("instance");
            _melrevexUtils.Call("setContext", currentActivity);

            // The read runs later on the UI thread, so the tuple below reflects it only if the
            // callback has already run.
            currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
				acquired_carrier_name = _melrevexUtils.Call<string>("AccessCarrierName");
				carrier_name_acquired = true;
            }));

            return Tuple.Create(acquired_carrier_name, carrier_name_acquired);
        }

        public IEnumerator CheckCurrentTelco(UnityAction<bool> isContestTelco = null)
        {
            // Lets one frame pass before the lookup starts.
            yield return null;

            bool carrier_name_acquired = false;
            string carrier_name = string.Empty;

            var currentTelcoTuple = getCurrentTelcoName();

            carrier_name = currentTelcoTuple.Item1;
            carrier_name_acquired = currentTelcoTuple.Item2;

            // When the UI-thread callback has not run yet, this loop waits in 0.2 second steps
            // until it has set the fields.
            while(!carrier_name_acquired)
            {
                yield return WaitForRealSecondsRoutine(.2F);
                carrier_name = acquired_carrier_name;
                // this. reads the field rather than the shadowing local.
                carrier_name_acquired = this.carrier_name_acquired;
            }

            // Compares case-insensitively with the text of ContestTelco; without a callback the
            // result is dropped.
            if (isContestTelco != null)
                isContestTelco(carrier_name.Equals(Singleton<PelleVio>.Instance.ContestTelco.ToString(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The writer is flushed but not disposed, since disposing it would close the stream;
        /// rewinding lets the caller read from the start, and "hi" yields two UTF-8 bytes.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
