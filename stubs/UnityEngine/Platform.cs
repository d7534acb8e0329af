// Stand-in for the Unity engine (UnityEngine): Time, Screen, Debug and its log chain, Application, CrashReport and the small enums.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>
		/// Each frame advances by the fixed Headless.frameStep here, whereas Unity's deltaTime is
		/// the measured time of the last frame.
		/// </summary>
		public static float deltaTime { get { return Headless.frameStep; } }

		public static float time { get { return (float)Scene.time; } }
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 640 by 1136 here, whereas Unity reports the actual screen
		/// resolution.
		/// </summary>
		public static int width { get { return 640; } }

		public static int height { get { return 1136; } }
	}

	public interface ILogHandler
	{
		void LogFormat(LogType logType, Object context, string format, params object[] args);
		void LogException(Exception exception, Object context);
	}

	public interface ILogger : ILogHandler
	{
		ILogHandler logHandler { get; set; }
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		static readonly DebugLogger debugLogger = new DebugLogger();

		public static bool isDebugBuild { get { return true; } }

		public static ILogger logger { get { return debugLogger; } }

		public static void Log(object message)
		{
			debugLogger.logHandler.LogFormat(LogType.Log, null, "{0}", message ?? "Null");
		}

		public static void LogError(object message)
		{
			debugLogger.logHandler.LogFormat(LogType.Error, null, "{0}", message ?? "Null");
		}

		internal static void Exception(Exception e, Object context)
		{
			debugLogger.logHandler.LogException(e, context);
		}

		internal static void ResetHandler() { debugLogger.logHandler = new DefaultLogHandler(); }

		sealed class DebugLogger : ILogger
		{
			public ILogHandler logHandler { get; set; } = new DefaultLogHandler();

			public void LogFormat(LogType logType, Object context, string format, params object[] args)
			{
				logHandler.LogFormat(logType, context, format, args);
			}

			public void LogException(Exception exception, Object context)
			{
				logHandler.LogException(exception, context);
			}
		}

		// Keeps the lines in Headless.log (last 500); stderr only with BOMBOOM_VERBOSE.
		sealed class DefaultLogHandler : ILogHandler
		{
			public void LogFormat(LogType logType, Object context, string format, params object[] args)
			{
				string msg = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
				Headless.AddLog("[" + logType + "] " + msg);
			}

			public void LogException(Exception exception, Object context)
			{
				string where = Object.IsAlive(context) ? " (in " + context.name + ")" : "";
				Headless.AddLog("[Exception] " + exception + where);
			}
		}
	}

	public enum SystemLanguage
	{
		English = 10,
		Russian = 30
	}

	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11
	}

	// The headless host stands in for the Android player.
	public static class Application
	{
		public static SystemLanguage systemLanguage { get { return Headless.language; } }

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static string persistentDataPath { get { return Headless.dataPath; } }

		/// <summary>
		/// The URL is only recorded and logged here, whereas Unity opens it in the browser or a
		/// handling app.
		/// </summary>
		public static void OpenURL(string url)
		{
			Headless.openedUrls.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}
	}

	// The crash reports of earlier runs: files crashes/*.txt in the data folder (Headless writes one when the process
	// dies of an exception); Remove deletes the file.
	public sealed class CrashReport
	{
		public readonly string text = "";
		readonly string path;

		internal CrashReport(string path)
		{
			this.path = path;
			text = File.ReadAllText(path);
		}

		public static CrashReport[] reports {
			get {
				string dir = Path.Combine(Headless.dataPath, "crashes");
				if (!Directory.Exists(dir)) return new CrashReport[0];
				string[] files = Directory.GetFiles(dir, "*.txt");
				Array.Sort(files, StringComparer.Ordinal);
				return Array.ConvertAll(files, f => new CrashReport(f));
			}
		}

		public void Remove()
		{
			File.Delete(path);
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}
}
