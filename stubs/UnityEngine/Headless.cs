// Stand-in for the Unity engine (UnityEngine): Headless, the non-Unity entry the host and tests use to run frames (the Unity player's loop).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Headless
	{
		// BOMBOOM_DATA (default ./data), absolute, created if missing: PlayerPrefs, logs, stores.
		public static string dataPath;
		public static float frameStep = 1f / 30f;
		public static List<string> log = new List<string>();
		public static List<string> openedUrls = new List<string>();
		// BOMBOOM_HOSTS "name=127.0.0.1:8080,other=127.0.0.1:9000": hosts WWW may reach, and where.
		public static Dictionary<string, string> hosts = new Dictionary<string, string>();
		internal static SystemLanguage language;
		static bool verbose;

		static Headless()
		{
			ReadEnvironment();
			// a crash: the report CrashReport.reports gives on the next start
			AppDomain.CurrentDomain.UnhandledException += (s, e) => {
				Directory.CreateDirectory(Path.Combine(dataPath, "crashes"));
				File.WriteAllText(Path.Combine(dataPath, "crashes", DateTime.UtcNow.Ticks + ".txt"), e.ExceptionObject.ToString());
			};
		}

		// One frame: time advances; next-frame callbacks; pending Starts; Updates; due Invokes; coroutines; Rigidbody2D motion; deferred Destroys.
		public static void Frame() { Scene.Frame(); }

		// Frames until that much game time has passed (at least one).
		public static void Run(float seconds)
		{
			int n = (int)Math.Ceiling(seconds / frameStep - 1e-4);
			if (n < 1) n = 1;
			for (int i = 0; i < n; i++) Scene.Frame();
		}

		// Calls that message (e.g. OnApplicationFocus true, OnApplicationPause, OnApplicationQuit) on every active, enabled behaviour that has it.
		public static void SendMessageToAll(string method, object arg = null) { Scene.SendMessageToAll(method, arg); }

		// The scene's live root objects in creation order (templates excluded).
		public static List<GameObject> Roots() { return Scene.Roots(); }

		// Destroys the whole scene at once and forgets time, invokes, coroutines, log, opened URLs and loaded PlayerPrefs; re-reads the environment.
		public static void Reset()
		{
			Scene.Reset();
			PlayerPrefs.Forget();
			Debug.ResetHandler();
			UnityEngine.Advertisements.Advertisement.ResetForTest();
			log.Clear();
			openedUrls.Clear();
			ReadEnvironment();
		}

		static void ReadEnvironment()
		{
			string data = Environment.GetEnvironmentVariable("BOMBOOM_DATA");
			dataPath = Path.GetFullPath(string.IsNullOrEmpty(data) ? "./data" : data);
			Directory.CreateDirectory(dataPath);
			string lang = Environment.GetEnvironmentVariable("BOMBOOM_LANG") ?? "";
			language = lang.StartsWith("ru", StringComparison.OrdinalIgnoreCase) ? SystemLanguage.Russian : SystemLanguage.English;
			verbose = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BOMBOOM_VERBOSE"));
			hosts = new Dictionary<string, string>();
			foreach (string pair in (Environment.GetEnvironmentVariable("BOMBOOM_HOSTS") ?? "").Split(',')) {
				int eq = pair.IndexOf('=');
				if (eq > 0) hosts[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
			}
		}

		internal static void AddLog(string line)
		{
			lock (log) {
				log.Add(line);
				if (log.Count > 500) log.RemoveRange(0, log.Count - 500);
			}
			if (verbose) Console.Error.WriteLine(line);
		}
	}
}
