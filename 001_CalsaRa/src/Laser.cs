/*
 * Base for every laser. A laser is either a root, built from a wagon type, or a child copied from
 * another laser through an ILaserGenerator. Children take their parent's data, equipment data,
 * damage-enabled flag and root, and they add themselves to the parent's m_ChildrenLasers. Flags
 * live in the short m_BoolsMask through IsBool/SetBool, using ELaserBools bits placed above the
 * parent's range. StartLaser initialises the visual, computes the width and registers the laser
 * with InGame. StopLaser shuts the visual down, removes the laser from its parent's children and
 * unregisters it. Length, PowerCoef and Synchronize push their changes into the LaserVisual.
 */
using JalbeVio;
using UnityEngine;
using System.Collections.Generic;

public abstract class Laser : Equipment
{
    #region Enums
    [System.Flags]
    public enum ELaserBools : short {
        None = 0
        , ParentCount = 16
        , ShouldGenerateSC = (ParentCount << 1)
        , DoesGenerateSC = (ParentCount << 2)
        , CanBeCloned = (ParentCount << 3)
        , EnabledDamages = (ParentCount << 4)
        , Count = EnabledDamages + 1
    }

    [System.Flags]
    public enum ELaserDataBools : byte {
        None = 0
        , Spam = 1 << 0
        , Boost = 1 << 1
    }


    /// <summary>
    /// Values run from 0 (LaserBase) to 11 (LaserGrapnelFlux). None is WagonsLasersCount + 5 = 7 +
    /// 5 = 12. LaserMirror shares value 0 with LaserBase.
    /// </summary>
    public enum ELaserType : byte
    {
        LaserBase = 0
        , LaserFire
        , LaserIce
        , LaserRepel
        , LaserChirurgical
        , LaserMicrowaves
        , LaserGrapnel
        , WagonsLasersCount
        , OtherLasers
        , LaserElectric
        , LaserElectricShort
        , LaserGrapnelFlux
        , None = WagonsLasersCount + 5
        , LaserMirror = LaserBase   // the base laser's other name (its beam, as the mirror's)
    } 
    #endregion

    #region Properties
    #region Fields
    protected const float c_BoostEnergyCost = 20f;
    protected const float c_ImpulseEnergyCost = 1.5f;

    private const float c_SCScaleCoef = 1f;
    private const float c_SCScaleCoefByLevel = 0.1f;
    protected static readonly UnityEngine.Color c_SCDefaultColor = UnityEngine.Color.white;
    #endregion

    #region Properties
    public UnityEngine.Transform Parent { get { return m_Parent; } set { m_Parent = value; } }
    public UnityEngine.Vector3 StartPos { get { return m_StartPosition; } set { m_StartPosition = value; } }
    public bool CanBeCloned { get { return IsBool(ELaserBools.CanBeCloned); } }
    public LaserVisual Visual { get { return m_Visual; } }
    /// <summary>
    /// Near-equal values are ignored, so the visual is marked dirty only when the length really
    /// changes.
    /// </summary>
    public float Length { get { return m_Length; } set { if(Matht.MoreOrLessEquals(m_Length, value)) { return; } m_Length = value; m_Visual.Dirty = true;} }
    public virtual float RealLength { get { return m_Length; } }
    /// <summary>
    /// With the defaults this is m_Width 1 times PixelWidthBase 1, which gives 1.
    /// </summary>
    public float RealWidth { get { return m_Width * PixelWidthBase; } }
    public virtual int PixelWidthBase { get { return 1; } }
    // Vector3 from start to end    /!\ not virtual!!
    public UnityEngine.Vector3 Direction { set { m_Direction = value; } }
    public virtual UnityEngine.Vector3 RealDirection { get { return m_Direction; } }
    public ILaserGenerator LaserGenerator { get { return m_LaserGenerator; } }
    public Laser RootLaser { get { return m_RootLaser; } }
    public Laser ParentLaser { get { return m_ParentLaser; } }
    public virtual float Damages { get { return DamagesBase; } }
    /// <summary>
    /// The value is clamped to [0,1] before it is stored and copied into the visual's alpha. For
    /// example, 1.4 becomes 1 and -0.2 becomes 0.
    /// </summary>
    public virtual float PowerCoef { get { return m_PowerCoef; } set { float clampedValue = UnityEngine.Mathf.Clamp01(value); m_PowerCoef = clampedValue; m_Visual.Alpha = clampedValue; } }
    public virtual float SCAdditionalDamagesCoef { get { return c_ImpulseEnergyCost; } }
    /// <summary>
    /// Grows by 0.1 per level on x and y only. At level 3 this gives (1.3, 1.3, 1).
    /// </summary>
    public virtual UnityEngine.Vector3 SCScaleCoef { get { float factor = 1f + m_EquipmentData.CurrentLevel * c_SCScaleCoefByLevel; return new UnityEngine.Vector3(factor, factor, 1f); } }
    public virtual UnityEngine.Color SCImpactColor { get { return c_SCDefaultColor; } }
    /// <summary>
    /// Works because both constructors pass the laser type as the equipment index.
    /// </summary>
    public virtual ELaserType LaserType { get { return (ELaserType)EquipmentIdxForType; } }
    public SLaserDatas LaserDatas { get { return m_LaserDatas; } }
    public bool ShouldGenerateSC { get { return IsBool(ELaserBools.ShouldGenerateSC); } }
    public bool DoesGenerateSC { get { return IsBool(ELaserBools.DoesGenerateSC); } set { SetBool(ELaserBools.DoesGenerateSC, value); } }
    public virtual bool EnabledLaserEnd { get { return false; } }
    public virtual string LaserEndClipName { get { return null; } }
    public bool EnableDamages { get { return IsBool(ELaserBools.EnabledDamages); } }
    #endregion

    #region Datas structs   /!\  : not immutable
    /// <summary>
    /// Because this is a struct, assigning it copies the values. A child's m_LaserDatas therefore
    /// changes independently of its parent's.
    /// </summary>
    public struct SLaserDatas
    {
        // LaserBase is itself

        // secondary
        public float SpecialEffectStrength;     // spam -> speed ; boost -> power
        public short Damages;
        public float Width;
        public float Price;
        public float EnergyEater;
        public ELaserDataBools LaserDataBools;

        public bool Is(ELaserDataBools b)
        {
            // True only when every bit of b is set. Is(None) is always true.
            return (LaserDataBools & b) == b;
        }

        public void Set(ELaserDataBools b, bool value)
        {
            if (value)
            {
                LaserDataBools |= b;
            }
            else
            {
                LaserDataBools &= ~b;
            }
        }
    }
    #endregion
    #endregion

    #region Members
    private UnityEngine.Transform m_Parent;

    // for render quad
    protected UnityEngine.Vector3 m_StartPosition;
    protected UnityEngine.Vector3 m_Direction;
    protected float m_Length = 0;
    protected float m_Width = 1f; // 10 = 1m x 1m
    protected LaserVisual m_Visual;

    // public functions pointers
    protected readonly ILaserGenerator m_LaserGenerator;
    protected readonly Laser m_RootLaser; // "this == m_RootLaser" == main laser
    // used by map generator test laser for create invisible laser (just raycast particular distance with TapLaserWagon cache values) + wagons updater test laser for immitate visible laser spam behavior
    protected readonly Laser m_ParentLaser;

    //wagons cache values
    protected SLaserDatas m_LaserDatas;
    protected float m_PowerCoef;
    protected float m_AdditionalDamages;

    /// <summary>
    /// Filled by the child constructor and emptied entry by entry in StopLaser.
    /// </summary>
    protected readonly System.Collections.Generic.List<Laser> m_ChildrenLasers = new System.Collections.Generic.List<Laser>();

    protected readonly System.Collections.Generic.List<SouthernCross> m_SoutherCrosses = new System.Collections.Generic.List<SouthernCross>();
    #endregion

    #region Constructors   /!\ system adaptable to tap and drag laser system but not functional at this time
    // for original laser wagons. Caution ! not the disabled ones depending on slots locked or not !
    protected Laser(ELaserType laserType, bool generateSC, bool enabledDamages, bool canBeCloned)
        : base(EInputType.Tap, EEquipmentType.Laser, (byte)laserType)
    {
        // The visual is created last so that it sees the flags and values already set on this
        // laser.
        m_AdditionalDamages = 0f;
        SetBool(ELaserBools.ShouldGenerateSC, generateSC);
        SetBool(ELaserBools.EnabledDamages, enabledDamages);
        SetBool(ELaserBools.DoesGenerateSC, false);
        m_RootLaser = this;
        m_PowerCoef = 1f;
        SetBool(ELaserBools.CanBeCloned, canBeCloned);
        m_Visual = LaserVisual.CreateWithLaser(this, false);
    }


    // for generator laser copies  && below system (up to rainbow)
    protected Laser(Laser other, ILaserGenerator laserGenerator) // C'est nous qui avons besoin de other, comme on est un enfant toutes nos valeurs viennent de celui-ci
        : base(EInputType.Tap, EEquipmentType.Laser, (byte)other.LaserType)	// dummy
    {
        // datas
        SetBool(ELaserBools.EnabledDamages, other.IsBool(ELaserBools.EnabledDamages));
        // Children copy the damage flag from the parent but never generate SouthernCross, whatever
        // the parent does.
        SetBool(ELaserBools.ShouldGenerateSC, false); // children laser cannot create SouthernCross
        m_LaserDatas = other.m_LaserDatas;
        m_EquipmentData = other.m_EquipmentData;
        // Each generation keeps 80% of the parent's additional damage. For example, a root with 10
        // gives 8 to its child and 6.4 to the grandchild.
        m_AdditionalDamages = other.m_AdditionalDamages * 0.8f;
        m_PowerCoef = 1f; // default
        m_LaserGenerator = laserGenerator;
        m_ParentLaser = other;
        // All descendants point to the same root, not to their direct parent.
        m_RootLaser = other.m_RootLaser;
        other.m_ChildrenLasers.Add(this);
        m_Visual = LaserVisual.CreateWithLaser(this, true);    // children laser shall have the visual shown by default
    }

    #endregion

    #region Functions

    #region AbstractFunctions
    public abstract string GetClipName(int subVisualLaser);
    protected abstract float DamagesBase { get; }

    public abstract Laser Clone(ILaserGenerator laserGenerator);    // for boost & spam rebound cloned laser and repel part for test

    protected bool IsBool(ELaserBools value)
    {
        // True only when every bit of value is set in the mask.
        return (m_BoolsMask & (short)value) == (short)value;
    }
    protected void SetBool(ELaserBools refEnum, bool value)
    {
        if (value)
        {
            m_BoolsMask |= (short)refEnum;
        }
        else
        {
            // The flag is inverted and cast back to short so that only that bit is cleared.
            m_BoolsMask &= (short)~(short)refEnum;
        }
    }
    #endregion

    public virtual void UpdateTransitionIn(float time)
    {
        // shall be overrided ONLY by boost laserr !
        m_Visual.UpdateTransitionIn(time);
        // The visual is advanced first so that the base Update and m_Visual.Update see the new
        // transition time.
        Update();
    }

    public virtual void UpdateTransitionOut(float time)
    {
        // shall be overrided ONLY by boost laserr !
        m_Visual.UpdateTransitionOut(time);
        Update();
    }


    public override void Update()
    {
        base.Update();
        m_Visual.Update();
    }

    public virtual void StartLaser()
    {
        m_Visual.Initialize();
        // The width is recomputed on each start. ComputeWidth returns 1 unless a subclass
        // overrides it.
        m_Width = ComputeWidth();
        Equipment.InGame.OnLaserUsed(this);
    }

    public virtual void StopLaser()
    {
        m_Visual.Shutdown();

        SetBool(ELaserBools.DoesGenerateSC, false);

        // A root laser has no parent, so only children detach here.
        if (m_ParentLaser != null)
        {
            m_ParentLaser.m_ChildrenLasers.Remove(this);    // nous ne sommes plus enfant
        }

        // Unregisters only a laser that InGame still reports as used, so a second StopLaser call
        // does not unregister it again.
        if (Equipment.InGame.IsLaserUsed(this)) //dirty fix for double remove crash
        {
            Equipment.InGame.OnLaserUnused(this);
        }
    }

    public void CleanSouthernCross()
    {
        m_SoutherCrosses.Clear();
    }

    public void AddSouthernCross(SouthernCross sc)
    {
        m_SoutherCrosses.Add(sc);
    }

    public virtual void Synchronize(float alphaCoef)
    {
        // Reads m_ParentLaser without a null check, so this works only on child lasers. Roots
        // leave that field null.
        PowerCoef = m_ParentLaser.PowerCoef;
        // alphaCoef scales the parent's colour. A coefficient of 0.5 halves every channel, alpha
        // included.
        m_Visual.VisualColor = m_ParentLaser.m_Visual.VisualColor * alphaCoef;
        m_Visual.Shown = m_ParentLaser.m_Visual.Shown;
    }

    protected virtual float ComputeWidth()
    {
        return 1f;
    }
    #endregion
}
