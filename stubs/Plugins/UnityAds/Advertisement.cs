// Stand-in for the Unity Ads service (UnityEngine.Advertisements): always initialized and ready; an ad shows and finishes at once.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	/// <summary>
	/// The service is set up by the engine from the project's settings, as the built-in Unity Ads is:
	/// it is initialized from the start, every placement is ready, and Show calls back Finished before returning.
	/// </summary>
	public static class Advertisement
	{
		public static bool isSupported
		{
			get { return true; }
		}

		public static bool isInitialized
		{
			get { return true; }
		}

		public static bool debugMode { get; set; }

		public static bool IsReady()
		{
			return true;
		}

		public static bool IsReady(string placementId)
		{
			return true;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Debug.Log(string.Format("[UnityAds] {0} shown: {1}", placementId, ShowResult.Finished));
			if(showOptions != null && showOptions.resultCallback != null)
				showOptions.resultCallback(ShowResult.Finished);
		}
	}
}
