// Stand-in for the AppsFlyer Unity SDK (AppsFlyer): records the events it is given; no network.
using System.Collections.Generic;
using UnityEngine;

public class AppsFlyer
{
	public static List<string> events = new List<string>();

	public static void setAppsFlyerKey(string key) { Record("setAppsFlyerKey " + key); }

	public static void trackAppLaunch() { Record("trackAppLaunch"); }

	public static void trackEvent(string eventName, string eventValue) { Record("trackEvent " + eventName + " " + eventValue); }

	static void Record(string e)
	{
		events.Add(e);
		Debug.Log("AppsFlyer: " + e);
	}
}
