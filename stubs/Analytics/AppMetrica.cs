// Stand-in for the Yandex AppMetrica Unity SDK (AppMetrica): records the events it is given; no network.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AppMetrica
{
	public static List<string> events = new List<string>();
	static readonly AppMetrica instance = new AppMetrica();

	public static AppMetrica Instance { get { return instance; } }

	public void ReportEvent(string message) { Record(message); }

	// Parameters are written sorted by key: "name {key=value, ...}".
	public void ReportEvent(string message, Hashtable parameters)
	{
		List<string> parts = new List<string>();
		if (parameters != null) {
			foreach (DictionaryEntry kv in parameters) parts.Add(kv.Key + "=" + kv.Value);
		}
		parts.Sort(StringComparer.Ordinal);
		Record(message + " {" + string.Join(", ", parts) + "}");
	}

	static void Record(string e)
	{
		events.Add(e);
		Debug.Log("AppMetrica: " + e);
	}
}
