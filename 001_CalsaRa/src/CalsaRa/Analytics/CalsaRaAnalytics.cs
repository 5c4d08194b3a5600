/*
 * Static front for GameAnalytics events. Initialize starts the SDK only when the scene holds a
 * GameObject named "GameAnalytics", and records that in a flag. Every event method first writes
 * its arguments to XKLog under the "Analytics" tag. It then forwards to the matching GameAnalytics
 * call only if that flag is set, so events sent before Initialize, or in scenes lacking that
 * object, are logged but not sent.
 */
using UnityEngine;
using JalbeVio;

namespace CalsaRa.Analytics
{
	public static class CalsaRaAnalytics
	{
        public const string c_Tag = "Analytics";

        /// <summary>
        /// Stays false unless Initialize found the GameAnalytics object. Nothing in this class
        /// resets it, so after one successful Initialize, forwarding stays on.
        /// </summary>
        private static bool s_Initialized = false;
        public static void Initialize()
        {
			// GameObject.Find only sees active objects, so an inactive or missing GameAnalytics
			// object leaves the SDK uninitialized and every event log-only.
			if(GameObject.Find("GameAnalytics"))
            {
                GameAnalyticsSDK.GameAnalytics.Initialize();
                s_Initialized = true;
            }
		}

		public static void NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus progressionStatus, string progression01)
        {
            // Logging comes before the flag check, so events stay visible in the logs even when
            // the SDK is off.
            XKLog.LB(c_Tag, "progressionStatus", progressionStatus, "progression01", progression01);
            if (!s_Initialized) return;

			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(progressionStatus, progression01);
		}
		
		public static void NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus progressionStatus, string progression01, int score)
        {
            XKLog.LB(c_Tag, "progressionStatus", progressionStatus, "progression01", progression01, "score", score);
            if (!s_Initialized) return;

			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(progressionStatus, progression01, score);
		}

		public static void NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            XKLog.LB(c_Tag, "progressionStatus", progressionStatus, "progression01", progression01, "progression02", progression02);
            if (!s_Initialized) return;

			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(progressionStatus, progression01, progression02);
		}

		public static void NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
        {
            XKLog.LB(c_Tag, "progressionStatus", progressionStatus, "progression01", progression01, "progression02", progression02, "score", score);
            if (!s_Initialized) return;

			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(progressionStatus, progression01, progression02, score);
		}

		/// <summary>
		/// Here the three-level progression overload exists only with a score argument.
		/// </summary>
		public static void NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score)
        {
            XKLog.LB(c_Tag, "progressionStatus", progressionStatus, "progression01", progression01, "progression02", progression02, "progression03", progression03, "score", score);
            if (!s_Initialized) return;

			GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(progressionStatus, progression01, progression02, progression03, score);
		}

		public static void NewDesignEvent(string eventName)
        {
            XKLog.LB(c_Tag, "eventName", eventName);
            if (!s_Initialized) return;

			GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName);
		}

		public static void NewDesignEvent(string eventName, float eventValue)
        {
            XKLog.LB(c_Tag, "eventName", eventName, "eventValue", eventValue);
            if (!s_Initialized) return;

			GameAnalyticsSDK.GameAnalytics.NewDesignEvent(eventName, eventValue);
		}

		public static void NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            XKLog.LB(c_Tag, "currency", currency, "amount", amount, "itemType", itemType, "itemType", itemType, "itemId", itemId);
            if (!s_Initialized) return;

			GameAnalyticsSDK.GameAnalytics.NewResourceEvent(flowType, currency, amount, itemType, itemId);
		}
	}
}
