// Stand-in for Firebase Analytics (Firebase.Analytics.FirebaseAnalytics): events are printed, not sent.
using System;

namespace Firebase.Analytics
{
	public static class FirebaseAnalytics
	{
		public static void LogEvent(string name, string parameterName, string parameterValue)
		{
			Console.WriteLine("[Firebase] LogEvent " + name + " " + parameterName + "=" + parameterValue);
		}
	}
}
