/*
 * Turns a steering vehicle into a pausable 2D character whose sprite, animations, colour, scale
 * and shadow all go through a compound built in Awake. Awake sets force, speed and mass before the
 * compound is built. Update and LateUpdate run the subclass hooks only while neither the paused
 * nor the released flag is set. Spawn resets height, refreshes the shadow, registers with the
 * pause manager and clears the released flag. ReleaseEntity unregisters, stops movement and sets
 * that flag, so Spawn must run again before the entity is reused.
 */
using System.Collections.Generic;

using UnityEngine;

using JalbeVio;
using JalbeVio.Pause;
using JalbeVio.Steering;

// ######################## MEMBERS ##############################
public abstract class DynamicEntity : AutonomousVehicleLight, IPausable, ICompoundable
{
	#region Members

    private const float   c_DefaultMaxForce        = 10000.0f;
    private const float   c_DefaultWeightCoef      = 10.0f;        // weight is applicate on a force that was multiply by the mass.
    /// <summary>
    /// Multipliers applied to BaseSteerWeight when each steering behaviour is added.
    /// </summary>
    private const float   c_SteerForDirectionWeight= 4.0f;
    private const float   c_SteerForFleeWeight     = 1.5f;
    private const float   c_SteerForWanderWeight   = 0.5f;
    private const float   c_SteerForObstacleWeight = 1.0f;

    [System.FlagsAttribute]
    public enum EBools : byte
    {
        None = 0,

        IsPaused = 1 << 0,
        Released = 1 << 1,

        /// <summary>
        /// Count equals IsPaused | Released, so IsBoolOr(Count) is true when either flag is set.
        /// </summary>
        Count = 3,
    }

    /// <summary>
    /// Holds EBools bits; change it only through SetBool so both flags stay consistent.
    /// </summary>
    protected                              int m_BoolsMask;

    // RENDERER
    protected                tk2dBaseSprite   m_Sprite;
    /// <summary>
    /// Drives the shadow values; Spawn resets it to BaseHeight.
    /// </summary>
    private                  float            m_Height; 

    /// <summary>
    /// Steering components stay null until first requested, then get added to this game object.
    /// </summary>
    private                  SteerForArrival  m_SteerForArrival;
    private                  SteerForDirection  m_SteerForDirection;
    private                  SteerForFlee  m_SteerForFlee;
    private                  SteerForObstacleAvoidanceLight  m_SteerObstacleLight;
    private                  SteerForWander  m_SteerForWander;
    private                  SteerForSeek  m_SteerForSeek;
    
    /// <summary>
    /// In the base class this holds the same object as m_CompoundRoot. Default animation, colour,
    /// scale and shadows go through m_Compound, while named clips and the sprite name go through
    /// the root.
    /// </summary>
    protected                  CompoundBase    m_Compound;
    private                    CompoundRoot    m_CompoundRoot;

    private const float          c_PosZShadow         = 27.0f;
    #endregion Members


// ####################### MONOBEHAVIOURS #########################
	#region MonoBehaviours
    protected override void Awake()
    {
        base.Awake();

        MaxForce = c_DefaultMaxForce;
        MaxSpeed = BaseMaxSpeed;

        // Read from the virtual property so subclasses choose the mass before any steering weight
        // is derived from it.
        m_InternalMass = InternalMass;

        AxisZIgnore = true;

        // Virtual call, so an override runs here, when the subclass calls base.Awake.
        m_Compound = CreateCompounds();
    }

    protected override void Update() {
        base.Update();
    
        // The base update still ran; only the subclass hook is skipped while paused or released.
        if (!CheckUpdate())
            return;

        OnUpdate();
    }

    protected override void LateUpdate()
	{
        base.LateUpdate();

        if (!CheckUpdate())
            return;

        OnLateUpdate();
	}
    #endregion MonoBehaviours

    protected override void ComputeNewForward() {
        // Keeps Z as forward and turns the sprite's up axis to the normalised velocity, e.g.
        // velocity (0,5,0) with speed 5 gives up (0,1,0).
        transform.rotation = Quaternion.LookRotation(Vector3.forward, Velocity / (float)Speed);
    }

// ###################### PUBLIC METHODS ##########################
	#region Public Methods
    public void Register(object layer)
    {
        PauseManager.Instance.RegisterObject(this, layer);
    }

    public void Unregister()
    {
        PauseManager.Instance.UnregisterObject(this);
    }

    /// <summary>
    /// Stops movement and animation together. Resume undoes each step but restarts the default
    /// animation, not a clip that was playing before.
    /// </summary>
    public virtual object[] Pause(object layer)
    {
        SetBool(EBools.IsPaused, true);
        Activate(false);
        StopAnimation();
        return null;
    }
    public virtual void Resume(object[] param, object layer)
    {
        SetBool(EBools.IsPaused, false);
        Activate(true);
        PlayAnimation();
    }

    
    public void PlayAnimation()
    {
        PlayAnimation(false);
    }

    public void PlayAnimation(bool randomStartFrame)
    {
        m_Compound.PlayDefaultAnimation();
    }

    public void PlayAnimation(string clipName)
    {
        PlayAnimation(clipName, false);
    }

    public void StopAnimation()
    {
        m_Compound.StopAnimation();
    }

    /// <summary>
    /// Named clips go to the root compound, unlike the default animation.
    /// </summary>
    public void PlayAnimation(string clipName, bool randomStartFrame)
    {
        m_CompoundRoot.PlayAnimation(clipName, randomStartFrame);
    }
    
	#endregion Public Methods

	// ##################### PROTECTED METHODS ##########################
	#region Protected Methods

    protected virtual void OnUpdate()
    {
        // Recomputed every frame, so a change to Height shows on the next update.
        CalculationShadows();
        return;
    }

    protected virtual void OnLateUpdate()
    {
        return;
    }

    /// <summary>
    /// Subclasses extend this hook; ReleaseEntity calls it before clearing velocity.
    /// </summary>
    public virtual void PrepareReleaseEntity()
    {
        Unregister();
    }
    
    public virtual void ReleaseEntity()
    {
        PrepareReleaseEntity();
        // Zeroed so a reused entity does not start with leftover motion.
        m_Velocity = Vector3.zero;
        SetBool(EBools.Released, true);
    }

    /// <summary>
    /// Read once in Awake; overriding it later has no effect on an existing entity.
    /// </summary>
    public virtual float BaseMaxSpeed
    {
        get
        {
            return 100.0f;
        }
    }

    public virtual float InternalMass
    {
        get
        {
            return 0.01f;
        }
    }

    protected virtual bool CheckUpdate()
    {
        // Example: mask 1 (paused) & 3 is non-zero, so this returns false and the hooks are
        // skipped.
        return !IsBoolOr(EBools.Count);
    }

    protected virtual CompoundBase CreateCompounds()
    {
        tk2dBaseSprite sprite;
        tk2dSpriteAnimator animator, spriteAnimator;

        // The second sprite and animator found here are passed on as the shadow pair.
        CompoundBase.RetrieveSprites(transform, out m_Sprite, out animator, out sprite, out spriteAnimator);

        m_CompoundRoot = CreateCompoundRoot(m_Sprite, animator, sprite, spriteAnimator);

        return m_CompoundRoot;
    }

    protected virtual CompoundRoot CreateCompoundRoot(tk2dBaseSprite sprite, tk2dSpriteAnimator spriteAnimator, tk2dBaseSprite shadow, tk2dSpriteAnimator shadowAnimator)
    {
        // Uses the m_Sprite field, which CreateCompounds filled just before this call.
        return new CompoundRoot(this, m_Sprite, spriteAnimator, shadow, shadowAnimator);
    }

    protected virtual void ComputeNullReferencesToCheck(List<object> references)
    {
        return;
    }

    protected virtual void DrawGizmos()
    {
        return;
    }

    #endregion Protected Methods

// ######################## GETTERS && SETTERS #######################
	#region Getters & Setters

    public tk2dBaseSprite Sprite
    {
        get
        {
            return m_Sprite;
        }
    }

    public string SpriteName
    {
        set
        {
            m_CompoundRoot.SpriteName = value;
        }
    }

    public Color SpriteColor
    {
        get { return m_Compound.SpriteColor; }
        set { m_Compound.SpriteColor = value; }
    }
    public System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted { set { m_CompoundRoot.AnimationCompleted = value; } }

    public float ScaleValue
    {
        get { return m_Compound.ScaleValue; }
        set { m_Compound.ScaleValue = value; }
    }

    public Vector3 Scale
    {
        get { return m_Compound.Scale; }
        set { m_Compound.Scale = value; }
    }  
    
    public virtual float BaseHeight
    {
        get { return 0.0f; }
    }

    public float Height
    {
        get { return m_Height; }
        set { m_Height = value; }
    }
    
    /// <summary>
    /// Each getter adds its behaviour on first access, logs it, and returns it inactive until the
    /// caller enables it.
    /// </summary>
    public SteerForArrival SteerArrival
    {
        get
        {
            if (m_SteerForArrival == null)
                CreateSteerArrival(true);
            return m_SteerForArrival;
        }
    }
    public SteerForDirection SteerDirection
    {
        get
        {
            if (m_SteerForDirection == null)
                CreateSteerDirection(true);
            return m_SteerForDirection;
        }
    }
    public SteerForObstacleAvoidanceLight SteerObstacleLight
    {
        get
        {
            if (m_SteerObstacleLight == null)
                CreateSteerObstacle(true);
            return m_SteerObstacleLight;
        }
    }
    public SteerForWander SteerForWander
    {
        get
        {
            if (m_SteerForWander == null)
                CreateSteerWander(true);
            return m_SteerForWander;
        }
    }
    public SteerForSeek SteerForSeek
    {
        get
        {
            if (m_SteerForSeek == null)
                CreateSteerSeek(true);
            return m_SteerForSeek;
        }
    }

    /// <summary>
    /// Multiplies the shadow alpha; subclasses override it to fade their shadow further.
    /// </summary>
    protected virtual float AlphaFactor
    {
        get
        {
            return 1.0f;
        }
    }

    #endregion Getters && Setter	

// ####################### HELPER METHODS #########################
	#region Helper methods
    protected bool IsBool(EBools b)
    {
        // Requires every bit of b, whereas IsBoolOr accepts any one; with mask 1, IsBool(Count) is
        // false but IsBoolOr(Count) is true.
        return (m_BoolsMask & ((int)b)) == ((int)b);
    }
    protected bool IsBoolOr(EBools b)
    {
        return (m_BoolsMask & ((int)b)) != 0;
    }
    protected void SetBool(EBools b, bool value)
    {
        if (value)
            m_BoolsMask |= (int)b;
        else
            m_BoolsMask &= ~(int)b;
    }

    /// <summary>
    /// Cached once for all entities; the first access fetches it from the game manager singleton.
    /// </summary>
    static InGameState s_InGameState;
    protected static InGameState InGame
    {
		get
		{
            if (s_InGameState == null)
                s_InGameState = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
            return s_InGameState;
		}
	}

    protected void Spawn()
    {
        // Height is reset before the shadow is computed so the shadow matches the spawn height.
        m_Height = BaseHeight;

        CalculationShadows();

        Register(PauseManager.ELayer.None);
        // Cleared last so updates resume only once registration is done.
        SetBool(EBools.Released, false);
    }

    /// <summary>
    /// Called through SuccessEvent by the arrival and seek behaviours when they succeed.
    /// </summary>
    protected virtual void OnReachTarget()
    {

    }

    protected SteerForArrival CreateSteerArrival(bool log)
    {
        // Arrival and seek get the plain base weight. With Mass 2 that is 20; direction gets 80
        // and wander 10.
        CreateSteerEvent<SteerForArrival>(out m_SteerForArrival, BaseSteerWeight, log);
        return m_SteerForArrival;
    }
    protected SteerForDirection CreateSteerDirection(bool log)
    {
        CreateSteer<SteerForDirection>(out m_SteerForDirection, BaseSteerWeight * c_SteerForDirectionWeight, log);
        return m_SteerForDirection;
    }
    protected SteerForObstacleAvoidanceLight CreateSteerObstacle(bool log)
    {
        CreateSteer<SteerForObstacleAvoidanceLight>(out m_SteerObstacleLight, BaseSteerWeight * c_SteerForObstacleWeight, log);
        return m_SteerObstacleLight;
    }
    protected SteerForWander CreateSteerWander(bool log)
    {
        CreateSteer<SteerForWander>(out m_SteerForWander, BaseSteerWeight * c_SteerForWanderWeight, log);
        return m_SteerForWander;
    }
    protected SteerForSeek CreateSteerSeek(bool log)
    {
        CreateSteerEvent<SteerForSeek>(out m_SteerForSeek, BaseSteerWeight * 1f, log);
        return m_SteerForSeek;
    }


    void CreateSteer<T>(out T steer, float weight, bool log) where T : Steer
    {
        steer = AddSteer<T>(weight);

        // Logged under the "Error" category whenever log is true, and every lazy getter passes
        // true.
        if (log)
            XKLog.Log("Error", string.Format("DynamicEntity :: CreateSteer -> Add {0} at runtime", typeof(T)));
    }
    void CreateSteerEvent<T>(out T steer, float weight, bool log) where T : Steer
    {
        CreateSteer<T>(out steer, weight, log);
        // Set after creation; arrival and seek are the only behaviours wired to OnReachTarget.
        steer.SuccessEvent = OnReachTarget;
    }
    /// <summary>
    /// Mass is read when a behaviour is created, so later mass changes do not alter existing
    /// weights.
    /// </summary>
    float BaseSteerWeight
    {
        get { return Mass * c_DefaultWeightCoef; }
    }
    T AddSteer<T>(float weight) where T : Steer
    {
        // Calling a Create method again adds a second component and overwrites the field with it.
        T steer = gameObject.AddComponent<T>();
        steer.Weight = weight;
        steer.Active = false;
        return steer;
    }

    void CalculationShadows()
    {
        // Height 0 gives z 5, halfZ 0, alpha 0.6; height 30 gives z 25, halfZ 0.5, alpha 0.1;
        // alpha reaches 0 at height 36 and goes negative above it.
        float z = 2.0f / 3.0f * m_Height + 5.0f;
        float halfZ = m_Height / 60.0f;
        float alpha = (-m_Height / 60.0f + 0.6f) * AlphaFactor;

        m_Compound.ApplyShadowValues(z, halfZ, alpha, c_PosZShadow);
    }

    #endregion Helper Methods	

    /// <summary>
    /// Explicit interface member so the compound can reach this component's transform.
    /// </summary>
    Transform ICompoundable.transform { get { return transform; } }
}
