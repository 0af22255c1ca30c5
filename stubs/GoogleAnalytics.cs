// Stand-in for the analytics service the game reports to: it sends nothing, only records each
// event and writes it to the log.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalytics
{
	public static readonly GoogleAnalytics Instance = new GoogleAnalytics();

	/// <summary>The version the game shows on its menu and in bug reports.</summary>
	public string AppVersion = "1.0";

	public readonly List<string> Events = new List<string>();

	public static void LogEvent(string category, string value)
	{
		Instance.Events.Add(category + ":" + value);
		Debug.Log("[analytics] " + category + " " + value);
	}
}
