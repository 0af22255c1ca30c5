// Stand-in for the analytics service the game reports to: it sends nothing, only writes each
// event to the log.
using UnityEngine;

public class GoogleAnalytics
{
	public static readonly GoogleAnalytics Instance = new GoogleAnalytics();

	/// <summary>The version the game shows on its menu and in bug reports.</summary>
	public string AppVersion = "1.0";

	public static void LogEvent(string category, string value)
	{
		Debug.Log("[analytics] " + category + " " + value);
	}
}
