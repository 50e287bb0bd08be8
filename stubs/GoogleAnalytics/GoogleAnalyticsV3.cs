// Stand-in for the Google Analytics Plugin for Unity (GoogleAnalyticsV3, AppViewHitBuilder): screen
// hits are printed, not sent. The game reaches the tracker only through GoogleAnalyticsV3.instance.
using System;
using System.Collections.Generic;
using System.Linq;

public class GoogleAnalyticsV3
{
	public static GoogleAnalyticsV3 instance { get; } = new GoogleAnalyticsV3();

	public void LogScreen(AppViewHitBuilder builder)
	{
		Console.WriteLine("[GoogleAnalytics] LogScreen " + builder.screenName
			+ string.Concat(builder.dimensions.Select(d => " cd" + d.Key + "=" + d.Value))
			+ string.Concat(builder.metrics.Select(m => " cm" + m.Key + "=" + m.Value)));
	}

	/// <summary>
	/// Nothing is queued in this stub, so dispatching only prints a line; the plugin sends the hits
	/// it has queued.
	/// </summary>
	public void DispatchHits() { Console.WriteLine("[GoogleAnalytics] DispatchHits"); }
}

public class AppViewHitBuilder
{
	internal string screenName = "";
	internal readonly SortedDictionary<int, string> dimensions = new SortedDictionary<int, string>();
	internal readonly SortedDictionary<int, string> metrics = new SortedDictionary<int, string>();

	public AppViewHitBuilder SetScreenName(string screenName) { this.screenName = screenName; return this; }
	public AppViewHitBuilder SetCustomDimension(int dimensionNumber, string value) { dimensions[dimensionNumber] = value; return this; }
	public AppViewHitBuilder SetCustomMetric(int metricNumber, string value) { metrics[metricNumber] = value; return this; }
}
