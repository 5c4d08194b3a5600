namespace CalsaRa
{
	using UnityEngine;
	using JalbeVio;
	using UnitySlippyMap;

	public abstract class MarkerLC : Marker, IMarkerLC
	{
		public enum EBools : byte
		{
			None = 0,
			IsEnabled,             // current marker selected by map scrolling
			Count
		}

		protected SMarkerInfos	m_Datas;
		protected byte			m_BoolsMask;

		protected void Start()
		{
			string	enabledAnimation = EnabledAnimation;

			if(IsEnabled && !string.IsNullOrEmpty(enabledAnimation) )
			{
				Transform			tr = transform.GetChild(0);
				tk2dSpriteAnimator	animator = tr.GetComponent<tk2dSpriteAnimator>();

				animator.Play(enabledAnimation);
			}
		}

		protected virtual string EnabledAnimation { get { return string.Empty; } }

		protected bool IsBool(EBools b)
		{
			return (byte)(m_BoolsMask & (byte)b) == (byte)b;
		}
		protected void SetBool(EBools b, bool value)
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

		// Should be called by GO button
		public virtual void OnGoBtnPressed()
		{
			GameManager gm = MonoBehaviourPersistantSingleton<GameManager>.Instance;

			gm.KindGps = GameManager.EKindGPS.GivenGPSPosition;
		}
		// Should be called when mission is won
		public virtual void OnWinMission()
		{
		}
	}
}
