/*
 * A mirror ally linked into a chain through PreviousMirror and NextMirror. Each mirror owns one
 * generated laser cloned from a LaserMirror template shared by all mirrors. ActivateMirror(true)
 * fires that laser from this mirror to the previous one. The laser's PowerCoef settles near 0.6:
 * it decays by 0.2 per second in OnUpdate and rises by 1.5 per second while OnTouchedByLaser is
 * called. The transmitter sprite faces the previous mirror and the receptor faces the next one,
 * and each spins instead when that neighbour is missing. Flags are kept as bits in the inherited
 * m_BoolsMask, and a floating pulse drives ScaleValue.
 */
using UnityEngine;
using System;
using JalbeVio;

public sealed class Mirror : HitableAlly, ILaserGenerator
{
    #region EMirrorBool

    //Flags because it is used with the "&" operator to avoid c# cast
    [Flags]
    public enum EMirrorBools
    {
        None = 0,
        ParentCount = 1 << 11, //not used

        /// <summary>
        /// Set only by ActivateMirror and cleared only by ShutdownLaser, so the laser is started
        /// and shut down at most once per activation.
        /// </summary>
        LaserStarted = 1 << 12,

        RotateTransmitter = 1 << 13,
        RotateReceptor = 1 << 14,
    }

    #endregion

    #region CONST

    static readonly Vector3 c_PositionLocalReceptor = new Vector3(0, 0, -1 / 54f);
    static readonly Vector3 c_PositionLocalTransmitter = new Vector3(0, 0, -0.4f / 54);

    /// <summary>
    /// Degrees per second; the receptor spins one way and the transmitter the other.
    /// </summary>
    const float c_RotateSpeed = 250;
    const float c_HitableRadius = 30;
    const float c_PowerCoefBase = 0.6f;
    const float c_PowerCoefDec= 0.2f;
    const float c_PowerCoefInc = 1.5f;

    const float c_PosZ = 10;

    const string c_ReceptorSpriteName = "Receptor";
    const string c_TransmitterSpriteName = "Transmitter";

    #endregion

    #region Variables Declaration

    /// <summary>
    /// Created by the first mirror's Awake and then shared by every mirror as the template for its
    /// generated laser.
    /// </summary>
    static Laser s_OriginalLaser;

    GeneratedLaser m_GeneratedLaser;
    Laser m_Laser;

    readonly FloattingComponent m_FloattingComponent = new FloattingComponent();

    Mirror m_PreviousMirror;
    Mirror m_NextMirror;

    tk2dBaseSprite m_Receptor;
    tk2dBaseSprite m_Transmitter;

    #endregion
    #region XKBehaviour

    protected override void Awake()
    {
        base.Awake();

        if (s_OriginalLaser == null)
        {
            s_OriginalLaser = new LaserMirror();
        }

        m_GeneratedLaser = new GeneratedLaser(this, s_OriginalLaser);
        // The generator is built from a single template and GeneratedLaserCount reports 1, so
        // element 0 is this mirror's only laser.
        m_Laser = m_GeneratedLaser.GeneratedLasers[0];
    }

    protected override void OnUpdate()
    {
        float scaleApplied;
        // Applied only when UpdateScale reports a new value, since its hold states leave the out
        // value at 0.
        if (m_FloattingComponent.UpdateScale(out scaleApplied))
        {
            ScaleValue = scaleApplied;
        }

        base.OnUpdate();

        if (IsBool(EMirrorBools.RotateReceptor))
        {
            m_Receptor.transform.Rotate(0, 0, c_RotateSpeed * Time.deltaTime);
        }

        if (IsBool(EMirrorBools.RotateTransmitter))
        {
            m_Transmitter.transform.Rotate(0, 0, -c_RotateSpeed * Time.deltaTime);
        }

        if (IsBool(EMirrorBools.LaserStarted))
        {
            m_GeneratedLaser.Update();

            // Decays the power back toward 0.6. From 1.0 this takes 0.4 / 0.2 = 2 s, and the last
            // frame can dip just under 0.6.
            if (m_Laser.PowerCoef > c_PowerCoefBase)
            {
                m_Laser.PowerCoef -= Time.deltaTime * c_PowerCoefDec;
            }
        }
    }

    #endregion

    #region DynamicEntity
    
    /// <summary>
    /// The links must be set before Spawn so that this mirror and its neighbours can re-aim at each
    /// other.
    /// </summary>
    public override bool Spawn(ref Vector3 position)
    {
        var result = base.Spawn(ref position);

        transform.position = position;

        m_AIFSM.InitializeFSM<IdleState>();

        PlayAnimation();

        ScaleValue = m_FloattingComponent.InitializeScale();

        ComputeLookAt();

        // Neighbours spawned earlier were spinning or aiming elsewhere, so they are re-aimed now
        // that this mirror exists.
        if (m_PreviousMirror != null)
        {
            m_PreviousMirror.ComputeLookAt();
        }

        if (m_NextMirror != null)
        {
            m_NextMirror.ComputeLookAt();
        }

        return result;
    }

    /// <summary>
    /// Leaves both sprites visible, drops the links and stops the laser before the base release
    /// runs.
    /// </summary>
    public override void ReleaseEntity()
    {
        ActivateTransmitter(true);
        ActivateReceptor(true);
        m_PreviousMirror = null;
        m_NextMirror = null;

        ShutdownLaser();

        base.ReleaseEntity();
    }

    protected override void ApplyLaserEffects()
    {
        m_AllyGroup.ApplyLaserEffectToGroup();
    }

    #endregion

    #region Entity

    public override float HitableRadius
    {
        get { return c_HitableRadius; }
    }

    protected override float PosZ
    {
        get { return c_PosZ; }
    }

    #endregion

    #region AI

    public override AI.ESpriteType SpriteType
    {
        get { return AI.ESpriteType.Mirror; }
    }

    //The mirror would never be controlled by an anomaly
    public override void TakeDamages(float dmg)
    {
        // At zero health the whole group's items are shut down; otherwise the hit is only flagged
        // for blinking.
        HealthPoints -= dmg;

        if (!IsAlive())
        {
            m_AllyGroup.ShutdownItems();
        }
        else
        {
            IsBlinking = true;
            WasTakingDamages = true;
        }
    }

    #endregion

    #region BodyBase

    protected override CompoundBase CreateCompounds()
    {
        // Body part
        tk2dBaseSprite sprite;
        tk2dSpriteAnimator animator, meshAnimator;
        CompoundBase.RetrieveSprites(transform, c_ReceptorSpriteName, out m_Receptor, out animator, out sprite, out meshAnimator);
        var receptorCompound = new CompoundBodyPart(base.CreateCompounds(), this,
            m_Receptor, animator, c_PositionLocalReceptor, sprite, meshAnimator);

        // Body part
        CompoundBase.RetrieveSprites(transform, c_TransmitterSpriteName, out m_Transmitter, out animator, out sprite, out meshAnimator);
        return new CompoundBodyPart(receptorCompound, this,
            m_Transmitter, animator, c_PositionLocalTransmitter, sprite, meshAnimator);
    }

    #endregion

    #region ILaserGenerator

    Vector3 ILaserGenerator.Position
    {
        get { return Position; }
    }

    #endregion

    #region Public

    public int GeneratedLaserCount
    {
        get { return 1; }
    }

    /// <summary>
    /// True for lasers that cannot be cloned, for this mirror's own laser, and for the next
    /// mirror's laser, which ActivateMirror aims back at this mirror.
    /// </summary>
    public bool CannotHitByLaser(Laser l)
    {
        //Can be cloned, so never touched by parent's lasers
        return !l.CanBeCloned || Has(l);
    }

    public bool Has(Laser l)
    {
        return m_Laser == l ||
              (m_NextMirror != null && m_NextMirror.m_Laser == l);
    }

    /// <summary>
    /// The mirror is always snapped to z 10. Starting the laser needs a previous mirror, because
    /// its position sets the beam.
    /// </summary>
    public void ActivateMirror(bool startLaser)
    {
        var position = Position;
        position.z = PosZ;
        transform.position = position;

        if (startLaser && !IsBool(EMirrorBools.LaserStarted))
        {
            SetBool(EMirrorBools.LaserStarted, true);

            // The z part is dropped so length and direction lie in the plane. For example, from
            // (0,0) to (30,40) the length is 50 and the direction is (0.6, 0.8).
            var direction = m_PreviousMirror.Position - position;
            direction.z = 0;

            m_Laser.Parent = transform;
            m_Laser.Length = direction.magnitude;
            m_Laser.Direction = direction.normalized;
            m_Laser.StartPos = position;

            m_Laser.StartLaser();
            // Power is set after StartLaser and begins at the base value that OnUpdate decays back
            // toward.
            m_Laser.PowerCoef = c_PowerCoefBase;
        }
    }

    public void ShutdownLaser()
    {
        if (IsBool(EMirrorBools.LaserStarted))
        {
            SetBool(EMirrorBools.LaserStarted, false);

            m_GeneratedLaser.Shutdown();
        }
    }

    /// <summary>
    /// Net rise while touched is 1.5 − 0.2 = 1.3 per second, so going from 0.6 to 0.999 takes about
    /// 0.31 s. Adding stops once power reaches 0.999, though the last step may overshoot slightly.
    /// </summary>
    public void OnTouchedByLaser()
    {
        if (IsBool(EMirrorBools.LaserStarted) && m_Laser.PowerCoef < 0.999f)
        {
            //In Updtate, the PowerCoef is Damping
            m_Laser.PowerCoef += Time.deltaTime * c_PowerCoefInc;
        }
    }

    public void ActivateReceptor(bool b)
    {
        m_Receptor.gameObject.SetActive(b);
    }

    public void ActivateTransmitter(bool b)
    {
        m_Transmitter.gameObject.SetActive(b);
    }

    public override float BaseHeight
    {
        get { return 15; }
    }

    #endregion

    #region Private

    /// <summary>
    /// Points each sprite's up axis at its neighbour in the xy plane. When a neighbour is missing,
    /// the matching sprite is set to spin in OnUpdate instead.
    /// </summary>
    void ComputeLookAt()
    {
        var position = Position;
        if (m_PreviousMirror != null)
        {
            SetBool(EMirrorBools.RotateTransmitter, false);
            var lookTransmitter = Quaternion.LookRotation(Vector3.forward, Vector3.Normalize(m_PreviousMirror.Position - position));
            m_Transmitter.transform.rotation = lookTransmitter;
        }
        else
        {
            SetBool(EMirrorBools.RotateTransmitter, true);
        }

        if (m_NextMirror != null)
        {
            SetBool(EMirrorBools.RotateReceptor, false);
            var lookReceptor = Quaternion.LookRotation(Vector3.forward, Vector3.Normalize(m_NextMirror.Position - position));
            m_Receptor.transform.rotation = lookReceptor;
        }
        else
        {
            SetBool(EMirrorBools.RotateReceptor, true);
        }
   }

    #endregion

    #region Generator

    public Mirror PreviousMirror
    {
        get { return m_PreviousMirror; }
        set { m_PreviousMirror = value; }
    }

    public Mirror NextMirror
    {
        get { return m_NextMirror; }
        set { m_NextMirror = value; }
    }

    #endregion

    #region Bool Methods

    /// <summary>
    /// True only when every bit of b is set in the inherited integer mask.
    /// </summary>
    bool IsBool(EMirrorBools b)
    {
        return (m_BoolsMask & (int)b) == (int)b;
    }

    void SetBool(EMirrorBools b, bool value)
    {
        if (value)
        {
            m_BoolsMask |= (int)b;
        }
        else
        {
            m_BoolsMask &= ~(int)b;
        }
    }

    #endregion
}
