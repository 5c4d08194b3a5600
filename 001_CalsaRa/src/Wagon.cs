/*
 * Drives one cart along a rail. Touch callbacks record the finger and adjust the glow. MoveOnRail
 * steps by Time.deltaTime and does one of two things: it follows the finger, or it coasts with
 * inertia and bounces at the rail limits. Either way it then brakes the velocity and drags the
 * rail impact mark behind the cart. A laser switch happens in phases: SetNextLaser queues a laser
 * and keeps the current one as previous, the transition updates scale the mark, and
 * FinalizeLaserTransition stops the previous laser and starts the queued one. SetParentRail
 * switches the cart on or off, so Awake must first find the child sprites and build the impact
 * mark, which later code uses without null checks.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Pause;

public sealed class Wagon : XKBehaviour, 
                            IFSMOwner<Wagon>,
                            ITouchable,
                            IPausable,
                            IToolTipOwner
{
	#region Fields

	#region Const
	/// <summary>
	/// Shifts TouchableCenter away from the rail. It also widens the grab radius: the base is 90
	/// plus this offset.
	/// </summary>
	private static readonly float   c_TouchableCenterOffset	        = Constants.SCREEN_TK2D_DEATH_ZONE_HALF * 0.5f;
    private static readonly float   c_MaxDistThresholdBase          = 90 + c_TouchableCenterOffset;
    /// <summary>
    /// Squared because TouchedThreshold returns this value, so it is compared with squared
    /// distances and no square root is needed.
    /// </summary>
    private static readonly float   c_MaxSqrDistThreshold           = c_MaxDistThresholdBase * c_MaxDistThresholdBase;

    /// <summary>
    /// The Velocity setter clamps the along-rail speed to plus or minus 2000 per second.
    /// </summary>
    private const float             c_MaxVelocity			        = 2E3f;
    /// <summary>
    /// UpdateVelocity takes 1700 per second off the speed. A cart at the 2000 cap stops in about
    /// 1.18 seconds.
    /// </summary>
    private const float             c_BrakingVelocity		        = 1.7E3f;
    /// <summary>
    /// On hitting a limit while coasting, the velocity is reversed and scaled by this factor. For
    /// example, 1500 becomes -600.
    /// </summary>
    private const float             c_BounceBrakingCoef		        = 0.4f;
	/// <summary>
	/// ClampPosition rewrites this depth on every move, so the cart's z never drifts.
	/// </summary>
	private const float             c_PosZ					        = 8f;
    private const float             c_IntervalPosZ                  = 0.1f;
    private const float             c_LenghtRailImpact              = 0.5f;
    /// <summary>
    /// Open lerps the right sprite's local x from its initial value to this gap and mirrors the
    /// result onto the left sprite.
    /// </summary>
    private const float             c_WagonGap					    = 17.5f;
	/// <summary>
	/// A held finger must travel more than this along the rail axis from its first position before
	/// HasTouchMoved is set and dragging starts.
	/// </summary>
	private const float             c_MaxSlowMotionTolerance	    = 30f;
    private const float             c_TapTimeToBeginBoost           = 0.1f;

    /// <summary>
    /// These child names are matched exactly by the switches in FindWagonElmts and FindWagon. A
    /// renamed child leaves its field null.
    /// </summary>
    private const string            c_WagonRightSpriteName          = "WagonRight";
    private const string            c_WagonLeftSpriteName			= "WagonLeft";
    private const string            c_WagonFrameSpriteName          = "Wagon_Frame";
    private const string            c_WagonFrameHSpriteName         = "Wagon_Frame_Highlight";
    private const string            c_WagonSelectHSpriteName        = "Select_H";
    private const string            c_LaserImpactOnWagonSpriteName  = "LaserImpact";
    private const string            c_LaserHaloBoostMax             = "HaloBoostMax";
    private const string            c_LaserBoostLoading				= "BoostLoading";
    private const string            c_WagonLightWheel               = "Wagon_LightWheel";
    private const string            c_WagonLightWheelBoost			= "Wagon_LightWheelBoost";
    private const string            c_WagonArrowsRight              = "ArrowsRight";
    private const string            c_WagonArrowsLeft				= "ArrowsLeft";

    /// <summary>
    /// The rail mark trails the cart. A gap under 101 closes at 400 per second, and a larger gap is
    /// cut to exactly 100 in a single frame.
    /// </summary>
    private const float             c_LaserImpactDecalXMax          = 100.0f;
    private const float             c_LaserImpactDecalXMaxPlusOne   = c_LaserImpactDecalXMax + 1.0f;
    private const float             c_LaserImpactVelocity           = 400.0f;
    private const float             c_BaseScaleImpactRail           = 1.0f;

    /// <summary>
    /// ReactOnLaserBoostMax advances m_Increment by 4 per second, so each colour sweep lasts a
    /// quarter of a second.
    /// </summary>
    private const float             c_SpeedWarning                  = 4.0f;

    private const string            c_LaserImpactPath		        = "Prefabs/Decor/ImpactOnRail";
    /// <summary>
    /// Combined with the active laser's LaserType to pick the rail mark sprite in
    /// ActivateNextLaser.
    /// </summary>
    private const string            c_LaserImpactOnRailBaseName     = "Rail_LaserImpact_";
    /// <summary>
    /// The rail mark sits at a different depth from the cart's 8. SetParentRail and
    /// UpdateImpactPosition both reapply this depth.
    /// </summary>
    private const float             c_LaserImpactPosZ               = 9.1f;
    private const float             c_LaserDecalX                   = -5f;

    /// <summary>
    /// ReactOnLaserBoost blends from the idle glow toward the boost colour. ReactOnLaserBoostMax
    /// swings back and forth between the boost and inactive colours.
    /// </summary>
    private static readonly Color   c_WagonSelectColorBoost         = new Color(1, 0.12f, 0, 1);
    private static readonly Color   c_WagonSelectColorInactived     = new Color(1, 0.9f, 0, 1);
    /// <summary>
    /// Both public glow colours are the interface base colour: 0.4 alpha while idle and 0.7 while
    /// held.
    /// </summary>
    public static readonly Color    c_WagonSelectColorNoTouched     = new Color(Constants.INTERFACE_GLOW_COLOR_BASE.r, Constants.INTERFACE_GLOW_COLOR_BASE.g, Constants.INTERFACE_GLOW_COLOR_BASE.b, 0.4f);
    public static readonly Color    c_WagonSelectColorTouched       = new Color(Constants.INTERFACE_GLOW_COLOR_BASE.r, Constants.INTERFACE_GLOW_COLOR_BASE.g, Constants.INTERFACE_GLOW_COLOR_BASE.b, 0.7f);
    #endregion

    #region Elmts Animated
    /// <summary>
    /// These three fields are laser slots. A non-null m_NextLaser means a switch is pending.
    /// m_PreviousLaser keeps the outgoing laser until DeactivatePreviousLaser or
    /// FinalizeLaserTransition drops it.
    /// </summary>
    private LaserWagon              m_ActiveLaser					= null;
    private LaserWagon          	m_PreviousLaser					= null;
    private LaserWagon          	m_NextLaser						= null;
    private float               	m_LengthNotUsedByLaser			= 0;
    /// <summary>
    /// Transform of the rail impact prefab. It is parented to the cart while there is no rail, and
    /// to the cart's parent while on a rail so that it can lag behind the cart.
    /// </summary>
    private Transform           	m_LaserImpactOnRail				= null;
    private tk2dBaseSprite      	m_LaserImpactOnRailSpriteL		= null;
    private tk2dBaseSprite      	m_LaserImpactOnRailSpriteR		= null;
    private tk2dBaseSprite      	m_LaserImpactOnWagonSpriteL		= null;
    /// <summary>
    /// Every L field has an R twin, and both are filled by FindWagon from the child of the same
    /// role. The code sets each pair together.
    /// </summary>
    private tk2dBaseSprite      	m_WagonSpriteL					= null;
    private tk2dBaseSprite      	m_WagonFrameSpriteL				= null;
    private tk2dBaseSprite      	m_WagonFrameHSpriteL			= null;
    private tk2dBaseSprite      	m_WagonSelectHSpriteL			= null;
    private tk2dBaseSprite      	m_WagonLightWheelL				= null;
    private tk2dBaseSprite      	m_WagonLightWheelBoostL			= null;
    private tk2dBaseSprite      	m_LaserImpactOnWagonSpriteR		= null;
    private tk2dBaseSprite			m_WagonSpriteR					= null;
    private tk2dBaseSprite			m_WagonFrameSpriteR				= null;
    private tk2dBaseSprite			m_WagonFrameHSpriteR			= null;
    private tk2dBaseSprite			m_WagonSelectHSpriteR			= null;
    private tk2dBaseSprite			m_WagonLightWheelR				= null;
    private tk2dBaseSprite          m_WagonLightWheelBoostR			= null;
    private tk2dBaseSprite			m_WagonBoostMaxSprite			= null;
    private tk2dSpriteAnimator  	m_WagonBoostMaxAnimSprite		= null;
    private tk2dBaseSprite      	m_WagonBoostLoadingSprite		= null;
    private tk2dSpriteAnimator  	m_WagonBoostLoadingAnimSprite	= null;
    private tk2dSpriteAnimator  	m_WagonLeftAnimator				= null;
    private tk2dSpriteAnimator  	m_WagonRightAnimator			= null;
    private GameObject          	m_ArrowsLeft					= null;
    private GameObject          	m_ArrowsRight					= null;
    #endregion

	#region Attributes
    /// <summary>
    /// Written by each FindWagon call, so it holds the local position, with z zeroed, of whichever
    /// side was processed last. Open and DeactivateLaser apply it to both sides.
    /// </summary>
    private Vector3             m_PositionInitialWagon	= Vector3.zero;
	/// <summary>
	/// Touch position at OnBeganTouch. It is the origin for the drag tolerance test in MoveOnRail.
	/// </summary>
	private Vector3				m_FirstTouchPos			= Constants.VECTOR3_INVALID;
    /// <summary>
    /// Progress of the current colour sweep in ReactOnLaserBoostMax. It runs from 0 and resets once
    /// it reaches 1.
    /// </summary>
    private float				m_Increment				= 0;
	/// <summary>
	/// Written only through the Velocity setter. It therefore has one non-zero component along the
	/// rail axis, is clamped to the cap, and is snapped to zero near rest.
	/// </summary>
	private Vector3				m_Velocity				= Vector3.zero;
	/// <summary>
	/// Packs the EBools flags into one byte. Read and write it only through IsBool and SetBool.
	/// </summary>
	private EBools				m_BoolsMask				= 0;
    #endregion

    #region Ref
    /// <summary>
    /// Shared by every cart and filled by the first Awake. InGame depends on it.
    /// </summary>
    private static GameManager  s_GameManager = null;
    private static InGameState  s_InGameState = null;
    private WagonFSM			m_WagonFSM = null;
    private Rail				m_ParentRail = null;
    #endregion

    private ToolTip				m_CurrentToolTip    = null;
    private ToolTip				m_ToolTip			= null;
    private ToolTip				m_ToolTipReverse	= null;

	/// <summary>
	/// Each flag uses its own bit of a byte, so at most eight flags fit.
	/// </summary>
	[System.Flags]
	private enum EBools : byte
	{
		/// <summary>
		/// Set when ActivateNextLaser starts a laser, and cleared by DeactivateActiveLaser.
		/// </summary>
		ActiveLaserActivated	= 1 << 0,
		/// <summary>
		/// Guards ActivateNextLaser against running twice within one transition.
		/// </summary>
		NextLaserActivated		= 1 << 1,
		/// <summary>
		/// The outgoing laser is still running. It receives touch callbacks and blocks OnTapped
		/// impulses.
		/// </summary>
		PreviousLaserActivated	= 1 << 2,
		IsPaused				= 1 << 3,
		/// <summary>
		/// Direction of the current colour sweep in ReactOnLaserBoostMax.
		/// </summary>
		IsColorBoostMax			= 1 << 4,
		/// <summary>
		/// The finger has already dragged the cart since the last release, so CanBeMoved skips its
		/// direction test.
		/// </summary>
		PreviouslyControlled	= 1 << 5
	}
    #endregion

    #region Properties

    #region Ref
    public LaserWagon ActiveLaser
    {
        get { return m_ActiveLaser; }
    }

    public LaserWagon NextLaser
    {
        get { return m_NextLaser; }
    }

    /// <summary>
    /// Returns false when nothing would change: the same laser is already queued, or nothing is
    /// queued and the laser is already active. If an earlier switch still has a running previous
    /// laser, that switch is completed first so the slots are free. The active laser then becomes
    /// the previous one, but it stays active until ActivateNextLaser.
    /// </summary>
    public bool SetNextLaser( LaserWagon laser )
    {
        if( ( m_NextLaser == laser ) ||
            ( ( m_NextLaser == null ) && ( m_ActiveLaser == laser ) ) )
        {
            return false;
        }

        if( IsBool( EBools.PreviousLaserActivated ) )
        {
            FinalizeLaserTransition();
        }

        m_NextLaser		= laser;
        m_PreviousLaser = m_ActiveLaser;

        return true;
    }

    public LaserWagon PreviousLaser
    {
        get { return m_PreviousLaser; }
    }

    public Rail ParentRail
    {
        get { return m_ParentRail; }
    }

    public tk2dSpriteAnimator WagonLeftAnimator
    {
        get { return m_WagonLeftAnimator; }
    }

    public tk2dSpriteAnimator WagonRightAnimator
    {
        get { return m_WagonRightAnimator; }
    }

    public tk2dSpriteAnimator HaloBoostAnimator
    {
        get { return m_WagonBoostMaxAnimSprite; }
    }

    public tk2dSpriteAnimator BoostLoadingAnimator
    {
        get { return m_WagonBoostLoadingAnimSprite; }
    }

    public tk2dBaseSprite WagonSelectHSpriteL
    {
        get { return m_WagonSelectHSpriteL; }
    }

    public tk2dBaseSprite WagonSelectHSpriteR
    {
        get { return m_WagonSelectHSpriteR; }
    }

    public GameObject ArrowsLeft
    {
        get { return m_ArrowsLeft; }
    }

    public GameObject ArrowsRight
    {
        get { return m_ArrowsRight; }
    }

    /// <summary>
    /// Write-only property. Sets the same glow colour on both halves.
    /// </summary>
    public Color WagonSelectHColor
    {
        set
        {
            m_WagonSelectHSpriteL.color = value;
            m_WagonSelectHSpriteR.color = value;
        }
    }

    public float WagonLightWheelBoostAlpha
    {
        set
        {
            m_WagonLightWheelBoostL.SetAlpha(value);
            m_WagonLightWheelBoostR.SetAlpha(value);
        }
    }

    public float LaserImpactOnRailAlpha
    {
        set
        {
            m_LaserImpactOnRailSpriteL.SetAlpha(value);
            m_LaserImpactOnRailSpriteR.SetAlpha(value);
        }
    }

    public float HaloBoostSpriteAlpha
    {
        set { m_WagonBoostMaxSprite.SetAlpha(value); }
    }

    /// <summary>
    /// Reads and writes the renderer's enabled flag. It tolerates a missing sprite by reporting
    /// false and ignoring writes.
    /// </summary>
    public bool ShowMaxBoostSprite
    {
        get
        {
            if (m_WagonBoostMaxSprite != null)
            {
                return(m_WagonBoostMaxSprite.GetComponent<Renderer>().enabled);
            }

            return(false);
        }

        set
        {
            if (m_WagonBoostMaxSprite != null)
            {
                m_WagonBoostMaxSprite.GetComponent<Renderer>().enabled = value;
            }
        }

    }

    public bool ShowBoostLoading
    {
        get
        {
            if (m_WagonBoostLoadingSprite != null)
            {
                return(m_WagonBoostLoadingSprite.GetComponent<Renderer>().enabled);
            }

            return(false);
        }

        set
        {
            if (m_WagonBoostLoadingSprite != null)
            {
                m_WagonBoostLoadingSprite.GetComponent<Renderer>().enabled = value;
            }
        }
    }

    /// <summary>
    /// A non-null rail places, shows and registers the cart. Null hides it, unregisters it and
    /// releases its laser and tooltips. Awake calls this with null, so every cart starts inactive
    /// and unregistered.
    /// </summary>
    public void SetParentRail(Rail rail)
    {
        if (rail != null)
        {
            // Cleared so that the first drag on the new rail must pass CanBeMoved's direction
            // test.
            SetBool(EBools.PreviouslyControlled, false);

            gameObject.SetActive(true);

            Vector3 pos = rail.Position;
            pos.z = c_PosZ;

            transform.position = pos;

            // Moved under the cart's parent so the mark no longer follows the cart rigidly;
            // UpdateImpactPosition moves it instead.
            m_LaserImpactOnRail.parent = transform.parent;
            pos.z = c_LaserImpactPosZ;

            m_LaserImpactOnRail.position = pos;
            
            ShowFrame(false);

            m_WagonRightAnimator.Play();
            m_WagonLeftAnimator.Play();

            WagonSelectHColor = c_WagonSelectColorNoTouched;
            WagonLightWheelBoostAlpha = 0;

            // Only vertical rails set a rotation: a quarter turn about z, applied to both the cart
            // and the mark.
            if (rail.IsVertical())
            {
                Quaternion rotation = Quaternion.Euler(0, 0, 90);

                transform.rotation = rotation;
                m_LaserImpactOnRail.rotation = rotation;
            }

            JalbeVio.MonoBehaviourPersistantSingleton<TouchManager>.Instance.RegisterTouchable(this, TouchManager.EPriority.Wagon);

            // The state machine restarts in WaitForInputState every time a rail is assigned.
            m_WagonFSM.InitializeFSM<WaitForInputState>();

            Register(PauseManager.ELayer.GamePlay);
        }

        else
        {
            gameObject.SetActive(false);

            // Moved back under the cart, so deactivating the cart's GameObject also hides the
            // mark.
            m_LaserImpactOnRail.parent = transform;

            JalbeVio.MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(this);

            Unregister();
            m_WagonFSM.Shutdown();

            // DeactivateActiveLaser acts only when its flag is set, but the reference is dropped
            // in either case.
            if (m_ActiveLaser != null)
            {
                DeactivateActiveLaser();
                m_ActiveLaser = null;
            }

            SetToolTips(null, null);
        }

        // Assigned last. The code above reads only the rail parameter.
        m_ParentRail = rail;
    }
#endregion

    /// <summary>
    /// Releases ownership of the old pair and stores the new pair. m_CurrentToolTip is recomputed
    /// only when both are given; otherwise it keeps its value.
    /// </summary>
    public void SetToolTips(ToolTip normal, ToolTip reverse)
    {
        if (m_ToolTip != null)
        {
            m_ToolTip.Owner = null;
        }

        if (m_ToolTipReverse != null)
        {
            m_ToolTipReverse.Owner = null;
        }

        m_ToolTip			= normal;
        m_ToolTipReverse	= reverse;

        if ((normal != null) && (reverse != null))
        {
            m_CurrentToolTip	= ComputeCurrentToolTip();
        }
    }

	#region Internals
	/// <summary>
	/// Fetched lazily because Awake does not set s_InGameState. This needs s_GameManager to be set
	/// already.
	/// </summary>
	private InGameState InGame
	{
		get
		{
			if (s_InGameState == null)
			{
				s_InGameState = s_GameManager.GetState<InGameState>();
			}

			return(s_InGameState);
		}
	}

	/// <summary>
	/// True once the finger has controlled the cart, or when the velocity points toward the finger.
	/// Example: a cart at x=100 coasting at +500 with the finger at x=300 gives a dot of 100000, so
	/// it moves. A zero velocity gives a dot of zero, so the test fails until Velocity is non-zero
	/// or the flag is set.
	/// </summary>
	private bool CanBeMoved()
	{
		return (IsBool(EBools.PreviouslyControlled) ||
				Vector2.Dot(m_Velocity, Matht.SubstractXY(TouchPos, transform.position)) > 0);
	}

	/// <summary>
	/// True only when every bit of value is set; for a single flag, that is just its own bit.
	/// </summary>
	private bool IsBool(EBools value)
	{
		return((m_BoolsMask & value) == value);
	}

	private void SetBool(EBools refEnum, bool value)
	{
		if (value)
		{
			m_BoolsMask |= refEnum;
		}

		else
		{
			m_BoolsMask &= ~refEnum;
		}
	}
	#endregion
    #endregion

    #region Methods

    #region MonoBehaviour

    /// <summary>
    /// The order matters. The FSM, the child sprites and the rail mark must exist before
    /// SetParentRail(null), because that call shuts down the FSM and reparents m_LaserImpactOnRail.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // FSM
        Debug.Assert(m_WagonFSM == null);
        m_WagonFSM = new WagonFSM(this);

        // Elements
        FindWagonElmts();
        FindRailsLaserImpact();

        // Rail
        SetParentRail(null);

        // Shared
        if (s_GameManager == null)
        {
            s_GameManager = GameManager.Instance;
        }
    }

    /// <summary>
    /// The pause flag stops only the FSM updates; base.Update still runs every frame.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // WHEN PAUSED ////////////////////////////////////////////////////
        if (IsBool(EBools.IsPaused))
        {
            return;
        }
        ///////////////////////////////////////////////////////////////////

		m_WagonFSM.UpdateFSM();
    }

    #endregion

    #region IFSMOwner
    public SimpleFSM<Wagon> GetFSM()
    {
        return m_WagonFSM;
    }
    #endregion

    #region ITouchable

    /// <summary>
    /// Offsets the touch centre across the rail: +x on vertical rails and -y on horizontal ones.
    /// This needs a parent rail.
    /// </summary>
    public Vector3 TouchableCenter
    {
        get
        {
            Vector3 pos = transform.position;
            if (m_ParentRail.IsVertical())
            {
                pos.x += c_TouchableCenterOffset;
            }
            else
            {
                pos.y -= c_TouchableCenterOffset;
            }

            return pos;
        }
    }

    #region Attributes

    public Vector3 TouchPos        { get; set; }

    /// <summary>
    /// Keeps only the component along the rail axis, clamps it to the cap, and snaps values within
    /// 1 of zero to zero. Example: (3000, 50, 0) on a horizontal rail is stored as (2000, 0, 0).
    /// </summary>
    public Vector3 Velocity
    {
        get { return m_Velocity; }
        set
        {
            bool isVertical  = m_ParentRail.IsVertical();
            float scalarVelocity = (isVertical) ? value.y : value.x;

            scalarVelocity = Mathf.Clamp(scalarVelocity, -c_MaxVelocity, c_MaxVelocity);
            if (Matht.MoreOrLessEquals(scalarVelocity, 0, 1))
            {
                scalarVelocity = 0;
            }

            if (isVertical)
            {
                m_Velocity = new Vector3(0, scalarVelocity, 0);
            }
            else
            {
                m_Velocity = new Vector3(scalarVelocity, 0, 0);
            }
        }
    }
    #endregion

    #region Properties

    public string TouchableName
    {
        get { return "Tuto_Wagon"; }
    }

    /// <summary>
    /// This is a squared distance, so callers must compare it with squared distances.
    /// </summary>
    public float TouchedThreshold
    {
        get { return c_MaxSqrDistThreshold; }
    }

    public bool IsTouched
    {
        get;
        set;
    }

    public bool HasTouchMoved
    {
        get;
        set;
    }

    public int FingerId
    {
        get;
        set;
    }

    public int Priority
    {
        get;
        set;
    }

    public bool IsTouchable
    {
        get;
        set;
    }

    public bool IsSleeping
    {
        get;
        set;
    }

    public bool BeganTouchOutsideEnabled
    {
        get { return true; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Records the first position for the drag tolerance, then brightens the glow, wheels and rail
    /// mark to full alpha. It tells the inventory and forwards the touch to every running laser,
    /// including an outgoing one during a switch.
    /// </summary>
    public void OnBeganTouch()
    {
        m_FirstTouchPos         = TouchPos;
        WagonSelectHColor		= c_WagonSelectColorTouched;

        m_WagonLightWheelL.SetAlpha(1);
        m_WagonLightWheelR.SetAlpha(1);

        m_LaserImpactOnRailSpriteL.SetAlpha(1);
        m_LaserImpactOnRailSpriteR.SetAlpha(1);

        //Inventory
        InGame.Layout.Inventory.OnWagonTouched();

        if ((m_ActiveLaser != null) &&
            (IsBool(EBools.ActiveLaserActivated)))
        {
            m_ActiveLaser.OnTouched(true);
        }

        if ((m_PreviousLaser != null) &&
            (IsBool(EBools.PreviousLaserActivated)))
        {
            m_PreviousLaser.OnTouched(true);
        }
    }

    /// <summary>
    /// Restores the idle glow and half alpha, and tells the same running lasers the touch has
    /// ended. The inventory is not notified.
    /// </summary>
    public void OnReleaseTouch()
    {
        WagonSelectHColor = c_WagonSelectColorNoTouched;
        m_WagonLightWheelL.SetAlpha(0.5f);
        m_WagonLightWheelR.SetAlpha(0.5f);

        m_LaserImpactOnRailSpriteL.SetAlpha(0.5f);
        m_LaserImpactOnRailSpriteR.SetAlpha(0.5f);

        if ((m_ActiveLaser != null) &&
		    (IsBool(EBools.ActiveLaserActivated)))
        {
            m_ActiveLaser.OnTouched(false);
        }

        if ((m_PreviousLaser != null) &&
		    (IsBool(EBools.PreviousLaserActivated)))
        {
            m_PreviousLaser.OnTouched(false);
        }
    }

    /// <summary>
    /// An impulse is given only when no switch is queued and no outgoing laser is still running.
    /// </summary>
    public void OnTapped()
    {
        if( ( m_ActiveLaser != null )           &&
            ( m_NextLaser == null )             &&
            ( !IsBool(EBools.PreviousLaserActivated) ) )
        {
            m_ActiveLaser.GiveImpulsion();
        }
    }

    /// <summary>
    /// The cast yields null for any other touchable type, so only this same instance matches.
    /// </summary>
    public bool IsMine(ITouchable touchable)
    {
        return(touchable as Wagon == this);
    }
    #endregion

    #endregion

    #region IPausable
    public void Register(object layer)
    {
        PauseManager.Instance.RegisterObject(this, layer);
    }

    public void Unregister()
    {
        PauseManager.Instance.UnregisterObject(this);
    }

    /// <summary>
    /// No state is saved on pause, so Pause returns null and Resume ignores its parameters.
    /// </summary>
    public object [] Pause(object layer)
    {
        SetBool(EBools.IsPaused, true);

        return null;
    }

    public void Resume(object [] param, object layer)
    {
        SetBool(EBools.IsPaused, false);
    }
    #endregion

	/// <summary>
	/// Does nothing while a laser is active. Otherwise it asks the equipment pool for a normal
	/// laser at the rail's screen position and activates it. m_ActiveLaser is not assigned here.
	/// This needs a parent rail.
	/// </summary>
	public void StartLaser()
	{
		if(m_ActiveLaser != null)
		{
			return;
		}
		else
		{
            Laser equipment;
            equipment = s_GameManager.Equipments.GetLaserWagon(Laser.ELaserType.LaserBase, m_ParentRail.ScreenPos);
            equipment.ActivateEquipment();

            // Display layout
            InGame.OnLaserWagonStarted();
		}
	}

    /// <summary>
    /// Has three cases. A held finger that has moved makes the cart follow it, provided CanBeMoved
    /// allows. A held finger that has not moved yet is measured along the rail axis: on a vertical
    /// rail, a first y of 200 and a current y of 235 give 35, which passes 30, so following starts
    /// on the next call. A released cart coasts.
    /// </summary>
    public void MoveOnRail()
	{
		if (IsTouched)
		{
			if (HasTouchMoved)
			{
                if (CanBeMoved())
                {
                    SetBool(EBools.PreviouslyControlled, true);
                    MoveOnRail(TouchPos);
                }
			}
			else
			{
				float dist = 0;
				if (m_ParentRail.IsVertical())
				{
					dist	= Mathf.Abs(m_FirstTouchPos.y - TouchPos.y);
				}
				else
				{
					dist	= Mathf.Abs(m_FirstTouchPos.x - TouchPos.x);
				}

                if (dist > c_MaxSlowMotionTolerance)
                {
                    HasTouchMoved = true;
                }
			}
		}
		else
		{
            // Cleared on release, so the next grab must pass the direction test again.
            SetBool(EBools.PreviouslyControlled, false);

			ApplyInertia();
		}

        // Runs after the position update so the mark chases the new position. Braking then reduces
        // the velocity for the next frame.
        UpdateImpactPosition();
        UpdateVelocity();

        UpdateToolTip();
	}

    /// <summary>
    /// Puts the cart's rail coordinate on the finger's, clamped to the limits. Reaching a limit
    /// while dragging stops the cart dead; there is no bounce.
    /// </summary>
    public void MoveOnRail(Vector3 pos)
	{
        float scalarPos = m_ParentRail.IsVertical() ? pos.y : pos.x;

        if (ClampPosition(scalarPos))
        {
            Velocity = Vector3.zero;
        }
	}

	/// <summary>
	/// Only the active laser is updated here. The outgoing one advances through
	/// UpdateTransitionOut.
	/// </summary>
	public void UpdateLaser()
	{
		if(m_ActiveLaser != null)
		{
			m_ActiveLaser.Update();
		}
	}

    /// <summary>
    /// Requires m_NextLaser. The mark's scale grows from 0 to 0.5 over the in-duration. Example:
    /// 0.25 into a 0.5 duration gives a coefficient of 0.5, so the scale is 0.25.
    /// </summary>
    public void UpdateTransitionIn(float time)
    {
        m_NextLaser.UpdateTransitionIn(time);

        float coef = time / m_NextLaser.Visual.TransitionInDuration;
        ScaleImpact(coef * 0.5f);
    }

    /// <summary>
    /// Requires m_PreviousLaser. The mark's scale shrinks from 1 to 0. Example: 0.1 into a 0.4
    /// duration gives 0.75.
    /// </summary>
    public void UpdateTransitionOut(float time)
    {
        m_PreviousLaser.UpdateTransitionOut(time);

        float max = m_PreviousLaser.Visual.TransitionOutDuration;
        float coef = (max - time) / max;

        ScaleImpact(coef);
    }

	/// <summary>
	/// Flag-guarded, so a second call does nothing. The reference is dropped only when a laser was
	/// actually stopped.
	/// </summary>
	public void DeactivatePreviousLaser()
	{
		if(!IsBool(EBools.PreviousLaserActivated))
		{
			return;
		}
		else
		{
            SetBool(EBools.PreviousLaserActivated, false);
            DeactivateLaser(m_PreviousLaser);
            m_PreviousLaser = null;
		}
	}

	/// <summary>
	/// Keeps the m_ActiveLaser reference. ActivateNextLaser later sees it and copies the cleared
	/// flag into PreviousLaserActivated.
	/// </summary>
	public void DeactivateActiveLaser()
	{
        if (!IsBool(EBools.ActiveLaserActivated))
		{
			return;
		}
		else
		{
            SetBool(EBools.ActiveLaserActivated, false);
            DeactivateLaser(m_ActiveLaser);
		}
	}

	/// <summary>
	/// Requires m_NextLaser to be set. The outgoing active laser is removed from the in-game usage
	/// count and marked previous only if it was still running. The queued laser then becomes
	/// active, the cart and mark are recoloured for it, and it is attached to the cart and started.
	/// </summary>
	public void ActivateNextLaser()
	{
		if (IsBool(EBools.NextLaserActivated))
		{
			return;
		}
		else
		{
            SetBool(EBools.NextLaserActivated, true);

            // In Game
            if (m_ActiveLaser != null)
            {
                // Total distance
                if (InGame.IsLaserUsed(m_ActiveLaser))
                {
                    InGame.OnLaserUnused(m_ActiveLaser);
                }
                // Mirrors whether the old laser is still running. After DeactivateActiveLaser this
                // is false.
                SetBool(EBools.PreviousLaserActivated, IsBool(EBools.ActiveLaserActivated));
            }

            // Reference
            m_ActiveLaser = m_NextLaser;
            SetBool(EBools.ActiveLaserActivated, true);

            // Wagon Visuals
            Color rightLightWheelBoostColor = m_ActiveLaser.GetColorBoost();

            m_WagonBoostMaxSprite.color = rightLightWheelBoostColor;
            m_WagonBoostLoadingSprite.color = rightLightWheelBoostColor;

            // Alpha 0 keeps the boost wheels invisible until WagonLightWheelBoostAlpha raises it.
            rightLightWheelBoostColor.a		= 0;
            m_WagonLightWheelBoostL.color	= rightLightWheelBoostColor;
            m_WagonLightWheelBoostR.color	= rightLightWheelBoostColor;

            Color rightLightWheelColor = m_ActiveLaser.GetColorImpact();

            m_WagonLightWheelL.color = rightLightWheelColor;
            m_WagonLightWheelR.color = rightLightWheelColor;

            // Rail Impact
            string impactName = c_LaserImpactOnRailBaseName + m_ActiveLaser.LaserType;
            m_LaserImpactOnRailSpriteL.SetSprite(impactName);
            m_LaserImpactOnRailSpriteR.SetSprite(impactName);

            m_LaserImpactOnRailSpriteL.GetComponent<Renderer>().enabled = true;
            m_LaserImpactOnRailSpriteR.GetComponent<Renderer>().enabled = true;

            // Laser
            bool isLeftSide				= m_ParentRail.IsVertical();
            m_ActiveLaser.OwnerWagon	= this;
            m_ActiveLaser.Parent		= transform;
            m_ActiveLaser.StartPos		= transform.position;
            // Lasers from vertical rails point left with length 1024; lasers from horizontal rails
            // point up with length 768.
            m_ActiveLaser.Direction		= (isLeftSide) ? Constants.VECTOR3_LEFT : Vector3.up;
            m_ActiveLaser.Length		= (isLeftSide) ? 1024.0f : 768.0f;

            m_ActiveLaser.StartLaser();
		}
	}

	/// <summary>
	/// The previous laser is stopped first, then the queued one is started. After that both
	/// transition slots and flags are cleared, so the cart is ready for another SetNextLaser.
	/// Finally, the tooltip is refreshed for the new laser.
	/// </summary>
	public void FinalizeLaserTransition()
	{
        DeactivatePreviousLaser();
        ActivateNextLaser();

        // Clear
        m_PreviousLaser = null;
        m_NextLaser = null;

        SetBool(EBools.PreviousLaserActivated, false);
        SetBool(EBools.NextLaserActivated, false);

        ActivateToolTip();
	}

    /// <summary>
    /// Above 0.2 the glow blends toward the boost colour; at or below it the glow resets. The
    /// mark's scale is 0.5 plus twice the coefficient: 0 gives the resting 0.5 and 1 gives 2.5.
    /// </summary>
    public void ReactOnLaserBoost(float boostCoef)
    {
        if (boostCoef > 0.2f)
        {
            WagonSelectHColor = Color.Lerp(c_WagonSelectColorNoTouched, c_WagonSelectColorBoost, boostCoef);
        }
        else
        {
            ResetWagonSelectColor();
        }

        ScaleImpact(0.5f + boostCoef * 2);
    }

    /// <summary>
    /// Call once per frame. Example: at a 0.02 frame time, m_Increment gains 0.08 per frame and
    /// reaches 1.04 after 13 frames. The sweep direction then flips. Color.Lerp clamps the
    /// overshoot to the end colour.
    /// </summary>
    public void ReactOnLaserBoostMax()
    {
        m_Increment += c_SpeedWarning * Time.deltaTime;

        Color color;

        if (IsBool(EBools.IsColorBoostMax))
        {
            color	= Color.Lerp(c_WagonSelectColorBoost, c_WagonSelectColorInactived, m_Increment);
        }

        else
        {
            color = Color.Lerp(c_WagonSelectColorInactived, c_WagonSelectColorBoost, m_Increment);
        }

        WagonSelectHColor = color;

        if (m_Increment >= 1)
        {
            SetBool(EBools.IsColorBoostMax, !IsBool(EBools.IsColorBoostMax));
            m_Increment = 0;
        }
    }

    public void ResetWagonSelectColor()
    {
        // Returns to the held or idle glow, depending on whether a finger is on the cart.
        WagonSelectHColor = IsTouched ? c_WagonSelectColorTouched : c_WagonSelectColorNoTouched;
    }

    /// <summary>
    /// While the inventory is open, the frame is shown and the tooltip is hidden. Closing the
    /// inventory hides the frame and re-evaluates the tooltip.
    /// </summary>
    public void OnInventoryOpened(bool b)
    {
        ShowFrame(b);

        if (m_CurrentToolTip != null)
        {
            if (b)
            {
                m_CurrentToolTip.Deactivate();
            }

            else
            {
                ActivateToolTip();
            }
        }
    }

    /// <summary>
    /// f=0 gives the initial position and f=1 gives the gap; Mathf.Lerp clamps f outside that
    /// range. Example: an initial x of 5 and f=0.5 give 11.25 on the right and -11.25 on the left.
    /// </summary>
    public void Open(float f)
    {
        float posX = Mathf.Lerp( m_PositionInitialWagon.x, c_WagonGap, f );
        Vector3 pos = new Vector3( posX, m_PositionInitialWagon.y, m_PositionInitialWagon.z );
        m_WagonSpriteR.transform.localPosition = pos;

        pos.x = -pos.x;
        m_WagonSpriteL.transform.localPosition = pos;
    }

    public void ActivateArrows(bool b)
    {
        // Only the left arrow's state is checked, because both arrows are always toggled together.
        if (m_ArrowsLeft.activeSelf == b)
        {
            return;
        }

        m_ArrowsLeft.SetActive(b);
        m_ArrowsRight.SetActive(b);
    }

    public void ActivateToolTip()
    {
        ActivateToolTip(m_CurrentToolTip);
    }

    #region Internals

    /// <summary>
    /// Takes the sprite and animator from t itself, then matches the direct children by name. Any
    /// role that is not found stays null, and FindWagonElmts checks each one afterwards. Wheel,
    /// boost wheel and laser effect are put at local depths -0.1, -0.2 and -0.3 so the layers stack
    /// in a fixed order.
    /// </summary>
    private void FindWagon(Transform t,
                           out tk2dBaseSprite wagonSprite, out tk2dSpriteAnimator wagonAnim,
                           out tk2dBaseSprite wheel, out tk2dBaseSprite wheelBoost, out tk2dBaseSprite laserEffect,
                           out tk2dBaseSprite wagonFrame, out tk2dBaseSprite wagonFrameH,
                           out tk2dBaseSprite wagonSelectH)
    {
        // WAGON
        wagonSprite = t.GetComponent<tk2dBaseSprite>();
        Vector3 localPos = wagonSprite.transform.localPosition;
        localPos.z = 0;
        wagonSprite.transform.localPosition = localPos;
        // Written once per side, so the value from the side processed later wins.
        m_PositionInitialWagon = wagonSprite.transform.localPosition;

        // WAGON ANIM
        wagonAnim = t.GetComponent<tk2dSpriteAnimator>();

        // WHEEL
        wheel = null;

        // WHEEL BOOST
        wheelBoost = null;

        // LASER IMPACT
        laserEffect = null;

        // FRAMES
        wagonFrame = null;
        wagonFrameH = null;
		wagonSelectH = null;

        // FIND
        for (int i = 0 ; i < t.childCount ; i++)
        {
            Transform childT = t.GetChild(i);

            switch (childT.name)
            {
                // WHEEL
            case c_WagonLightWheel:
            {
                wheel = childT.GetComponent<tk2dBaseSprite>();
                localPos = wheel.transform.localPosition;
                localPos.z = -0.1f;
                wheel.transform.localPosition = localPos;
            }
                break;

                // WHEEL BOOST
            case c_WagonLightWheelBoost:
            {
                wheelBoost = childT.GetComponent<tk2dBaseSprite>();
                if (wheelBoost.IsValid(c_WagonLightWheelBoost))
                {
	                // Starts fully transparent; ActivateNextLaser recolours it, again with zero
	                // alpha.
	                wheelBoost.color = new Color(1,1,1,0);
	                localPos = wheelBoost.transform.localPosition;
	                localPos.z = -0.2f;
	                wheelBoost.transform.localPosition = localPos;
                }
            }
                break;

                // LASER IMPACT
            case c_LaserImpactOnWagonSpriteName:
            {
                laserEffect = childT.GetComponent<tk2dBaseSprite>();
                localPos = laserEffect.transform.localPosition;
                localPos.z = -0.3f;
                laserEffect.transform.localPosition = localPos;
            }
                break;

                // FRAMES
            case c_WagonFrameSpriteName:
            {
                wagonFrame  = childT.GetComponent<tk2dBaseSprite>();
                // The highlight is the frame's first child, so the frame needs at least one child.
                wagonFrameH = childT.GetChild(0).GetComponent<tk2dBaseSprite>();
            }
                break;
            case c_WagonSelectHSpriteName:
            {
				// Only a component of exactly type tk2dSprite is found here; any other sprite type
				// leaves the field null.
				wagonSelectH	= childT.GetComponent<tk2dSprite>();
            }
                break;
            }
        }
    }    

    private void ShowFrame(bool b)
    {
        m_WagonFrameSpriteR.gameObject.SetActive(b);
        m_WagonFrameHSpriteR.gameObject.SetActive(b);

        m_WagonFrameSpriteL.gameObject.SetActive(b);
        m_WagonFrameHSpriteL.gameObject.SetActive(b);
    }

    /// <summary>
    /// The right half's x scale is negated so the two halves mirror each other. Example: 0.5 gives
    /// (0.5, 1, 1) on the left and (-0.5, 1, 1) on the right.
    /// </summary>
    private void ScaleImpact(float scale)
    {
        m_LaserImpactOnRailSpriteL.scale = new Vector3(scale * c_BaseScaleImpactRail, c_BaseScaleImpactRail, 1);
        m_LaserImpactOnRailSpriteR.scale = new Vector3(-scale * c_BaseScaleImpactRail, c_BaseScaleImpactRail, 1);
    }

    /// <summary>
    /// Returns false when the speed is within 1 of zero. Otherwise it moves the cart by speed times
    /// frame time. Example: 600 at 0.02 moves it 12 units. If that reaches a limit, the velocity
    /// bounces back at 0.4 of its size.
    /// </summary>
    private bool ApplyInertia()
    {
        bool isVertical     = m_ParentRail.IsVertical();
        float scalarVelocity = (isVertical ? m_Velocity.y : m_Velocity.x);
        if (Matht.MoreOrLessEquals(scalarVelocity, 0, 1))
        {
            return false;
        }

        float scalarPos = isVertical ? transform.position.y : transform.position.x;
        float dPos      = scalarVelocity * Time.deltaTime;

        scalarPos += dPos;

        if (ClampPosition(scalarPos))
        {
            Velocity = -m_Velocity * c_BounceBrakingCoef;
        }

        return true;
    }

    /// <summary>
    /// Always writes the position and resets z. The limit test is inclusive, so a cart resting
    /// exactly on a limit counts as a hit. Limits.x must not exceed limits.y for the clamp.
    /// </summary>
    private bool ClampPosition(float pos)
    {
        Vector2 limits  = m_ParentRail.Limits;

        bool rep = pos <= limits.x || pos >= limits.y;

        if (rep)
        {
            pos = Mathf.Clamp(pos, limits.x, limits.y);
        }

        if (m_ParentRail.IsVertical())
        {
            transform.position = new Vector3(transform.position.x, pos, c_PosZ);
        }
        else
        {
            transform.position = new Vector3(pos, transform.position.y, c_PosZ);
        }

        return rep;
    }

    /// <summary>
    /// Brakes toward zero without crossing it. Example: 100 with a 0.1 frame time would become -70,
    /// so it stops at 0. The result goes through the setter, so the cap and the near-zero snap
    /// apply too.
    /// </summary>
    private void UpdateVelocity()
    {
        bool isVertical     = m_ParentRail.IsVertical();
        float scalarVelocity = (isVertical ? m_Velocity.y : m_Velocity.x);
        if (Matht.MoreOrLessEquals(scalarVelocity, 0, 0.001f))
        {
            return;
        }

        if (scalarVelocity > 0)
        {
            scalarVelocity -= c_BrakingVelocity * Time.deltaTime;
            if (scalarVelocity < 0)
            {
                scalarVelocity = 0;
            }
        }
        else
        {
            scalarVelocity += c_BrakingVelocity * Time.deltaTime;
            if (scalarVelocity > 0)
            {
                scalarVelocity = 0;
            }
        }

        if (isVertical)
        {
            Velocity = new Vector3(0, scalarVelocity, 0);
        }
        else
        {
            Velocity = new Vector3(scalarVelocity, 0, 0);
        }
    }

    /// <summary>
    /// Moves the mark along the rail axis toward the cart. A gap smaller than one frame's unit of
    /// travel makes the mark snap onto the cart, but only while the cart is moving. A gap under 101
    /// closes by at most 400 times the frame time without overshooting; a gap of 250 jumps 150 to
    /// leave 100.
    /// </summary>
    private void UpdateImpactPosition()
    {
        bool isLeftSide				= m_ParentRail.IsVertical();
        Vector3 wagonPos			= transform.position;
        Vector3 impactOnRailPos		= m_LaserImpactOnRail.position;

        Vector3 deltaPos			= wagonPos - impactOnRailPos;
        float deltaPosScalar        = isLeftSide ? deltaPos.y : deltaPos.x;
        float absValueDelta			= Mathf.Abs(deltaPosScalar);

        if ((absValueDelta / Time.deltaTime) < 1)
        {
            float scalarVelocity = (isLeftSide) ? m_Velocity.y : m_Velocity.x;
            if (Matht.MoreOrLessEquals(scalarVelocity, 0, 1))
            {
                return;
            }

            wagonPos.z = c_LaserImpactPosZ;
            m_LaserImpactOnRail.position = wagonPos;
            return;
        }

        float normalizedDpos;

        if (absValueDelta < c_LaserImpactDecalXMaxPlusOne)
        {
            normalizedDpos   = c_LaserImpactVelocity * Time.deltaTime;
            if (normalizedDpos > absValueDelta)
            {
                normalizedDpos = absValueDelta;
            }
        }
        else
        {
            normalizedDpos   = absValueDelta - c_LaserImpactDecalXMax;
        }

        if (deltaPosScalar	    < 0)    normalizedDpos = -normalizedDpos;
        if (isLeftSide)     impactOnRailPos.y	+= normalizedDpos;
        else                impactOnRailPos.x	+= normalizedDpos;

        m_LaserImpactOnRail.position = impactOnRailPos;
    }

	/// <summary>
	/// Stops the laser and releases it, and closes both halves back to the initial position. It
	/// hides the boost sprites and the rail mark and sets the wheels to zero alpha.
	/// </summary>
	private void DeactivateLaser(LaserWagon laser)
	{
        laser.StopLaser();
        laser.OwnerWagon = null;

        m_WagonSpriteL.transform.localPosition = m_PositionInitialWagon;
        m_WagonSpriteR.transform.localPosition = m_PositionInitialWagon;

        ShowBoostLoading = false;
        ShowMaxBoostSprite = false;

        m_LaserImpactOnRailSpriteL.GetComponent<Renderer>().enabled = false;
        m_LaserImpactOnRailSpriteR.GetComponent<Renderer>().enabled = false;

        m_WagonLightWheelL.SetAlpha(0.0f);
        m_WagonLightWheelR.SetAlpha(0.0f);
    }

    /// <summary>
    /// Works only while the current tooltip is shown. When the cart crosses the midpoint threshold,
    /// the other tooltip of the pair takes over.
    /// </summary>
    private void UpdateToolTip()
    {
        if ((m_CurrentToolTip == null) ||
            (!m_CurrentToolTip.IsActivated()))
        {
            return;
        }

        ToolTip t = ComputeCurrentToolTip();

        if (t != m_CurrentToolTip)
        {
            ActivateToolTip(t);
        }
    }

    /// <summary>
    /// Picks the reverse tooltip past 384 on y for vertical rails, or past 512 on x for horizontal
    /// rails. Requires a parent rail.
    /// </summary>
    private ToolTip ComputeCurrentToolTip()
    {
        ToolTip t = null;

        Vector3 pos = transform.position;

        if (m_ParentRail.IsVertical())
        {
            t = (pos.y > 384.0f) ? m_ToolTipReverse : m_ToolTip;
        }
        else
        {
            t = (pos.x > 512.0f) ? m_ToolTipReverse : m_ToolTip;
        }

        return(t);
    }

    /// <summary>
    /// Hides the current tooltip when there is no active laser or a switch is pending. Otherwise it
    /// shows the spam hint if the laser supports spam and its spam mask is still zero; if not, it
    /// checks the boost hint the same way. When neither applies, both tooltips are released.
    /// </summary>
    private void ActivateToolTip(ToolTip toolTip)
    {
        if (toolTip == null)
        {
            return;
        }

        if ((m_ActiveLaser == null) ||
            (m_NextLaser != null))
        {
            if (m_CurrentToolTip != null)
            {
                m_CurrentToolTip.Deactivate();
            }
            return;
        }

        Laser.SLaserDatas datas = m_ActiveLaser.LaserDatas;

        string text;
        string animName;

        if ((m_ActiveLaser.SpamAlreadyUsedMask == 0) &&
            (datas.Is(Laser.ELaserDataBools.Spam)))
        {
            text        = Localization.GetLocalizedText("ToolTip_Spam");
            animName    = "FingerCannonSpam";
        }
        else if ((m_ActiveLaser.BoostAlreadyUsedMask == 0) &&
                 (datas.Is(Laser.ELaserDataBools.Boost)))
        {
            text        = Localization.GetLocalizedText("ToolTip_Boost");
            animName    = "FingerCannonBoost";
        }
        else
        {
            SetToolTips(null, null);
            return;
        }

        toolTip.Owner   = this;
        toolTip.Activate(transform.position, text, 10.0f, animName);
    }

    /// <summary>
    /// Scans only the direct children of the cart. After the scan, each expected element is checked
    /// with IsValid. The select glows get the base interface colour only when their check passes.
    /// </summary>
    private void FindWagonElmts()
    {
        for (int i = 0 ; i < transform.childCount ; i++)
        {
            Transform childTransform = transform.GetChild(i);

            switch (childTransform.name)
            {
                // WAGON - RIGHT
            case c_WagonRightSpriteName:
            {
                FindWagon(childTransform, out m_WagonSpriteR, out m_WagonRightAnimator,
                          out m_WagonLightWheelR, out m_WagonLightWheelBoostR, out m_LaserImpactOnWagonSpriteR,
                          out m_WagonFrameSpriteR, out m_WagonFrameHSpriteR,
                          out m_WagonSelectHSpriteR);
            }
                break;

                // WAGON - LEFT
            case c_WagonLeftSpriteName:
            {
                FindWagon(childTransform, out m_WagonSpriteL, out m_WagonLeftAnimator,
                          out m_WagonLightWheelL, out m_WagonLightWheelBoostL, out m_LaserImpactOnWagonSpriteL,
                          out m_WagonFrameSpriteL, out m_WagonFrameHSpriteL,
                          out m_WagonSelectHSpriteL);
            }
                break;

                // HALO BOOST MAX
            case c_LaserHaloBoostMax:
            {
                m_WagonBoostMaxSprite = childTransform.GetComponent<tk2dBaseSprite>();
                Vector3 localPos = m_WagonBoostMaxSprite.transform.localPosition;
                // Halo and loading sprites sit at local z 0.2 and start hidden until boost logic
                // enables them.
                localPos.z = 0.2f;
                m_WagonBoostMaxSprite.transform.localPosition = localPos;
                if (m_WagonBoostMaxSprite.IsValid(c_LaserHaloBoostMax))
                {
                    m_WagonBoostMaxSprite.GetComponent<Renderer>().enabled = false;
                }
                m_WagonBoostMaxAnimSprite = childTransform.GetComponent<tk2dSpriteAnimator>();
            }
                break;

                // BOOST LOADING
            case c_LaserBoostLoading:
            {
                m_WagonBoostLoadingSprite = childTransform.GetComponent<tk2dBaseSprite>();
                Vector3 localPos = m_WagonBoostLoadingSprite.transform.localPosition;
                localPos.z = 0.2f;
                m_WagonBoostLoadingSprite.transform.localPosition = localPos;
                if (m_WagonBoostLoadingSprite.IsValid(c_LaserBoostLoading))
                {
                    m_WagonBoostLoadingSprite.GetComponent<Renderer>().enabled = false;
                }
                m_WagonBoostLoadingAnimSprite = childTransform.GetComponent<tk2dSpriteAnimator>();
            }
                break;

                // ARROWS (ui)
            case c_WagonArrowsRight:
            {
                m_ArrowsRight = childTransform.gameObject;
            }
                break;
            case c_WagonArrowsLeft:
            {
                m_ArrowsLeft = childTransform.gameObject;
            }
                break;
            }
        }

        // RIGHT
        m_WagonSpriteR.IsValid(c_WagonRightSpriteName);
        m_WagonRightAnimator.IsValid(c_WagonRightSpriteName);

        m_WagonLightWheelR.IsValid(c_WagonLightWheel);
        m_WagonLightWheelBoostR.IsValid(c_WagonLightWheelBoost);

        m_LaserImpactOnWagonSpriteR.IsValid(c_LaserImpactOnWagonSpriteName);

        m_WagonFrameSpriteR.IsValid(c_WagonFrameSpriteName);
        m_WagonFrameHSpriteR.IsValid(c_WagonFrameSpriteName);
		if (m_WagonSelectHSpriteR.IsValid(c_WagonSelectHSpriteName))
		{
	        m_WagonSelectHSpriteR.color				= Constants.INTERFACE_GLOW_COLOR_BASE;
		}

        // LEFT
        m_WagonSpriteL.IsValid(c_WagonLeftSpriteName);
        m_WagonLeftAnimator.IsValid(c_WagonLeftSpriteName);

        m_WagonLightWheelL.IsValid(c_WagonLightWheel);
        m_WagonLightWheelBoostL.IsValid(c_WagonLightWheelBoost);

        m_LaserImpactOnWagonSpriteL.IsValid(c_LaserImpactOnWagonSpriteName);

        m_WagonFrameSpriteL.IsValid(c_WagonFrameSpriteName);
        m_WagonFrameHSpriteL.IsValid(c_WagonFrameSpriteName);
		if (m_WagonSelectHSpriteL.IsValid(c_WagonSelectHSpriteName))
		{
			m_WagonSelectHSpriteL.color				= Constants.INTERFACE_GLOW_COLOR_BASE;
		}

        // HALO BOOST MAX
        m_WagonBoostMaxSprite.IsValid(c_LaserHaloBoostMax);
        m_WagonBoostMaxAnimSprite.IsValid(c_LaserHaloBoostMax);

        // BOOST LOADING
        m_WagonBoostLoadingSprite.IsValid(c_LaserBoostLoading);
        m_WagonBoostLoadingAnimSprite.IsValid(c_LaserBoostLoading);

        // ARROWS
        m_ArrowsRight.IsValid(c_WagonArrowsRight);
        m_ArrowsLeft.IsValid(c_WagonArrowsLeft);
    }

    private void FindRailsLaserImpact()
    {
        // Creates one mark per cart. Its Impact_L and Impact_R sprites stay hidden until
        // ActivateNextLaser and start at the resting scale of 0.5.
        GameObject impactOnRail = AssetManager.Instance.InstantiatePrefab( c_LaserImpactPath );

        m_LaserImpactOnRail         = impactOnRail.transform;

        //LEFT
        string sprite_L = "Impact_L";
        m_LaserImpactOnRailSpriteL  = Finder.FindComponent<tk2dBaseSprite>(m_LaserImpactOnRail, sprite_L);
        m_LaserImpactOnRailSpriteL.GetComponent<Renderer>().enabled = false;

        //RIGHT
        string sprite_R = "Impact_R";
        m_LaserImpactOnRailSpriteR  = Finder.FindComponent<tk2dBaseSprite>(m_LaserImpactOnRail, sprite_R);
        m_LaserImpactOnRailSpriteR.GetComponent<Renderer>().enabled = false;

        ScaleImpact(0.5f);
    }

    /// <summary>
    /// Switching to a different tooltip hides the old one. Passing null also clears the normal and
    /// reverse pair. Owner is not changed here.
    /// </summary>
    public void SetToolTip(ToolTip toolTip)
    {
        if ((m_CurrentToolTip != null) &&
            (m_CurrentToolTip != toolTip))
        {
            m_CurrentToolTip.Deactivate();
        }

        m_CurrentToolTip = toolTip;

        if (toolTip == null)
        {
            m_ToolTip			= null;
            m_ToolTipReverse	= null;
        }
    }
    #endregion

    #endregion
}
