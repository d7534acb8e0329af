// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): no ad is ready unless a test's own call makes one ready.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
	public static class Advertisement
	{
		static readonly Dictionary<string, ShowResult> ready = new Dictionary<string, ShowResult>();

		public static bool IsReady(string placementId) { return placementId != null && ready.ContainsKey(placementId); }

		// Reports the result to resultCallback on the next frame, once (Failed when no ad is ready).
		public static void Show(string placementId, ShowOptions showOptions)
		{
			ShowResult result;
			if (placementId == null || !ready.TryGetValue(placementId, out result)) result = ShowResult.Failed;
			Debug.Log("Advertisement.Show(" + placementId + "): " + result);
			if (showOptions == null || showOptions.resultCallback == null) return;
			Action<ShowResult> callback = showOptions.resultCallback;
			Scene.NextFrame(() => callback(result));
		}

		// Non-Unity: makes the placement ready; every later Show of it reports `result` (until Headless.Reset).
		public static void MakeReadyForTest(string placement, ShowResult result) { ready[placement] = result; }

		internal static void ResetForTest() { ready.Clear(); }
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public enum ShowResult
	{
		Failed = 0,
		Skipped = 1,
		Finished = 2
	}
}
