/*
 * Base behaviour shared by every enemy and ally unit. It tracks health, a packed set of status
 * flags, a reserved map square and a sprite color rebuilt each frame, and it drives an AIFSM and
 * an AIModifiersComponent that are created in Awake. Each OnUpdate resets the color to the base
 * gray and marks the hit center dirty before stepping the state machine. OnLateUpdate then darkens
 * the color near the screen edges and writes it to the sprite. Spawning refills health from
 * HealthMax and places the unit at its computed depth; damage either kills the unit or starts
 * blinking, and release frees the map square, modifiers, blinker and state machine.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;

public abstract class AI : DynamicEntity, IFSMOwner<AI>, ISpawnable, IBlinking
{
	#region Enum

	/// <summary>
	/// Two aliases split the list. SpawnableEnemiesCount equals HornetEgg (6), so it counts Hornet
	/// through HornetMother. EnemiesCount equals Drone (8), so it counts every entry before Drone.
	/// Count ends at 15.
	/// </summary>
	public enum ESpriteType : byte
	{
		Hornet = 0,
		SimpleHornet,
		Rot,
		FishStick,
		Cricket,
		HornetMother,

		HornetEgg,
		SpawnableEnemiesCount = HornetEgg,
		HornetMotherChrysalis,

		Drone,
		EnemiesCount = Drone,

		Lure,
		Prism,
		Mirror,
		Guided,
		Turret,
		NuclearStation,
		Count
	}

	[System.FlagsAttribute]
	public enum EAIBools : int
	{
		None	        = 0x00,

		ParentCount     = 0x02,

		HasReachedTarget    = 1 << ParentCount + 0,
		WasTakingDamages    = 1 << ParentCount + 1,
		IsCondemned         = 1 << ParentCount + 2,
		PositionReserved    = 1 << ParentCount + 3,
		IsUnderground       = 1 << ParentCount + 4,
		IsFrozen			= 1 << ParentCount + 5,
		IsRepel				= 1 << ParentCount + 6,
		IsDizzy				= 1 << ParentCount + 7,
		IsElectrified       = 1 << ParentCount + 8,
		HitableCenterDirty = 1 << ParentCount + 9,

		Count,
	}

	#endregion //Enum

	#region Fields

	#region Static
	
	private const float						c_DefaultHitableRadius				= 10.0f;
	
	private const float						c_DefaultPosZ						= 19.0f;

	protected const float					c_ZOrderEnumGap						= 1.0f;

	/// <summary>
	/// Depth chosen by ComputeFinalPosZ during Awake and written into the position's z on every
	/// Spawn.
	/// </summary>
	protected float							m_FinalPosZ;

	public static readonly Color			c_ColorBase							= new Color(0.5f, 0.5f, 0.5f);

	private const float						c_BaseColor							= 0.5f;

	private const float						c_BlinkColorOff						= 0.7f;

	private const float						c_BlinkColorOn						= 2.0f;

	protected static readonly Color			c_ColorBlinkBase					= new Color(c_BlinkColorOff, c_BlinkColorOff, c_BlinkColorOff);	
	protected static readonly Color			c_ColorBlink						= new Color(c_BlinkColorOn, c_BlinkColorOn, c_BlinkColorOn);	

	protected Blinker					    m_Blinker;

	private const float						c_FogOfWarMargin					= 100;
	private const float						c_FogOfWarStartX					= 412;
	private const float						c_FogOfWarStartY					= 284;
	private const float						c_FogOfWarMinIntensity				= 0.2f;

	private const float						c_DefaultMaxForce					= 10000.0f;

	private const float						c_DefaultWeightCoef					= 10.0f;
	
	#endregion //Static

	#region Serialized Fields

	[SerializeField]
	private bool							m_DebugMe							= false;

	#endregion //Serialized Fields

	/// <summary>
	/// Rebuilt every frame: reset to c_ColorBase in OnUpdate, scaled by modifiers through
	/// ComputedColor and by fog in OnLateUpdate, then copied to SpriteColor.
	/// </summary>
	private Color							m_ComputedColor;

	protected AIFSM							m_AIFSM								= null;
	protected AIModifiersComponent			m_ModifiersComp						= null;

	private Vector3							m_SpawnPoint;

	/// <summary>
	/// Accumulated by UpdateMovingToTarget and reset to 0 each time it passes the timeout.
	/// </summary>
	protected float							m_ChangeTargetTimer					= 0;

	protected InGameState.LaserHitInfo[]	m_LaserAttackers					= null;

	protected SouthernCross[]				m_CrossAttackers					= null;

	private float							m_HealthPoints						= 0;

	/// <summary>
	/// Map square held while PositionReserved is set; UnreserveTargetPosition frees this same
	/// square.
	/// </summary>
	private Vector3							m_TargetPosition;

	private float							m_ScaleNibble;

	private float							m_CurrentSpeed;

	private Vector3							m_HitableCenter;		
	#endregion //Fields

	#region Publics

	#region Accessors

	public abstract ESpriteType				SpriteType							{ get; }
	
	public AIModifiersComponent				AIModifiersComp						{ get { return m_ModifiersComp; }}

	public float							HealthPoints						{ get { return m_HealthPoints; } protected set { m_HealthPoints = value; } }

	public Vector3							SpawnPoint							{ get { return m_SpawnPoint; } }

	public float							ChangeTargetTimer					{ get { return m_ChangeTargetTimer; } set { m_ChangeTargetTimer = value; } }

	/// <summary>
	/// Freezing drops MaxSpeed to 0 and plays the runtime type name with _Ice appended. Thawing
	/// restores BaseMaxSpeed and resumes the default animation, which also discards any slow a
	/// modifier had applied.
	/// </summary>
	public virtual bool						IsFrozen							{ get { return this.IsBool(EAIBools.IsFrozen); } 
																				 set { this.SetBool(EAIBools.IsFrozen, value);
                                                                                       this.MaxSpeed = value ? 0 : this.BaseMaxSpeed; 
																					   if (value){ this.StopAnimation(); PlayAnimation(this.GetType() + "_Ice"); } 
                                                                                       else { this.PlayAnimation(true); } } }

	public bool								IsCondemned							{ get { return this.IsBool(EAIBools.IsCondemned); } set { this.SetBool(EAIBools.IsCondemned, value); } }

	/// <summary>
	/// Reads false when no Blinker was added. Setting true calls Activate, while setting false only
	/// disables the component.
	/// </summary>
	public bool								IsBlinking							{ get { return m_Blinker != null ? m_Blinker.enabled : false; } 
                                                                                 set { if (m_Blinker != null) { if (value) { m_Blinker.Activate(); } else { m_Blinker.enabled = false; } } } }

	public virtual float					ScaleNibble							{ get { return m_ScaleNibble; } set { m_ScaleNibble = value; } }

	public Vector3							TargetPosition						{ get { return m_TargetPosition; } }

	public bool								DebugMe								{ get { return m_DebugMe; } set { m_DebugMe = value; } }

	public bool								IsRepel								{ get { return this.IsBool(EAIBools.IsRepel); } set { this.SetBool(EAIBools.IsRepel, value); } }

	public bool								IsUnderground						{ get { return this.IsBool(EAIBools.IsUnderground); } 
																				  set { this.SetBool(EAIBools.IsUnderground, value); } }

	public float							FinalPosZ							{ get { return m_FinalPosZ; } set { m_FinalPosZ = value; } }

	public bool								IsDizzy								{ get { return this.IsBool(EAIBools.IsDizzy); } set { this.SetBool(EAIBools.IsDizzy, value); } }

	public float							CurrentSpeed						{ get { return m_CurrentSpeed; } set { m_CurrentSpeed = value; } }

	/// <summary>
	/// Lazily cached. The dirty flag is raised in Awake and at each OnUpdate, so
	/// ComputeHitableCenter runs at most once per frame, on the first read.
	/// </summary>
	public Vector3							HitableCenter						{ get {
			
																					if (this.IsBool(EAIBools.HitableCenterDirty))
																					{
																						this.SetBool(EAIBools.HitableCenterDirty, false);
																						this.m_HitableCenter = this.ComputeHitableCenter();
																					}

																					return m_HitableCenter;
                                                                                } }

	public virtual float					ExplosionScaleFactor				{ get { return 1.0f; } }

	public InGameState.LaserHitInfo[] LaserAttackers { get { return m_LaserAttackers; } }

	protected virtual float					PosZ								{ get { return c_DefaultPosZ; } }

	protected virtual short					HealthMax							{ get { return 0; } }

	protected bool							WasTakingDamages					{ get { return this.IsBool(EAIBools.WasTakingDamages); } set { this.SetBool(EAIBools.WasTakingDamages, value); } }
	#endregion //Accessors

	#region Methods

	/// <summary>
	/// Unlike IsBool, this is true when any bit of b is set, so a combined mask such as IsFrozen |
	/// IsDizzy matches if either flag holds.
	/// </summary>
	public bool					            IsBoolOr(AI.EAIBools b)                     {return (m_BoolsMask & (int)b) != 0;}

	#endregion //Methods

	#region Unity API

	protected AI() : base() {}

	/// <summary>
	/// ComputeFinalPosZ is abstract and runs here before m_AIFSM and m_ModifiersComp are assigned,
	/// so both are still null inside overrides.
	/// </summary>
	protected override void			        Awake()
	{
		base.Awake();

		this.MaxForce					    = c_DefaultMaxForce;
		this.MaxSpeed					    = this.BaseMaxSpeed;

		m_InternalMass				        = this.InternalMass;
		this.AxisZIgnore			        = true;

		this.SetBool(EAIBools.HitableCenterDirty, true);

		this.ComputeFinalPosZ();

		m_AIFSM								= new AIFSM(this);
		m_ModifiersComp						= new AIModifiersComponent(this);
	}

	protected abstract void			        ComputeFinalPosZ();

	protected override void         		OnUpdate()
	{
		base.OnUpdate();

		// Starting from the base color each frame keeps the tints from modifiers and fog from
		// compounding across frames.
		m_ComputedColor				        = c_ColorBase;

		this.SetBool(EAIBools.HitableCenterDirty, true);

		m_AIFSM.UpdateFSM();
	}

	protected override void					OnLateUpdate()
	{
		base.OnLateUpdate();

		// Fog runs before ApplyColors so its darkening lands in the color assigned this frame.
		this.UpdateFogOfWar();

		this.ApplyColors();
		m_AIFSM.LateUpdateFSM();
	}

	/// <summary>
	/// Runs before ReleaseEntity. After the base work it frees any reserved map square, resets the
	/// modifiers and stops blinking.
	/// </summary>
	public override void					PrepareReleaseEntity()
	{
		base.PrepareReleaseEntity();

		this.UnreserveTargetPosition();
		m_ModifiersComp.Reset();

		this.IsBlinking							= false;
	}

	/// <summary>
	/// Clearing the attacker arrays and WasTakingDamages means a pooled instance starts its next
	/// life without stale hits, and Resume will not restart blinking.
	/// </summary>
	public override void					ReleaseEntity()
	{
		base.ReleaseEntity();

		if (m_Blinker != null)
		{
			m_Blinker.enabled				= false;
		}
        m_AIFSM.Shutdown();

		m_LaserAttackers			= null;
		m_CrossAttackers			= null;

		this.SetBool(EAIBools.WasTakingDamages, false);
	}

	protected override void		            OnReachTarget()
	{
        base.OnReachTarget();
        this.SetBool(EAIBools.HasReachedTarget, true);
	}

    protected override float                AlphaFactor { get { return 0.5f; } }

	#endregion //Unity API


	#region IFSMOwner

	public new SimpleFSM<AI>				GetFSM()							{ return m_AIFSM; }

	#endregion //IFSMOwner

	#region ISpawnable

	/// <summary>
	/// Pooled instances stay inactive until they are spawned.
	/// </summary>
	public virtual void						InitializeSpawnable(ISwarm swarm)	
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Because position is passed by ref, the caller sees its z replaced by m_FinalPosZ. Health is
	/// refilled from HealthMax, so a subclass that keeps the default of 0 spawns with IsAlive
	/// returning false.
	/// </summary>
	public virtual bool						Spawn(ref Vector3 position)
	{
        this.Spawn();

        position.z = m_FinalPosZ;
		m_SpawnPoint						= position;

		this.SpriteColor					= c_ColorBase;
		this.SetBool(EAIBools.IsCondemned, false);

		m_HealthPoints						= HealthMax;

        return true;
	}

	/// <summary>
	/// Linear in speed. A BaseMaxSpeed of 100 gives 2.317 - 0.45 = 1.867, and faster units get
	/// shorter times.
	/// </summary>
	public float							GetSpawnTime()						
	{
		return -0.0045f * this.BaseMaxSpeed + 2.317f;
	}

	#endregion //ISpawnable


	/// <summary>
	/// Explodes only if the unit has taken damage since its last release.
	/// </summary>
	public void							    Die()
	{
		Die(IsBool(EAIBools.WasTakingDamages));
	}

	public bool								IsAlive()
	{
		return m_HealthPoints > 0;
	}

	public bool							    HasReachedTarget()
	{
		return IsBool(EAIBools.HasReachedTarget);
	}
	
	/// <summary>
	/// Blinking is stopped while paused. Resume turns it back on only when WasTakingDamages is set,
	/// not from the state before the pause.
	/// </summary>
	public override object[]				Pause(object layer)
	{
		var ret								= base.Pause(layer);

		if (IsBlinking)
		{
			IsBlinking						= false;
		}

		return ret;
	}

	public override void					Resume(object[] param, object layer)
	{
		base.Resume(param, layer);

		if (IsBool(EAIBools.WasTakingDamages))
		{
			IsBlinking						= true;
		}
	}

	public Color		ComputedColor										{ get { return m_ComputedColor; } set { m_ComputedColor = value; } }

    /// <summary>
    /// Example: a unit with 10 HP hit for 4 keeps 6 and starts blinking. A further hit of 6 brings
    /// it to 0, and because IsAlive needs HP above 0, the unit dies with an explosion.
    /// </summary>
    public virtual void TakeDamages(float dmg) 
	{
		m_HealthPoints				-= dmg; 

		if (! IsAlive())
		{
			Die(true);
		}
		else 
		{ 
			IsBlinking				= true;
			SetBool(EAIBools.WasTakingDamages, true);
		}
	}

	/// <summary>
	/// Marks the grid square occupied on the in-game map and remembers it in m_TargetPosition.
	/// </summary>
	public void							ReserveTargetPosition(Vector3 pos)
	{
		m_TargetPosition			= pos;
		SetBool(EAIBools.PositionReserved, true);
		InGame.MapInGame.SetState(m_TargetPosition, Map.EGridSquareState.Occupied, true);
	}

	public void							UnreserveTargetPosition()
	{
		// The flag check makes repeated calls harmless, because the square is released only once.
		if (IsBool(EAIBools.PositionReserved))
		{
			SetBool(EAIBools.PositionReserved, false);
			InGame.MapInGame.SetState(m_TargetPosition, Map.EGridSquareState.Occupied, false);
		}
	}

	/// <summary>
	/// Returns true once per period. With a timeout of 2, the timer passes 2 after about two
	/// seconds of frames, reports true and restarts from 0.
	/// </summary>
	public bool							UpdateMovingToTarget(float timeout)
	{
		m_ChangeTargetTimer			+= Time.deltaTime;
		if (m_ChangeTargetTimer > timeout)
		{
			m_ChangeTargetTimer		= 0;
			return true;
		}
		return false;
	}

	public void							ResetReachTarget()
	{
		SetBool(EAIBools.HasReachedTarget, false);
	}

	protected void						            SetBool(EAIBools b, bool value)
	{
		if (value)	
		{
			m_BoolsMask 				|= (int)b; 
		}
		else	
		{ 
			m_BoolsMask &= ~(int)b;	
		}
	}

	/// <summary>
	/// True only when every bit of b is set.
	/// </summary>
	protected bool							        IsBool(EAIBools b)                          {return (m_BoolsMask & (int)b) == (int)b;} 

	public virtual float					        HitableRadius								{ get{ return AI.c_DefaultHitableRadius;} }

    protected virtual Vector3                       ComputeHitableCenter()                      { return this.Position; }
	

    /// <summary>
    /// Frozen units use the Ice explosion; all others use SmallFire.
    /// </summary>
    public virtual void						Die(bool explosion)
	{
		Die(explosion, IsFrozen ? "Ice" : "SmallFire");
	}

    GameObject IBlinking.gameObject { get { return base.gameObject; } }

    protected void                          AddBlinker()
    {
        m_Blinker = Blinker.AddBlinker(this, c_ColorBlinkBase, c_ColorBlink);
    }

	/// <summary>
	/// The unit is released before the explosion spawns. The explosion is placed at the unit's
	/// transform with scale 1 + ExplosionScaleFactor, which is 2 by default.
	/// </summary>
	protected void							Die(bool explosion, string explosionName)
	{
        JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound(SoundConfig.EEnemySound.Die);

		this.ReleaseEntity();

		if (explosion)
		{
			InGame.ExplosionDestructionAt(transform, 1 + this.ExplosionScaleFactor, explosionName);
		}
	}

	/// <summary>
	/// Distances are measured from (512, 384), the center of a 1024 by 768 area.
	/// </summary>
	private void					UpdateFogOfWar()
	{
		var applyFog		= false;
		var	intensity		= 1.0f;

		var center			= this.HitableCenter;
		var x				= Mathf.Abs(center.x - 1024 / 2);
		var y				= Mathf.Abs(center.y - 768 / 2);

		// Example: a hit center at x 980 is 468 from the center, past 412, so the x factor comes
		// from LinearInterpolation over 412 to 512 with values 1 to 0.2.
		if (x > c_FogOfWarStartX)
		{
			intensity		*= Matht.LinearInterpolation(x, c_FogOfWarStartX, 1024 / 2, 1, c_FogOfWarMinIntensity);
			applyFog		= true;
		}

		// The two axis factors multiply, so corners are darkened by both.
		if (y > c_FogOfWarStartY)
		{
			intensity		*= Matht.LinearInterpolation(y, c_FogOfWarStartY, 768 / 2, 1, c_FogOfWarMinIntensity);
			applyFog		= true;
		}

		// The color changes only when at least one threshold is crossed.
		if (applyFog)
		{
			m_ComputedColor		= Matht.ScaleRGB(m_ComputedColor, intensity);
		}
	}

	private void					ApplyColors()
	{
		this.SpriteColor		= m_ComputedColor;
	}

	#endregion //Methods
}
