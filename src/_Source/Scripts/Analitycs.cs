/*
 * Static front end that sends game events to AppsFlyer, Google Analytics and AppMetrica. Awake
 * stores the scene instance in a static field, and every static method reaches the Google
 * Analytics component through it, so Awake must run before any call. StartSession sets up only
 * once, and each sender starts the session itself when it has not run yet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Analitycs : MonoBehaviour {
	public GoogleAnalyticsV4 googleAnalytics;
	private static bool isInitializet;
	private static Analitycs instanse = null;

	public void Awake(){
		instanse = this;
	}

	public static void StartSession(){
		if (isInitializet) {
			return;
		}
		AppsFlyer.setAppsFlyerKey ("YOUR_APPSFLYER_DEV_KEY");
		instanse.googleAnalytics.bundleVersion = LoadAppMediator.instance.version;
		instanse.googleAnalytics.StartSession ();
		AppsFlyer.trackAppLaunch ();
		isInitializet = true;
	}

	public static void StopSession(){
		if (!isInitializet) {
			StartSession ();
		}
		instanse.googleAnalytics.StopSession ();
	}

	public static void sendEsepesialyEvent(string name, string value){
		if (!isInitializet) {
			StartSession ();
		}
		AppsFlyer.trackEvent (name, value);
	}

	public static void senEventToPayementAnalitics(string name, Dictionary<string,object> eventParams = null){
	}

	/// <summary>
	/// Each event carries the current level and the AB config id. The Google Analytics label is
	/// that id, or the level plus "_level" when the id is empty, so level 4 gives "4_level". The
	/// level is also passed as the numeric value.
	/// </summary>
	public static void senEvent(string name, string secondParamName = "", string secondParam = ""){
		if (!isInitializet) {
			StartSession ();
		}
		Hashtable eventParams = new Hashtable ();
		eventParams.Add ("level", Saves.instance.getLevel ().ToString ());
		eventParams.Add ("ABConf", Saves.instance.getABConfigId ());
		if (secondParamName.Length > 0) {
			eventParams.Add (secondParamName, secondParam);
		}
		AppMetrica.Instance.ReportEvent (name, eventParams);

		string eventLabel = Saves.instance.getABConfigId ();
		if (eventLabel.Length == 0) {
			eventLabel = Saves.instance.getLevel ().ToString () + "_level";
		}
		instanse.googleAnalytics.LogEvent (name, eventLabel, secondParam, (long)Saves.instance.getLevel ());
	}
}
