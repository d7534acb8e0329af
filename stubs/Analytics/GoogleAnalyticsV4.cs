// Stand-in for the Google Analytics V4 Unity plugin (GoogleAnalyticsV4): records the events it is given; no network.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	public static List<string> events = new List<string>();

	public string bundleVersion;

	public void StartSession() { Record("StartSession " + bundleVersion); }

	public void StopSession() { Record("StopSession"); }

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		Record("LogEvent " + eventCategory + "/" + eventAction + "/" + eventLabel + "/" + value);
	}

	static void Record(string e)
	{
		events.Add(e);
		Debug.Log("GoogleAnalyticsV4: " + e);
	}
}
