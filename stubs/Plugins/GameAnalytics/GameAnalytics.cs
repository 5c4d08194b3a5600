// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK.GameAnalytics): events are accepted and logged, one line each.
namespace GameAnalyticsSDK
{
	public static class GameAnalytics
	{
		public static void Initialize()
		{
			UnityEngine.Debug.Log("[GameAnalytics] Initialize");
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
		{
			Log(string.Format("ProgressionEvent {0} {1}", progressionStatus, progression01));
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score)
		{
			Log(string.Format("ProgressionEvent {0} {1} score={2}", progressionStatus, progression01, score));
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
		{
			Log(string.Format("ProgressionEvent {0} {1}:{2}", progressionStatus, progression01, progression02));
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
		{
			Log(string.Format("ProgressionEvent {0} {1}:{2} score={3}", progressionStatus, progression01, progression02, score));
		}

		public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03, int score)
		{
			Log(string.Format("ProgressionEvent {0} {1}:{2}:{3} score={4}", progressionStatus, progression01, progression02, progression03, score));
		}

		public static void NewDesignEvent(string eventName)
		{
			Log(string.Format("DesignEvent {0}", eventName));
		}

		public static void NewDesignEvent(string eventName, float eventValue)
		{
			Log(string.Format("DesignEvent {0} value={1}", eventName, eventValue));
		}

		public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
		{
			Log(string.Format("ResourceEvent {0} {1} amount={2} itemType={3} itemId={4}", flowType, currency, amount, itemType, itemId));
		}

		private static void Log(string line)
		{
			UnityEngine.Debug.Log("[GameAnalytics] " + line);
		}
	}
}
