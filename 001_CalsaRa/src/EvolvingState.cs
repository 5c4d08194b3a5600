/*
 * Drives a chrysalis towards hatching. Enter reads the hatch time, and Update counts it down,
 * blends colour and scale from base to target by the elapsed fraction, and adds periodic pulses.
 * LateUpdate writes the computed scale to the owner. When the countdown reaches zero, HatchState
 * is requested. The owner must implement IChrysalis, since Enter casts it.
 */
using UnityEngine;
using JalbeVio;

/// <summary>Evolving state.</summary>
public sealed class EvolvingState : AIState
{
    #region Constants
    /// <summary>
    /// A pulse lasts nine frames up and nine frames down, counted in frames, not seconds. While
    /// pulsing, scale changes at 2.5 per second. Pulses are spaced a tenth of the hatch time apart.
    /// </summary>
    private const int c_PulseScaleUpFrameCounter = 9;
    private const float c_PulseScaleUp = 2.5f;
    private const float c_PulseDelayFactor = 0.1f;
    #endregion Constants

    #region Flags
    [System.Flags]
    private enum EBools : byte
    {
        None = 0,
        IsPulsating = 1, //1   = 0b00000001
        IsPulsatingUp = 2, //2   = 0b00000010
    }
    #endregion Flags

    #region Fields
    /// <summary>Bit masks.</summary>
    private EBools m_BoolsMask;

    /// <summary>The chrysalis.</summary>
    private IChrysalis m_Chrysalis;

    /// <summary>Timer for evolving state.</summary>
    private float m_Timer;

    /// <summary>Inverse m_Timer.</summary>
    private float m_TimerReverse;

    /// <summary>Scale to apply on the AI.</summary>
    private float m_ComputedScale;

    /// <summary>Pulsation state timer.</summary>
    private float m_PulsationTimer;

    /// <summary>Delay between pulses.</summary>
    private float m_PulsationDelay;

    /// <summary>Count of pulse monitoring (up and down).</summary>
    private byte m_CurrentPulseScaleUpCount;
    #endregion Fields

    #region Methods
    public override void Enter()
    {
        base.Enter();

        m_Chrysalis = (IChrysalis)m_Owner;

        // Init timer
        m_Timer = m_Chrysalis.GetTimeToHatch();
        // Reciprocal that turns remaining time into progress. For a 10 s hatch it is 0.1, so 4 s
        // left gives progress 1 − 0.4 = 0.6.
        m_TimerReverse = 1.0f / m_Timer;

        // Init pulse
        m_PulsationDelay = m_Timer * c_PulseDelayFactor;
        m_PulsationTimer = m_PulsationDelay;

        SetBool(EBools.IsPulsating, false);
        SetBool(EBools.IsPulsatingUp, true);
        // Starts not pulsing, set to rise first, with a full nine-frame count.
        m_CurrentPulseScaleUpCount = c_PulseScaleUpFrameCounter;
    }

    public override void Update()
    {
        base.Update();

        float deltaTime = Time.deltaTime;
        m_Timer -= deltaTime;

        // The pulse countdown only runs between pulses and while the chrysalis allows pulsing.
        if(!IsBool(EBools.IsPulsating) && m_Chrysalis.ShouldPulsate)
            m_PulsationTimer -= deltaTime;

        // We must recompute the scale because we increment scale when pulsed
        // so we can communicate scale the only way is to compute scale and
        // transmit it with Update from simple fsm.
        m_ComputedScale = m_Chrysalis.TargetScale;
        float lerp = 1.0f - m_Timer * m_TimerReverse;

        if(m_Chrysalis.NeedColorTransition)
            m_Owner.ComputedColor = Matht.ScaleRGB(m_Owner.ComputedColor, Color.Lerp(m_Chrysalis.BaseColor, m_Chrysalis.TargetColor, lerp));
        if(m_Chrysalis.NeedScaleTransition)
            m_ComputedScale = Mathf.Lerp(m_Chrysalis.BaseScale, m_Chrysalis.TargetScale, lerp);

        if(m_PulsationTimer <= 0.0f)
        {
            // Starting a pulse rearms the countdown for the next one.
            SetBool(EBools.IsPulsating, true);
            m_PulsationTimer = m_PulsationDelay;
        }

        if(IsBool(EBools.IsPulsating))
        {
            // The offset is applied to the scale recomputed this frame, so each pulsing frame sits
            // 2.5 × deltaTime from the blended value, about ±0.042 at 60 fps.
            if(IsBool(EBools.IsPulsatingUp))
                m_ComputedScale += c_PulseScaleUp * deltaTime;
            else
                m_ComputedScale -= c_PulseScaleUp * deltaTime;
            // After nine frames the direction flips to down. After nine more the pulse ends, ready
            // to rise again next time.
            if(--m_CurrentPulseScaleUpCount == 0)
            {
                m_CurrentPulseScaleUpCount = c_PulseScaleUpFrameCounter;
                if(IsBool(EBools.IsPulsatingUp))
                    SetBool(EBools.IsPulsatingUp, false);
                else
                {
                    SetBool(EBools.IsPulsatingUp, true);
                    SetBool(EBools.IsPulsating, false);
                }
            }
        }

        if(m_Timer <= 0.0f)
            AskForNewState<HatchState>();
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        // The scale is written in LateUpdate from the value Update computed this frame.
        m_Owner.ScaleValue = m_ComputedScale;
    }

    #region Bitmask
    /// <summary>
    /// True only when every bit of value is set.
    /// </summary>
    private bool IsBool(EBools value) { return (m_BoolsMask & value) == value; }
    private void SetBool(EBools refEnum, bool value)
    {
        if(value)
            m_BoolsMask |= refEnum;
        else
            m_BoolsMask &= ~refEnum;
    }
    #endregion Bitmask
    #endregion Methods
}
