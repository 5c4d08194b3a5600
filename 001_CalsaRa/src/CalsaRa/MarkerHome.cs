/*
 * Home-type map marker that adds a last-played day on top of MarkerLC and keeps a played-today
 * flag in the same inherited bit mask. Pressing Go stamps today's day, which sets that flag, and
 * requests a random level with a city change. Winning disables the marker and increments the bonus
 * mission count.
 */
namespace CalsaRa
{
	using System;
	using UnityEngine;
	using UnitySlippyMap;
	using JalbeVio;

	public abstract class MarkerHome : MarkerLC, IMarkerHome
	{
		/// <summary>
		/// Values extend MarkerLC.EBools: ParentCount is 1, so HasBeenPlayedToday is 2, a separate
		/// bit from IsEnabled's 1.
		/// </summary>
		public enum EMarkerHomeBools : byte
		{
			None = 0,
			ParentCount = (byte)EBools.Count - 1, // To be always counted as a child of "MarkerlC"
			HasBeenPlayedToday = ParentCount + 1,
			Count
		}

		private const	string c_EnabledAnimationName = "MarkerHome_Enabled";

		private long		m_LastGameDayHere;			// the last time character were here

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
				// The flag is computed only here, so it reflects the day of the last assignment
				// and does not clear itself when the date changes.
				SetBool(EMarkerHomeBools.HasBeenPlayedToday, value == (long)SystemExtensions.TotalSeconds(DateTime.Today));
			}
		}
		public bool HasBeenPlayedToday
		{
			get { return IsBool(EMarkerHomeBools.HasBeenPlayedToday); }
		}

		#endregion

		protected bool IsBool(EMarkerHomeBools b)
		{
			return (byte)(m_BoolsMask & (byte)b) == (byte)b;
		}
		protected void SetBool(EMarkerHomeBools b, bool value)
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

		public override void OnGoBtnPressed()
		{
			base.OnGoBtnPressed();

			GameManager gm = MonoBehaviourPersistantSingleton<GameManager>.Instance;

			LastGameDay		= (long)SystemExtensions.TotalSeconds(DateTime.Today);
			gm.UseRandomLevel  = true;
			gm.HasChangeCity   = true;
		}
		public override void OnWinMission()
		{
			base.OnWinMission();

			IsEnabled = false;
			++(MonoBehaviourPersistantSingleton<GameManager>.Instance.BonusMissionCount);
		}

		#region Marker overloads

		protected override string EnabledAnimation { get { return c_EnabledAnimationName; } }

		#endregion
	}
}
