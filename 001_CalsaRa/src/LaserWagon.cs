/*
 * An abstract laser mounted in a wagon slot, adding energy use, a touch-driven boost state machine
 * and a blinking hand-off to another laser. Each frame, Update calls UpdateBoost. UpdateBoost
 * first reads the wagon's touch state in UpdateWagonLaser to start or release a boost, then
 * advances the current EBoostState, moving m_RateBoost and the wagon's opening amount and pushing
 * both into the visuals and the wagon. m_RateBoost feeds Damages and SCScaleCoef, and
 * SetBoostState picks the energy cost per second for each state. Generated clones skip the state
 * machine and copy their parent's rate in Synchronize.
 */
using UnityEngine;

using JalbeVio;

public abstract class LaserWagon : Laser {
	/// <summary>
	/// Preparing raises the rate while the wagon opens, and BoostMaxReady follows once the rate
	/// reaches 1. BoostMaxFull holds the halo after a release from max, and ReleaseBoostMax and
	/// ReleaseAfterPreparing close the wagon again. None, Release and WaitingBoost decay the rate
	/// through Decrementation, while BoostFix and BoostFixMax leave it unchanged in UpdateBoost.
	/// </summary>
	public enum EBoostState : byte {
		None = 0,
		Preparing = 1,
		ReleaseAfterPreparing = 2,
		BoostMaxReady = 3,
		BoostMaxFull = 4,
		ReleaseBoostMax = 5,
		Release = 6,
		BoostFix = 7,
		BoostFixMax = 8,
		WaitingBoost = 9,
	};

    /// <summary>
    /// These flags live in m_BoolsMask, which is not declared in this class. IsActiveBoost is 256
    /// &lt;&lt; 1 = 512 (0x200), so this class's bit sits above the ParentCount value of 256.
    /// </summary>
    public enum ELaserWagonBools : short {
		None = 0,

        ParentCount = 256,

        IsActiveBoost = ParentCount << 1,          // 0x200

		Count = IsActiveBoost + 1
	}

    private const float                     c_BoostSCScaleAdditional = 0.5f;
    /// <summary>
    /// When the wagon is not touched, OnTouched sets power to 0.6 and halves the energy cost.
    /// </summary>
    private const float                     c_LaserNotTouchedPower = 0.6f;
    private const float                     c_LaserNotTouchedEnergyNeedsCoef = 0.5f;
    /// <summary>
    /// Number of fade-outs before hand-off. With 2, alpha falls to 0, rises back to 1, falls to 0
    /// again, and then the target laser is activated; at a rate of 1 per second from alpha 1 that
    /// takes about 3 seconds.
    /// </summary>
    private const int			            c_BlinksCountBeforeEnergyLow = 2;
    private readonly LaserVisualBoost       m_VisualBoost;
	private Wagon                           m_OwnerWagon;
	private SlotLaser                       m_RelatedSlot;
    protected byte                          m_ScreenPosIdx;
    private LaserWagon                      m_TransitToLaser;
    private byte                            m_BlinkCountBeforeTransiting;
    /// <summary>
    /// Alpha change per second during the blink, with its sign flipped at each end of the fade.
    /// </summary>
    private float                           m_BlinkCoef;

    protected const float c_BeginBoostThreshold = 0.01f;
    private const float c_ThresholdBoostMini = 0.75f;
    private const float c_OriginCoordinate = 1f;
    /// <summary>
    /// While Preparing, the rate grows by 0.4 × 1.9 = 0.76 per second, so from 0 it reaches 1 in
    /// about 1.32 seconds.
    /// </summary>
    private const float c_IncrementRatePreparBoost = 0.4f;
    private const float c_IncrementPerImpulsion = 1f;
    private const float c_DecrementRate = 2.5f;
    private const float c_NeedEnergyToBoost = 1;
    /// <summary>
    /// Grace periods, in seconds, that the wagon may stay untouched in each state before
    /// ReleaseBoost runs.
    /// </summary>
    private const float c_DurationNotTouchBoostFix = 0.2f;
    private const float c_DurationNotTouchWait = 0.5f;
    private const float c_DurationNotTouchPreparing = 0.2f;
    private const float c_DurationNotTouchBoostMax = 0.2f;
    /// <summary>
    /// A still touch must be held this long in WaitingBoost before PrepareBoost is tried.
    /// </summary>
    private const float c_DurationTouch = 0.5f;
    /// <summary>
    /// At a rate of 1, Damages is DamagesBase × (1 + 2) = three times the base.
    /// </summary>
    private const float c_FactorBoostDamages = 2f;
    private const float c_CostEnergyFixBoost = 20.0f;
    /// <summary>
    /// Preparing costs a flat 20 per second, while BoostFix and BoostFixMax cost 20 × the rate.
    /// </summary>
    private const float c_CostEnergyPerSecondForPreparBoost = 20.0f;
    /// <summary>
    /// BoostMaxFull lasts just over 1.05 seconds before ReleaseBoostMax.
    /// </summary>
    private const float c_DurationReleaseSuperBoost = 1.05f;
    /// <summary>
    /// The wagon closes at 1.75 per second, so from fully open (1) it shuts in about 0.57 seconds.
    /// </summary>
    private const float c_SpeedCloseWagon = 1.75f;
    private const float c_FactorSpeedOpenWagon = 1.9f;

    /// <summary>
    /// Seconds spent in BoostMaxFull, reset when that state ends.
    /// </summary>
    private float m_TimerRelease;

    /// <summary>
    /// The wagon opening passed to Open, clamped at 1 while opening and at 0 while closing.
    /// </summary>
    private float m_Increment;

    /// <summary>
    /// Boost amount, raised to at most 0.75 by an impulse and to 1 by Preparing, and lowered by
    /// Decrementation.
    /// </summary>
    private float m_RateBoost;
    private EBoostState m_BoostState;

    private Vector3 m_CurrentPositionLocal;
    private float m_TimerTouch;

    private float m_TimerNotTouch;
    /// <summary>
    /// Seconds spent in Preparing. SetBoostState resets it when leaving that state, so each new
    /// Preparing restarts the opening curve.
    /// </summary>
    private float m_Time;
    /// <summary>
    /// Base energy cost per second after the touch factor. SetBoostState restores it for states
    /// without their own cost.
    /// </summary>
    private float m_CurrentEnergyCost;

    public abstract Color GetColorImpact();
    public abstract Color GetColorBoost();

    protected LaserWagon( ELaserType laserType, bool generateSC, bool enabledDamages, bool canBeCloned ) : base( laserType, generateSC, enabledDamages, canBeCloned ) {

		m_VisualBoost = LaserVisualBoost.CreateWithLaserBoost(this, m_Visual, false );
        m_BoostState = EBoostState.None;
    }

	protected LaserWagon(Laser other, ILaserGenerator laserGenerator) : base(other, laserGenerator) {

		m_VisualBoost = LaserVisualBoost.CreateWithLaserBoost(this, m_Visual, true);
        m_BoostState = EBoostState.None;
    }

	/// <summary>
	/// Returns null, after logging, for any type not listed.
	/// </summary>
	public static LaserWagon CreateLaserOfType( Laser.ELaserType type ) {

        switch (type) {
            case ELaserType.LaserBase:          return new LaserBase();
            case ELaserType.LaserIce:           return new LaserIce();
            case ELaserType.LaserFire:          return new LaserFire();
            case ELaserType.LaserRepel:         return new LaserRepel();
            case ELaserType.LaserChirurgical:   return new LaserChirurgical();
            case ELaserType.LaserMicrowaves:    return new LaserMicrowaves();
            case ELaserType.LaserGrapnel:       return new LaserGrapnel();

        }
		XKLog.Log("Error", string.Format("Laser :: CreateLaserOfType({0}) -> unmanaged yet!", type.ToString()));

		return null;
    }

    public Wagon OwnerWagon {
        get { return m_OwnerWagon; }
        set { m_OwnerWagon = value; }
    }

    public SlotLaser RelatedSlot {
        get { return m_RelatedSlot; }
        set { 
            m_RelatedSlot = value; 
            // Caches the slot's screen position as a byte when the slot is assigned.
            m_ScreenPosIdx = (byte)m_RelatedSlot.ScreenPos;
        }
    }

    public LaserWagon TransitToLaser {
        get { return m_TransitToLaser; }
        set { 
            // Assigning the same target again is ignored, so an ongoing blink does not restart.
            if (m_TransitToLaser == value)
                return;

            m_TransitToLaser = value;

            // A new target resets the blink to two fade-outs, starting downward from the current
            // alpha.
            m_BlinkCountBeforeTransiting = c_BlinksCountBeforeEnergyLow;
            m_BlinkCoef = -1.0f;
        }
    }

    public override string GetClipName(int subVisualLaser) {
        // For example, LaserIce at level 2 with sub-visual 0 gives "LaserIceLvl2-0".
        return string.Format("{0}Lvl{1}-{2}", LaserType.ToString(), Datas.CurrentLevel.ToString(), subVisualLaser.ToString());
    }
    public string BoostClipName {
        // For example, "LaserFire" becomes "BoostFire".
        get { return LaserType.ToString().Replace("Laser", "Boost"); }
    }
    public bool SpamAlreadyUsed {
        // Each equipment index owns one bit of a saved byte; for example, index 3 reads and writes
        // bit 0x08.
        get { return (SpamAlreadyUsedMask & (1 << EquipmentIdxForType)) != 0; }
        set {
            if (value)
                SpamAlreadyUsedMask |= (byte)(1 << EquipmentIdxForType);
            else
                SpamAlreadyUsedMask &= (byte)~(1 << EquipmentIdxForType);
        }
    }
    public bool BoostAlreadyUsed {
        get { return (BoostAlreadyUsedMask & (1 << EquipmentIdxForType)) != 0; }
        set {
            if (value)
                BoostAlreadyUsedMask |= (byte)(1 << EquipmentIdxForType);
            else
                BoostAlreadyUsedMask &= (byte)~(1 << EquipmentIdxForType);
        }
    }
    public byte SpamAlreadyUsedMask {
        // Stored in SaveManager under a fixed key and narrowed to a byte on read, so every laser
        // shares the same mask.
        get { return (byte)SaveManager.Instance.GetValue("SpamAlreadyUsed"); }
        private set { SaveManager.Instance.SetValue("SpamAlreadyUsed", value); }
    }
    public byte BoostAlreadyUsedMask {
        get { return (byte)SaveManager.Instance.GetValue("BoostAlreadyUsed"); }
        private set { SaveManager.Instance.SetValue("BoostAlreadyUsed", value); }
    }
    private bool IsBoosting {
        // Only Preparing and BoostMaxReady count as boosting. In those states Update skips the
        // visual boost update and GiveImpulsion ignores impulses.
        get { return m_BoostState == EBoostState.Preparing || m_BoostState == EBoostState.BoostMaxReady; }
    }
    private bool IsBool(ELaserWagonBools value) {
		// True only when every bit of the value is set in the mask.
		return (m_BoolsMask & (short)value) == (short)value;
    }
    private void SetBool(ELaserWagonBools refEnum, bool value) {
        if (value)
            m_BoolsMask |= (short)refEnum;
        else
            m_BoolsMask &= (short)~(short)refEnum;
    }

    public override void Initialize() {
		base.Initialize();

        // Only equipment above level 0 loads its special data. The energy consumer is registered
        // only when the slot is selected and the laser costs energy, and the laser then starts at
        // reduced power and half cost.
        if (m_EquipmentData.CurrentLevel > 0) {

            m_LaserDatas = GameManager.Instance.Upgrades.GetSpecialLaserData(LaserType);

            m_CurrentEnergyCost = m_LaserDatas.EnergyEater;
            m_EquipmentData.EnergyCostPerSeconds = m_CurrentEnergyCost;

            if (RelatedSlot.IsSelected && m_LaserDatas.EnergyEater > 0) {
                Equipment.InGame.Energy.RegisterConsumer(this);
                OnTouched(false);
            }
        }
	}

	public override void ActivateEquipment() {
		base.ActivateEquipment();
		// Starts at reduced power until a touch is reported.
		OnTouched(false);

        var wagon = Equipment.InGame.GetWagonAt(m_RelatedSlot.ScreenPos);
        // The wagon at this slot's screen position decides whether to switch to this laser. The
        // inventory update and AlreadyUsed happen only when it accepts.
        if (wagon != null && wagon.SetNextLaser(this)) {
            Equipment.InGame.Layout.Inventory.OnChangeLaser(LaserType, m_RelatedSlot.ScreenPos);
            AlreadyUsed = true;
        }
    }

    public override void StartLaser() {
		base.StartLaser();
		if (m_LaserDatas.EnergyEater > 0) {
            Equipment.InGame.Energy.RegisterConsumer(this);
		}

		// A laser without an owner wagon counts as untouched.
		OnTouched((m_OwnerWagon != null) ? m_OwnerWagon.IsTouched : false);

		SetBoostState(EBoostState.None);

        SetBool(ELaserWagonBools.IsActiveBoost, false);

        m_RateBoost = 0;

        // Only original lasers, whose generator is null, play the sound and report use; clones
        // skip both.
        if (m_LaserGenerator == null) {
            GameManager.Instance.SoundConfig.PlaySound(SoundConfig.ELaserSound.Laser_Normal);
        }

        if (m_LaserDatas.Is(ELaserDataBools.Spam) || m_LaserDatas.Is(ELaserDataBools.Boost)) {
            m_VisualBoost.Initialize();
            // Alpha 0 hides the boost visual until UpdateBoost raises it from the rate.
            m_VisualBoost.Alpha = 0;
        }

		if (m_LaserGenerator == null)
			Equipment.InGame.OnUsedEquipment(this);
    }

	public override void UpdateTransitionIn(float time) {
		base.UpdateTransitionIn(time);

        if (m_LaserDatas.Is(ELaserDataBools.Spam) || m_LaserDatas.Is(ELaserDataBools.Boost)) {
			m_VisualBoost.UpdateTransitionIn(time);
		}
	}

	public override void UpdateTransitionOut(float time) {
		base.UpdateTransitionOut(time);

        if (m_LaserDatas.Is(ELaserDataBools.Spam) || m_LaserDatas.Is(ELaserDataBools.Boost)) {
			m_VisualBoost.UpdateTransitionOut(time);
		}
	}

    public override void Update() {
		base.Update();

		if (m_LaserDatas.Is(ELaserDataBools.Spam) || m_LaserDatas.Is(ELaserDataBools.Boost)) {
			UpdateBoost();

			// While boosting, UpdateBoost has already set the boost visual's alpha and shifting,
			// so its own Update is skipped.
			if (!IsBoosting) {m_VisualBoost.Update();}
		}

        // The blink runs only while a target is set and fade-outs remain; after the last fade-out
        // the count is 0 and the blink stops.
        if (m_TransitToLaser != null && m_BlinkCountBeforeTransiting > 0) {
            m_Visual.Alpha += m_BlinkCoef * Time.deltaTime;
            if (m_Visual.Alpha <= 0.001f && m_BlinkCoef < 0.0f) {
                if (--m_BlinkCountBeforeTransiting == 0) {
                    m_TransitToLaser.ActivateEquipment();
                }
                else
                    m_BlinkCoef = -m_BlinkCoef;
            }
            else if (m_Visual.Alpha >= 0.999f && m_BlinkCoef > 0.0f) {
                m_BlinkCoef = -m_BlinkCoef;
            }
        }
    }

    public override void StopLaser() {
		base.StopLaser();

        Equipment.InGame.Energy.UnregisterConsumer(this);

        // Clearing the target restores full alpha in case the laser is stopped mid-blink.
        if (m_TransitToLaser != null) {

            m_TransitToLaser = null;
            m_Visual.Alpha = 1.0f;
        }

		if (m_LaserDatas.Is(ELaserDataBools.Spam) || m_LaserDatas.Is(ELaserDataBools.Boost)) {
			m_VisualBoost.Alpha = 1;
			m_VisualBoost.Shutdown();
		}

		OnTouched(false);
    }

    protected override float DamagesBase {
        // Data damage scaled by the touch power: 1 when touched, 0.6 when not.
        get { return m_LaserDatas.Damages * m_PowerCoef; }
    }
    public override float Damages { 
        // For example, damage 10, touched, at rate 0.5 gives 10 × (1 + 2 × 0.5) = 20; untouched at
        // rate 0 gives 6.
        get { return DamagesBase * (1 + c_FactorBoostDamages * m_RateBoost); }
    }
    protected override float ComputeWidth( ) {
        return m_LaserDatas.Width;
    }

    public override Vector3 SCScaleCoef {
        get {
			// At rate 1 and full power, the XY scale is multiplied by 1.5.
			float boostFactor = (1 + c_BoostSCScaleAdditional * m_RateBoost);
			return Matht.ScaleXY(base.SCScaleCoef, boostFactor * m_PowerCoef);
        }
    }

	public override void Synchronize(float alphaCoef) {
		base.Synchronize(alphaCoef);

		// The parent must be a LaserWagon; its rate is copied and its boost colour is scaled by
		// alphaCoef.
		LaserWagon parent = (LaserWagon)m_ParentLaser;

		m_RateBoost = parent.m_RateBoost;
		m_VisualBoost.VisualColor = parent.m_VisualBoost.VisualColor * alphaCoef;
    }

    public void OnTouched(bool b) {
        // For example, with EnergyEater 10 the cost is 10 per second when touched and 5 when not.
        // This write replaces whatever cost SetBoostState had set.
        PowerCoef = b ? 1f : c_LaserNotTouchedPower;
        m_CurrentEnergyCost = LaserDatas.EnergyEater * (b ? 1f : c_LaserNotTouchedEnergyNeedsCoef);
        m_EquipmentData.EnergyCostPerSeconds = m_CurrentEnergyCost;
    }

    public void GiveImpulsion() {
        // Impulses are ignored while boosting, while closing after a release, or while holding the
        // maximum boost.
        if (IsBoosting || m_BoostState == EBoostState.ReleaseBoostMax || m_BoostState == EBoostState.ReleaseAfterPreparing || m_BoostState == EBoostState.BoostMaxFull)
            return;
		if (m_LaserDatas.Is(ELaserDataBools.Spam) || m_LaserDatas.Is(ELaserDataBools.Boost)) {
            // Any Spam or Boost laser moves to WaitingBoost. A Boost-only laser does not set the
            // active flag here, so UpdateBoost does not advance it until touch handling calls
            // PrepareBoost.
            SetBoostState(EBoostState.WaitingBoost);
			if (m_LaserDatas.Is(ELaserDataBools.Spam)) {
                SpamAlreadyUsed = true;
                SetBool(ELaserWagonBools.IsActiveBoost, true);
				// Only a paid impulse raises the rate. Adding 1 and capping at 0.75 means one paid
				// impulse takes the rate from 0 straight to 0.75.
				if (Equipment.InGame.Energy.UseSingleEnergy(c_ImpulseEnergyCost)) {
					m_RateBoost += c_IncrementPerImpulsion;
					if (m_RateBoost > c_ThresholdBoostMini) m_RateBoost = c_ThresholdBoostMini;
				}

				// Reported even when the energy charge fails.
				Equipment.InGame.OnGiveImpulsion();
			}
		}
	}

	protected void Decrementation() {
		// At 2.5 per second, a rate of 0.75 falls to 0 in 0.3 seconds.
		m_RateBoost -= c_DecrementRate * Time.deltaTime;
		if (m_RateBoost <= 0f) {
			m_RateBoost = 0;
			// In WaitingBoost the state and flag stay, so a held touch can still start Preparing
			// after the rate has decayed.
			if (m_BoostState != EBoostState.WaitingBoost) {
				SetBoostState(EBoostState.None);
				SetBool(ELaserWagonBools.IsActiveBoost, false);
			}
		}
	}

	private void PrepareBoost() {
        SetBoostState(EBoostState.Preparing);
        SetBool(ELaserWagonBools.IsActiveBoost, true);

		// Both laser visuals are hidden and the loading indicator is shown for the whole charge.
		m_Visual.Shown = false;
		m_VisualBoost.Shown = false;
        m_OwnerWagon.ShowMaxBoostSprite = false;
        m_OwnerWagon.ShowBoostLoading = true;
        Equipment.InGame.OnLaserUnused(this);
    }

    private void ReleaseBoost() {
        // Release states return at once, so repeated calls, such as every frame during an energy
        // warning, skip re-showing visuals.
        switch (m_BoostState) {
            case EBoostState.ReleaseAfterPreparing:
            case EBoostState.BoostMaxFull:
            case EBoostState.ReleaseBoostMax:
            case EBoostState.Release:
                return;
            // Releasing at full charge marks the boost as used and moves to BoostMaxFull.
            case EBoostState.BoostMaxReady:
                SetBoostState(EBoostState.BoostMaxFull);
                m_OwnerWagon.ShowMaxBoostSprite = true;
                BoostAlreadyUsed = true;
                Equipment.InGame.OnAchieveBoost();
                break;
            case EBoostState.BoostFixMax:
                SetBoostState(EBoostState.ReleaseBoostMax);
                m_OwnerWagon.ShowMaxBoostSprite = false;
                break;
            case EBoostState.Preparing:
                SetBoostState(EBoostState.ReleaseAfterPreparing);
                break;
            // None, WaitingBoost and BoostFix reapply the wagon's touch state and move to Release.
            default:
                OnTouched(OwnerWagon.IsTouched);
                SetBoostState(EBoostState.Release);
                break;
        }
        m_Visual.Shown = true;
        m_VisualBoost.Shown = true;

        m_OwnerWagon.ShowBoostLoading = false;

        // The laser is reported as used again only if it is not already, since PrepareBoost
        // reported it unused.
        if (!Equipment.InGame.IsLaserUsed(this)) {
            Equipment.InGame.OnLaserUsed(this);
        }
    }

    private void SetBoostState(EBoostState newBoostState) {
        // Leaving Preparing resets its timer.
        switch (m_BoostState) {
            case EBoostState.Preparing:
                m_Time = 0;
                break;
        }

        m_BoostState = newBoostState;
        // LaserImpactOnRailAlpha set here is overwritten on the next UpdateBoost with 0.5 + rate.
        switch (m_BoostState) {
            case EBoostState.BoostMaxReady:
                m_OwnerWagon.LaserImpactOnRailAlpha = 1.0f;
                m_EquipmentData.EnergyCostPerSeconds = m_CurrentEnergyCost;
                break;
            case EBoostState.Preparing:
                m_OwnerWagon.LaserImpactOnRailAlpha = 1.0f;
                m_EquipmentData.EnergyCostPerSeconds = c_CostEnergyPerSecondForPreparBoost;
                m_OwnerWagon.BoostLoadingAnimator.Play();
                break;
            case EBoostState.BoostMaxFull:

                m_OwnerWagon.LaserImpactOnRailAlpha = 1.0f;
                m_OwnerWagon.BoostLoadingAnimator.Stop();
                m_OwnerWagon.HaloBoostAnimator.Play();

                OnTouched(true);

                break;
            case EBoostState.ReleaseBoostMax:
                OnTouched(true);
                break;
            // This state keeps the previous cost, such as Preparing's 20 per second, until
            // UpdateBoost calls OnTouched(true) on the next tick.
            case EBoostState.ReleaseAfterPreparing:
                break;
            case EBoostState.BoostFix:
            case EBoostState.BoostFixMax:
                m_OwnerWagon.LaserImpactOnRailAlpha = 1.0f;
                // For example, at rate 0.5 the cost is 10 per second; at a rate near 0 it falls
                // back to the current cost.
                if (m_RateBoost > 0.001f) m_EquipmentData.EnergyCostPerSeconds = c_CostEnergyFixBoost * m_RateBoost;
                else m_EquipmentData.EnergyCostPerSeconds = m_CurrentEnergyCost;
                break;
            default:
                m_EquipmentData.EnergyCostPerSeconds = m_CurrentEnergyCost;
                break;
        }
    }

    private void UpdateBoost() {
        // Runs only for original lasers that have an owner wagon, and only once the game has
        // started; clones get their rate from Synchronize.
        if (m_LaserGenerator != null || m_OwnerWagon == null || !Equipment.InGame.Started)
            return;
        // Touch handling runs before the flag check, so it can start a boost while the flag is
        // still clear.
        UpdateWagonLaser();

        if (!IsBool(ELaserWagonBools.IsActiveBoost))
            return;
        switch (m_BoostState) {
            case EBoostState.BoostMaxReady:
                m_OwnerWagon.ReactOnLaserBoostMax();
                break;
            case EBoostState.Preparing:
                m_Time += Time.deltaTime;
                // The opening curve is 1 - 1/(3.8 t + 0.5). It gives -1 at t = 0, 0 at about t =
                // 0.13, 0.58 at t = 0.5 and 0.77 at t = 1, and approaches 1 without reaching it.
                float timeDecimal = (2f * c_FactorSpeedOpenWagon * m_Time) + 0.5f;
                m_Increment = -(1 / timeDecimal) + 1;
                if (m_Increment > c_OriginCoordinate)
                    m_Increment = c_OriginCoordinate;
                m_OwnerWagon.Open(m_Increment);
                m_RateBoost += c_IncrementRatePreparBoost * c_FactorSpeedOpenWagon * Time.deltaTime;
                // At 0.76 per second the rate passes 1 after about 1.32 seconds, is clamped, and
                // moves the state to BoostMaxReady.
                if (m_RateBoost > 1) {
                    m_RateBoost = 1.0f;
                    SetBoostState(EBoostState.BoostMaxReady);
                }
                break;
            case EBoostState.BoostMaxFull:
                m_TimerRelease += Time.deltaTime;
                m_OwnerWagon.HaloBoostSpriteAlpha = 1;
                if (m_TimerRelease > c_DurationReleaseSuperBoost) {
                    SetBoostState(EBoostState.ReleaseBoostMax);
                    m_TimerRelease = 0;
                }
                break;
            case EBoostState.ReleaseBoostMax:
                // The rate decays at 2.5 per second while the wagon closes at 1.75 per second. If
                // Decrementation reaches 0 first, it sets None and clears the flag, since this is
                // not WaitingBoost.
                Decrementation();
                m_Increment -= c_SpeedCloseWagon * Time.deltaTime;
                if (m_Increment <= 0f) {
                    m_Increment = 0f;
                    SetBoostState(EBoostState.Release);
                    m_OwnerWagon.HaloBoostAnimator.Stop();
                }
                // The power check makes the drop to reduced power happen once, as the opening
                // falls below half.
                if (m_Increment < 0.5 && m_PowerCoef > 0.999f) {
                    OnTouched(false);
                }
                m_OwnerWagon.HaloBoostSpriteAlpha = m_Increment;
                m_OwnerWagon.Open(m_Increment);

                break;
            case EBoostState.ReleaseAfterPreparing:
                m_Increment -= c_SpeedCloseWagon * Time.deltaTime;
                // Power is forced to full each frame until the wagon has closed, then drops to
                // reduced power at Release.
                OnTouched(true);
                if (m_Increment < 0) {
                    m_Increment = 0;
                    OnTouched(false);
                    SetBoostState(EBoostState.Release);
                }
                m_OwnerWagon.Open(m_Increment);
                // The rate falls at 0.4 per second here without a floor; Decrementation in Release
                // clamps it at 0 later.
                m_RateBoost -= c_IncrementRatePreparBoost * Time.deltaTime;
                break;
            // Both fixed states keep the rate and opening unchanged.
            case EBoostState.BoostFix:

            case EBoostState.BoostFixMax:
                break;
            default:
                Decrementation();
                break;
        }
        m_VisualBoost.Alpha = m_RateBoost;
        // For example, at rate 0.5 the boost alpha is 0.5, the rail impact alpha is 1.0 and both
        // shifting factors are 1.5.
        m_OwnerWagon.LaserImpactOnRailAlpha = 0.5f + m_RateBoost;

        m_VisualBoost.BoostShiftingFactor = 1 + m_RateBoost;
        m_Visual.BoostShiftingFactor = 1 + m_RateBoost;
        m_OwnerWagon.WagonLightWheelBoostAlpha = m_RateBoost;
        // In BoostMaxReady the wagon already got ReactOnLaserBoostMax above, so the regular
        // reaction is skipped.
        if (m_BoostState != EBoostState.BoostMaxReady) {
            m_OwnerWagon.ReactOnLaserBoost(m_RateBoost);
        }
    }

    private void UpdateWagonLaser() {
        if (m_LaserGenerator != null)
            return;
        // During an energy warning, ReleaseBoost runs every frame regardless of touch.
        if (!Equipment.InGame.Energy.IsEnergyWarning) {
            if (m_OwnerWagon.IsTouched) {
                // Only Boost-flagged lasers outside the closing states react to a held touch, and
                // any touch resets the untouched timer.
                if (m_BoostState != EBoostState.ReleaseBoostMax && m_BoostState != EBoostState.ReleaseAfterPreparing && m_LaserDatas.Is(ELaserDataBools.Boost)) {
                    m_TimerNotTouch = 0;

                    if (!m_OwnerWagon.HasTouchMoved) {
                        if (m_BoostState == EBoostState.WaitingBoost) {
                            m_TimerTouch += Time.deltaTime;
                            if (m_TimerTouch > c_DurationTouch) {
                                // The hold timer resets whether or not there is enough energy, so
                                // a failed check is retried every 0.5 seconds of held touch.
                                if (Equipment.InGame.Energy.HasEnoughEnergyInStock(c_NeedEnergyToBoost))
                                    PrepareBoost();
                                m_TimerTouch = 0;
                            }
                        }
                    }
                    else {
                        // A moving touch restarts the hold timer.
                        m_TimerTouch = 0;
                    }
                }
            }
            else {
                m_TimerTouch = 0;
                if (m_BoostState == EBoostState.Preparing || m_BoostState == EBoostState.BoostMaxReady || m_BoostState == EBoostState.BoostFix || m_BoostState == EBoostState.BoostFixMax || m_BoostState == EBoostState.WaitingBoost) {
                    m_TimerNotTouch += Time.deltaTime;
                    // For example, lifting the finger during Preparing for more than 0.2 seconds
                    // calls ReleaseBoost, which moves to ReleaseAfterPreparing.
                    if ((m_BoostState == EBoostState.Preparing && m_TimerNotTouch > c_DurationNotTouchPreparing) 
                        || (m_BoostState == EBoostState.BoostMaxReady && m_TimerNotTouch > c_DurationNotTouchBoostMax) 
                        || (m_BoostState == EBoostState.BoostFix && m_TimerNotTouch > c_DurationNotTouchBoostFix) 
                        || (m_BoostState == EBoostState.WaitingBoost && m_TimerNotTouch > c_DurationNotTouchWait) 
                        || (m_BoostState == EBoostState.BoostFixMax && m_TimerNotTouch > c_DurationNotTouchBoostFix)) {
                        ReleaseBoost();
                        m_TimerNotTouch = 0;
                    }
                }
            }
        }
        else {
            ReleaseBoost();
        }
    }
}
