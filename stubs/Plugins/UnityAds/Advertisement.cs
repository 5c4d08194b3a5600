// Stand-in for the Unity Ads service (UnityEngine.Advertisements): initialized from the start; its ad loads when the game first asks and is ready from the next frame; an ad shows and finishes at once.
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
	/// it is initialized from the start, its ad starts loading when the game first asks whether it is ready and has loaded by
	/// the next frame, and Show calls back Finished before returning.
	/// </summary>
	public static class Advertisement
	{
		private static int s_AskedFrame = -1;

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
			return IsReady(null);
		}

		public static bool IsReady(string placementId)
		{
			if(s_AskedFrame < 0 || Time.frameCount < s_AskedFrame)	// the first ask (a frame count gone back is a new start of the player)
				s_AskedFrame = Time.frameCount;
			return Time.frameCount > s_AskedFrame;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			Debug.Log(string.Format("[UnityAds] {0} shown: {1}", placementId, ShowResult.Finished));
			if(showOptions != null && showOptions.resultCallback != null)
				showOptions.resultCallback(ShowResult.Finished);
		}
	}
}
