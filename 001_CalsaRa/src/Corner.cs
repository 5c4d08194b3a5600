/*
 * Drives the screen-corner widget: a tap or a slide toggles the layout's inventory, and
 * ToggleCorner runs the corner's animation state machine. The states run None/Close → PrepareOpen
 * → Open → PrepareClose → Close. Each Prepare state advances only when the sprite animator reports
 * a finished clip. Awake finds the child sprites and starts in None. Activate(true) enters Close,
 * which shows a highlighted glow and an open tooltip when some laser wagon has a level above zero
 * but hasn't been seen yet. SetLayout must be called before taps, slides or UpdateSlideDirection,
 * since they read the layout's inventory.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Pause;

public sealed class Corner : XKBehaviour, ISlidable, IPausable, IToolTipOwner, ITouchable
{
	private const float		c_MaxDistThresholdBase = 140;
	/// <summary>
	/// TouchedThreshold reports this squared radius, 140 * 140 = 19600.
	/// </summary>
	private const float		c_MaxSqrDistThreshold = c_MaxDistThresholdBase * c_MaxDistThresholdBase;

	private const float		c_CornerUnactiveAlpha = 0.5f;
	private const float		c_SpeedRotateCircleBig = 20;
	/// <summary>
	/// These are degrees per second. The opposite signs spin the two circles in opposite directions
	/// while Open.
	/// </summary>
	private const float		c_SpeedRotateCircleLittle = -50;

	private const float		c_PosZ = 3;

	private const string	c_SpriteNameCircleBig = "CircleBig";
	private const string	c_SpriteNameCircleLittle = "CircleLittle";
	private const string	c_SpriteNameGlow = "Corner_H";

	private const string	c_OpenGlowTexName = "Corner_Open_H";
	private const string	c_CloseGlowTexName = "Corner_01_H";

	private Vector3			m_TouchableCenterPos;

	private tk2dBaseSprite	m_Corner;
	private tk2dSpriteAnimator	m_CornerAnimator;
	private tk2dBaseSprite	m_Glow;

	private tk2dBaseSprite	m_CircleBig;
	private tk2dBaseSprite	m_CircleLittle;

	private Layout			m_Layout;

	private Vector3			m_SlideDirBase;

	private ECornerState	m_CornerState;

	private ToolTip			m_ToolTip;

	/// <summary>
	/// The screen anchor is also used as the touch center and the tooltip position.
	/// </summary>
	private readonly Vector3	c_ScreenPos = new Vector3( 1024, 0, c_PosZ );
	private readonly Vector3	c_PosCircle = new Vector3( -54.5f, 54.5f, 0 );
	private readonly Vector3	c_PosCornerH = new Vector3( 0, 0, 1 );

	public enum ECornerState : byte
	{
		None			= 0,
		PrepareOpen		= 1,
		Open			= 2,
		PrepareClose	= 3,
		Close			= 4,
	}

	public void	SetLayout( Layout layout )
	{
		m_Layout = layout;
	}

	//-------
	// UNITY DELEGATES
	//-------

	protected override void	Awake()
	{
		base.Awake();

		// The base direction points diagonally up-left. UpdateSlideDirection negates it while the
		// inventory is open.
		m_SlideDirBase = new Vector3( -0.5f, 0.5f, 0 );
		WantedSlideDirection = m_SlideDirBase;

		// Corner.
		transform.position = m_TouchableCenterPos = c_ScreenPos;

		m_Corner = GetComponent<tk2dBaseSprite>();
		m_CornerAnimator = GetComponent<tk2dSpriteAnimator>();

		// This result is ignored. Only the animator check gates hooking the completion callback,
		// and the Prepare states need that callback to advance.
		m_Corner.IsValid();

		if ( m_CornerAnimator.IsValid() )
			m_CornerAnimator.AnimationCompleted = OnAnimationCompleted;

		// Circles.
		m_CircleBig = Finder.FindComponent<tk2dBaseSprite>( transform, c_SpriteNameCircleBig );
		if ( m_CircleBig.IsValid( c_SpriteNameCircleBig ) )
		{
			m_CircleBig.transform.localPosition = c_PosCircle;
		}

		m_CircleLittle = Finder.FindComponent<tk2dBaseSprite>( transform, c_SpriteNameCircleLittle );
		if ( m_CircleLittle.IsValid( c_SpriteNameCircleLittle ) )
		{
			m_CircleLittle.transform.localPosition = c_PosCircle;
		}

		//Glow
		m_Glow = Finder.FindComponent<tk2dBaseSprite>( transform, c_SpriteNameGlow );
		if ( m_Glow.IsValid( c_SpriteNameGlow ) )
		{
			m_Glow.transform.localPosition = c_PosCornerH;
			m_Glow.color = Constants.INTERFACE_GLOW_COLOR_HIGHLIGHT;
		}

		// Starting in None hides the glow and the circles until Activate(true) moves the corner to
		// Close.
		SetState( ECornerState.None );
	}

	protected override void Update()
	{
		base.Update();

		switch ( m_CornerState )
		{
			case ECornerState.Open:
				// The circles are hidden outside Open, so they spin only while visible.
				m_CircleBig.transform.Rotate( 0, 0, c_SpeedRotateCircleBig * Time.deltaTime );
				m_CircleLittle.transform.Rotate( 0, 0, c_SpeedRotateCircleLittle * Time.deltaTime );
				break;
		}
	}

	//-------
	// PUBLIC METHODS
	//-------

	public void	ToggleCorner()
	{
		// Toggles during PrepareOpen or PrepareClose are ignored, so a running animation is never
		// restarted.
		switch ( m_CornerState )
		{
			case ECornerState.None:
			case ECornerState.Close:
				SetState( ECornerState.PrepareOpen );
				break;

			case ECornerState.Open:
				SetState( ECornerState.PrepareClose );
				break;
		}
	}

	public void	UpdateSlideDirection()
	{
		float	factor = 1.0f;

		// With the inventory open, (-0.5, 0.5) becomes (0.5, -0.5), so the slide that closes it
		// goes back the other way.
		if ( m_Layout.Inventory.IsOpened() )
			factor = -1.0f;

		WantedSlideDirection = m_SlideDirBase * factor;
	}

	public void		Activate( bool b )
	{
		// An inactive corner is drawn at 0.5 alpha. Deactivating changes only the colour, while
		// activating also resets the state to Close.
		m_Corner.color = new Color( 1, 1, 1, b ? 1.0f : c_CornerUnactiveAlpha );

		if ( b )
			SetState( ECornerState.Close );
	}

	public void		OnLeaveInGame()
	{
		SetState( ECornerState.None );

		// State None keeps OnAnimationCompleted from advancing anything, so the closed frame
		// stays.
		m_CornerAnimator.Play( "CornerCloseFinal" );
	}

	//-------
	// PRIVATE METHODS
	//-------

	private bool	ComputeHighlight()
	{
		foreach ( LaserWagon laserWagon in MonoBehaviourPersistantSingleton<GameManager>.Instance.Equipments.LasersWagon )
		{
			// A wagon counts as new only if it has been upgraded at least once and its AlreadySaw
			// flag is still false.
			if ( laserWagon.Datas.CurrentLevel > 0 && !laserWagon.AlreadySaw )
				return true;
		}

		return false;
	}

	private void	SetState( ECornerState cornerState )
	{
		switch ( cornerState )
		{
			case ECornerState.None:
				m_Glow.SetSprite( c_CloseGlowTexName );
				m_Glow.gameObject.SetActive( false );
				ShowCircles( false );
				break;

			case ECornerState.PrepareOpen:
				m_Glow.gameObject.SetActive( false );
				m_CornerAnimator.Play( "CornerOpen" );
				break;

			case ECornerState.Open:
				m_CornerAnimator.Play( "CornerOpenFinal" );
				m_Glow.SetSprite( c_OpenGlowTexName );
				m_Glow.gameObject.SetActive( true );
				ShowCircles( true );
				break;

			case ECornerState.PrepareClose:
				m_CornerAnimator.Play( "CornerClose" );
				m_Glow.gameObject.SetActive( false );
				ShowCircles( false );
				break;

			case ECornerState.Close:
				m_CornerAnimator.Play( "CornerCloseFinal" );
				m_Glow.SetSprite( c_CloseGlowTexName );
				// The glow is shown and registered with the highlighter only when new upgrades are
				// unseen. Otherwise it is removed and the tooltip is hidden.
				bool highlight = ComputeHighlight();
				m_Glow.gameObject.SetActive( highlight );
				Highlighter highlighter = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetHighlighter();
				if ( highlight )
				{
					highlighter.Add( m_Glow );
					if ( m_ToolTip != null )
						m_ToolTip.Activate( TouchableCenter, Localization.GetLocalizedText( "ToolTip_Open" ), 10 );
				}
				else
				{
					highlighter.Remove( m_Glow );
					if ( m_ToolTip != null )
						m_ToolTip.Deactivate();
				}

				break;
		}

		// The new state is stored after the switch, so the code inside it still sees the previous
		// state.
		m_CornerState = cornerState;
	}

	private void	OnAnimationCompleted( tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip )
	{
		// Any finished clip advances the state, whichever clip it was. A finished clip in Open,
		// Close or None changes nothing.
		switch ( m_CornerState )
		{
			case ECornerState.PrepareOpen:
				SetState( ECornerState.Open );
				break;

			case ECornerState.PrepareClose:
				SetState( ECornerState.Close );
				break;
		}
	}

	private void	ShowCircles( bool b )
	{
		m_CircleBig.gameObject.SetActive( b );
		m_CircleLittle.gameObject.SetActive( b );
	}

	#region ITouchable

	public Vector3	TouchableCenter
	{
		get
		{
			return m_TouchableCenterPos;
		}
	}

	public Vector3	TouchPos
	{
		get;
		set;
	}

	public Vector3	Velocity
	{
		get;
		set;
	}

	public string	TouchableName
	{
		get
		{
			return name;
		}
	}

	public float	TouchedThreshold
	{
		get
		{
			return c_MaxSqrDistThreshold;
		}
	}

	public bool		IsTouched
	{
		get;
		set;
	}

	public bool		HasTouchMoved
	{
		get;
		set;
	}

	public int		FingerId
	{
		get;
		set;
	}

	public int		Priority
	{
		get;
		set;
	}

	public bool		IsTouchable
	{
		get;
		set;
	}

	public bool		IsSleeping
	{
		get;
		set;
	}

	public bool		BeganTouchOutsideEnabled
	{
		get
		{
			return true;
		}
	}

	public void	OnBeganTouch()
	{

	}

	public void	OnReleaseTouch()
	{

	}

	public void	OnTapped()
	{
		Inventory	inventory = m_Layout.Inventory;

		// This flips the inventory, not the corner state.
		inventory.Open( !inventory.IsOpened() );
	}

	public bool	IsMine( ITouchable touchable )
	{
		// Reference comparison: the cast yields null for other types, so only this exact instance
		// matches.
		return touchable as Corner == this;
	}

	#endregion
	#region ISlidable

	public Vector3	FirstTouchPos
	{
		get;
		set;
	}

	public Vector3	WantedSlideDirection
	{
		get;
		set;
	}

	public bool		HasBeenSlided
	{
		get;
		set;
	}

	public void		OnSlide()
	{
		// A slide has the same effect as a tap.
		OnTapped();
	}
	#endregion

	#region IPausable implementation

	public void		Register( object layer )
	{
		Singleton<PauseManager>.Instance.RegisterObject( this, layer );
	}

	public void		Unregister()
	{
		Singleton<PauseManager>.Instance.UnregisterObject( this );
	}

	public object[]	Pause( object layer )
	{
		// The sleeping flag is set and cleared by pause and resume. Nothing needs restoring, so
		// null is returned.
		IsSleeping = true;
		return null;
	}

	public void		Resume( object[] param, object layer )
	{
		IsSleeping = false;
	}
	#endregion
	#region IToolTipOwner

	public void		SetToolTip( ToolTip toolTip )
	{
		m_ToolTip = toolTip;

		// A tooltip assigned later is shown at once with the same text that the Close state uses.
		if ( toolTip != null )
			toolTip.Activate( TouchableCenter, Localization.GetLocalizedText( "ToolTip_Open" ), 10 );
	}

	#endregion
}
