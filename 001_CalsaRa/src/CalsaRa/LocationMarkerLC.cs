namespace CalsaRa
{
	using UnityEngine;
	using UnitySlippyMap;
	using JalbeVio;

	public sealed class LocationMarkerLC : LocationMarker, IMarkerHome, IMarkerLC
	{
		public enum EBools : byte
		{
			None = 0,
			IsEnabled,             // current marker selected by map scrolling
			HasBeenPlayedToday,
			Count
		}

		private SMarkerInfos	m_Datas;
		private byte			m_BoolsMask;
		private long			m_LastGameDayHere;			// the last time character were here

		// Getter / Setter
		#region IMarkerLC implementation

		public SMarkerInfos Datas
		{
			get { return m_Datas;}
			set { m_Datas = value;}
		}

		public bool IsEnabled
		{
			get { return IsBool(EBools.IsEnabled);}
			set { SetBool(EBools.IsEnabled, value);}
		}

		#endregion

		#region IMarkerHome implementation

		public long LastGameDay
		{
			get
			{
				return m_LastGameDayHere;
			}
			set
			{
				m_LastGameDayHere = value;
				SetBool(EBools.HasBeenPlayedToday, value == (long)SystemExtensions.TotalSeconds(System.DateTime.Today));
			}
		}
		public bool HasBeenPlayedToday
		{
			get { return IsBool(EBools.HasBeenPlayedToday); }
		}

		#endregion

		private bool IsBool(EBools b)
		{
			return (byte)(m_BoolsMask & (byte)b) == (byte)b;
		}
		private void SetBool(EBools b, bool value)
		{
			if(value)
			{
				m_BoolsMask |= (byte)b;
			}
			else
			{
				m_BoolsMask &= (byte)(~(byte)b);
			}
		}
		// Should be called by GO button
		public void OnGoBtnPressed()
		{
			GameManager gm = MonoBehaviourPersistantSingleton<GameManager>.Instance;
			gm.UseRandomLevel  = true;
			gm.HasChangeCity   = true;
			gm.KindGps     = GameManager.EKindGPS.UserGPSPosition;

			Singleton<AnalyticsManager>.Instance.NewEvent("UserPositionLevel");

			CalsaRa.Analytics.CalsaRaAnalytics.NewDesignEvent("UserPositionLevel");
		}
		// Should be called when mission is won
		public void OnWinMission()
		{
			++(MonoBehaviourPersistantSingleton<GameManager>.Instance.BonusMissionCount);
		}

		/// <summary>
		/// Enables or disables the marker and its collider.
		/// </summary>
		/// <param name="input">If set to <c>true</c> the marker is enabled.</param>
		public void Activate(bool input)
		{
			// enable collider
			transform.GetChild(0).GetComponent<Collider>().enabled = input;
			IsEnabled = input;
		}
	}
}
