/*
 * Base for touchable map markers: it registers with TouchManager in Start and unregisters in
 * OnDestroy, holds the marker data and a byte of flags, and forwards taps to
 * EarthMapState.MarkerTouched. Subclasses supply the enabled animation name and extend the Go and
 * mission-won hooks, calling the base first.
 */
namespace CalsaRa
{
	using UnityEngine;
	using JalbeVio;
	using UnitySlippyMap;

	public abstract class MarkerLC : Marker, IMarkerLC, ITouchable
	{
		/// <summary>
		/// Flags are bit masks in m_BoolsMask; subclass enums start after Count - 1, so their bits
		/// follow IsEnabled's 1.
		/// </summary>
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
			MonoBehaviourPersistantSingleton<TouchManager>.Instance.RegisterTouchable(this);
			string	enabledAnimation = EnabledAnimation;

			// IsEnabled has to be set before Start runs for the animation to play. The animator is
			// taken from the first child, and the base's empty animation name skips playback.
			if(IsEnabled && !string.IsNullOrEmpty(enabledAnimation) )
			{
				Transform			tr = transform.GetChild(0);
				tk2dSpriteAnimator	animator = tr.GetComponent<tk2dSpriteAnimator>();

				animator.Play(enabledAnimation);
			}
		}

		protected void OnDestroy()
		{
			MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(this);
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

		#region ITouchable: the marker where the map shows it (its centre in the middle of the screen, a unit a pixel)

		private const float c_TouchRadius = 60f;

		public Vector3 TouchableCenter
		{
			// Local x and z map to screen x and y: a marker at local (100, 0, -50) gives (half
			// width + 100, half height - 50, 0).
			get { Vector3 p = transform.localPosition; return new Vector3(Constants.SCREEN_WIDTH_REF_HALF + p.x, Constants.SCREEN_HEIGHT_REF_HALF + p.z, 0f); }
		}
		public Vector3 TouchPos { get; set; }
		public Vector3 Velocity { get; set; }
		public string TouchableName { get { return name; } }
		/// <summary>
		/// Returns the squared radius, 60 * 60 = 3600.
		/// </summary>
		public float TouchedThreshold { get { return c_TouchRadius * c_TouchRadius; } }
		public bool IsTouched { get; set; }
		public bool HasTouchMoved { get; set; }
		public int FingerId { get; set; }
		public int Priority { get; set; }
		public bool IsTouchable { get; set; }
		public bool IsSleeping { get; set; }
		public bool BeganTouchOutsideEnabled { get { return true; } }

		public void OnBeganTouch()
		{
		}
		public void OnReleaseTouch()
		{
		}
		public void OnTapped()
		{
			MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<EarthMapState>().MarkerTouched(this);
		}
		public bool IsMine(ITouchable touchable)
		{
			return touchable == this;
		}

		#endregion

		// Should be called by GO button
		public virtual void OnGoBtnPressed()
		{
			GameManager gm = MonoBehaviourPersistantSingleton<GameManager>.Instance;

			// The base Go behaviour only selects the given-position GPS mode; subclasses add the
			// level settings.
			gm.KindGps = GameManager.EKindGPS.GivenGPSPosition;
		}
		// Should be called when mission is won
		public virtual void OnWinMission()
		{
		}
	}
}
