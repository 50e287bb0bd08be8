// Stand-in for the AppsFlyer SDK for Unity (AppsFlyer): set-up and tracked events are printed, not sent.
using System;
using System.Collections.Generic;
using System.Linq;

public class AppsFlyer
{
	public static void setAppsFlyerKey(string key) { Console.WriteLine("[AppsFlyer] setAppsFlyerKey " + key); }
	public static void setAppID(string appleAppId) { Console.WriteLine("[AppsFlyer] setAppID " + appleAppId); }
	public static void init(string devKey) { Console.WriteLine("[AppsFlyer] init " + devKey); }
	public static void trackEvent(string eventName, string eventValue) { Console.WriteLine("[AppsFlyer] trackEvent " + eventName + " " + eventValue); }
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		Console.WriteLine("[AppsFlyer] trackRichEvent " + eventName + (eventValues == null ? "" : string.Concat(eventValues.Select(kv => " " + kv.Key + "=" + kv.Value))));
	}
}
