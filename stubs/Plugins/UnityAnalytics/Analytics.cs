// Stand-in for the Unity Analytics service (UnityEngine.Analytics): every event is accepted and logged, one line each.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
		NotInitialized,
		AnalyticsDisabled,
		TooManyItems,
		SizeLimitReached,
		TooManyRequests,
		InvalidData,
		UnsupportedPlatform
	}

	public static class Analytics
	{
		public static AnalyticsResult SetUserId(string userId)
		{
			Debug.Log(string.Format("[Analytics] SetUserId {0}", userId));
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult CustomEvent(string customEventName)
		{
			Debug.Log(string.Format("[Analytics] CustomEvent {0}", customEventName));
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult CustomEvent(string customEventName, Vector3 position)
		{
			Debug.Log(string.Format("[Analytics] CustomEvent {0} {1}", customEventName, position));
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			StringBuilder sb = new StringBuilder();
			if(eventData != null)
			{
				foreach(KeyValuePair<string, object> pair in eventData)
				{
					if(sb.Length > 0)
						sb.Append(", ");
					sb.Append(pair.Key).Append('=').Append(pair.Value);
				}
			}
			Debug.Log(string.Format("[Analytics] CustomEvent {0} {{{1}}}", customEventName, sb));
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			Debug.Log(string.Format("[Analytics] Transaction {0} {1} {2}", productId, amount, currency));
			return AnalyticsResult.Ok;
		}
	}
}
