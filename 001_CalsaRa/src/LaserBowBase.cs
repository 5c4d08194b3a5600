/*
 * Makes a laser flicker by cycling through Showing, Shown, Hiding and Hided phases, each lasting a
 * random time drawn from overridable min/max properties. StartLaser captures length and direction,
 * tints the visual and enters Showing. Update counts the timer down, advances phases while time is
 * spent, then fades alpha during Showing and Hiding. Entering Hided calls StopLaser, and
 * subclasses change timing and color through the virtual properties.
 */
using UnityEngine;

public abstract class LaserBowBase : Laser
{
    private float m_RealLength;
    private Vector3 m_RealDirection;

    public enum EShowState : byte
    {
        Showing,
        Shown,
        Hiding,
        Hided,
    }

    public enum ELaserBowBaseBools : short
    {
        None = 0,

        ParentCount = 256,
        Count = ParentCount + 1,
    }

    private const float c_Damages = 0f;

    private const float c_ShowingDurationMin = 0f;
    private const float c_ShowingDurationMax = 0.05f;

    private const float c_ShownDurationMin = 0.05f;
    private const float c_ShownDurationMax = 0.1f;

    private const float c_HidingDurationMin = 0.1f;
    private const float c_HidingDurationMax = 0.2f;

    private const float c_HidedDurationMin = 0f;
    private const float c_HidedDurationMax = 0.05f;

    private static readonly Color c_VisualColor = new Color32(61, 79, 253, 0);

    /// <summary>
    /// Time left in the current phase; it can go negative inside Update before NextState refills
    /// it.
    /// </summary>
    private float m_Timer;
    private float m_Duration;
    /// <summary>
    /// Reciprocal of the Showing or Hiding duration, turning remaining time into a 1-to-0 fade
    /// factor.
    /// </summary>
    private float m_ReverseDuration;

    protected EShowState m_ShowState;

    protected LaserBowBase(ELaserType laserType, bool enabledDamages)
        : base(laserType, false, enabledDamages, false) { }

    public override Laser Clone(ILaserGenerator laserGenerator)
    {
        throw new System.NotSupportedException("LaserBow can't be cloned");
    }

    protected override float DamagesBase
    {
        get { return c_Damages; }
    }

    public override int PixelWidthBase
    {
        get { return 300; }
    }

    public override string GetClipName(int subVisualLaser)
    {
        return "LaserElectric";
    }

    public override float RealLength
    {
        get { return m_RealLength; }
    }

    public override Vector3 RealDirection
    {
        get { return m_RealDirection; }
    }

    public override string LaserEndClipName
    {
        get { return "LaserElectricEnd"; }
    }

    /// <summary>
    /// RealLength and RealDirection keep the values captured here until the next StartLaser, even
    /// if m_Length or m_Direction change meanwhile.
    /// </summary>
    public override void StartLaser()
    {
        m_RealLength = m_Length;
        m_RealDirection = m_Direction;

        base.StartLaser();

        m_Visual.VisualColor = VisualColor;

        SetState(EShowState.Showing);
    }

    public override void Update()
    {
        m_Timer -= Time.deltaTime;

        // Loops because a phase can be shorter than one frame, and a zero-length phase is passed
        // through in the same call; for example, a timer of -0.03 followed by a Shown duration of
        // 0.07 leaves 0.04.
        while (m_Timer <= 0f)
        {
            NextState();
        }

        // The timer runs from the phase duration down to zero, so timer*reverse goes from 1 to 0.
        // Showing fades alpha in: a timer of 0.01 out of 0.04 gives Lerp(1,0,0.25)=0.75. Hiding
        // fades it out.
        switch (m_ShowState)
        {
            case EShowState.Showing:
                m_Visual.Alpha = Mathf.Lerp(1f, 0f, m_Timer * m_ReverseDuration);
                break;

            case EShowState.Hiding:
                m_Visual.Alpha = Mathf.Lerp(0f, 1f, m_Timer * m_ReverseDuration);
                break;

            // The laser was stopped on entering Hided, so the base update is skipped.
            case EShowState.Hided:
                return;
        }

        m_Visual.Dirty = false;

        base.Update();
    }

    public override void StopLaser()
    {
        m_Visual.VisualColor = Color.white;

        base.StopLaser();
    }

    protected virtual float ShowingDurationMin
    {
        get { return c_ShowingDurationMin; }
    }

    protected virtual float ShowingDurationMax
    {
        get { return c_ShowingDurationMax; }
    }

    protected virtual float ShownDurationMin
    {
        get { return c_ShownDurationMin; }
    }

    protected virtual float ShownDurationMax
    {
        get { return c_ShownDurationMax; }
    }

    protected virtual float HidingDurationMin
    {
        get { return c_HidingDurationMin; }
    }

    protected virtual float HidingDurationMax
    {
        get { return c_HidingDurationMax; }
    }

    protected virtual float HidedDurationMin
    {
        get { return c_HidedDurationMin; }
    }

    protected virtual float HidedDurationMax
    {
        get { return c_HidedDurationMax; }
    }

    /// <summary>
    /// Tint applied in StartLaser; the default Color32 has zero alpha.
    /// </summary>
    protected virtual Color VisualColor
    {
        get { return c_VisualColor; }
    }

    private void NextState()
    {
        switch (m_ShowState)
        {
            case EShowState.Showing:
                SetState(EShowState.Shown);
                break;

            case EShowState.Shown:
                SetState(EShowState.Hiding);
                break;

            case EShowState.Hiding:
                SetState(EShowState.Hided);
                break;

            case EShowState.Hided:
                SetState(EShowState.Showing);
                break;
        }
    }

    /// <summary>
    /// Draws a random duration for the new phase. Showing and Hiding cache its reciprocal for the
    /// fade, Shown forces full alpha and Hided stops the laser.
    /// </summary>
    private void SetState(EShowState showState)
    {
        switch (showState)
        {
            case EShowState.Showing:
                m_Duration = UnityEngine.Random.Range(ShowingDurationMin, ShowingDurationMax);
                m_ReverseDuration = 1f / m_Duration;

                // Without a sprite, StartLaser restarts the laser and itself calls
                // SetState(Showing); returning here keeps the duration from being added twice.
                if (m_Visual.Sprite == null)
                {
                    StartLaser();
                    return;
                }

                break;

            case EShowState.Shown:
                m_Duration = UnityEngine.Random.Range(ShownDurationMin, ShownDurationMax);
                m_Visual.Alpha = 1f;
                break;

            case EShowState.Hiding:
                m_Duration = UnityEngine.Random.Range(HidingDurationMin, HidingDurationMax);
                m_ReverseDuration = 1f / m_Duration;
                break;

            case EShowState.Hided:
                m_Duration = UnityEngine.Random.Range(HidedDurationMin, HidedDurationMax);
                StopLaser();
                break;

            default:
                throw new System.NotImplementedException(showState + " is not implemented yet");
        }

        // Added rather than assigned, so negative time left over from the previous phase shortens
        // this one.
        m_Timer += m_Duration;

        m_ShowState = showState;
    }
}
