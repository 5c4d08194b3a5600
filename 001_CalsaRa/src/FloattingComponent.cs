/*
 * Drives a small pulsing scale for a floating object as a four-state timer loop: grow for 0.2 s,
 * hold for 0.1 s, shrink for 0.2 s, hold for 0.1 s, between 0.99 and 1.01. InitializeScale must be
 * called first; it starts the growing phase and returns the starting scale of 0.99. UpdateScale is
 * then called each frame and returns true only when its out value holds a new scale to apply.
 */
using UnityEngine;
using System;
using JalbeVio;

public sealed class FloattingComponent : XKObject
{
    #region CONST

    const float c_ScalingDuration = 0.2f;
    /// <summary>
    /// Equals 5; multiplying the remaining time by it gives a 0..1 lerp factor.
    /// </summary>
    const float c_ScalingDurationReverse = 1 / c_ScalingDuration;
    
    const float c_ScaleFixDuration = 0.1f;
    const float c_ScaleDif = 1 / 100f; //Avoid z-fight with the LandingArea

    #endregion

    #region EScaleState

    public enum EScaleState : byte
    {
        ScalingUp,
        ScalingDown,

        Up,
        Down,
    }

    #endregion

    #region  Variables Declaration

    float m_Timer;
    EScaleState m_ScaleState;

    #endregion

    #region Function

    /// <summary>
    /// Marked obsolete as an error, so any call to these hiding members fails to compile.
    /// </summary>
    [Obsolete("use InitializeScale instead", true)]
    public new void Initialize()
    {
        throw new ArgumentException("Call InitializeScale instead");
    }

    [Obsolete("use UpdateScale instead", true)]
    public new void Update()
    {
        throw new ArgumentException("Call UpdateScale instead");
    }

    public float InitializeScale()
    {
        base.Initialize();

        m_Timer = c_ScalingDuration;
        m_ScaleState = EScaleState.ScalingUp;

        // 1 − 0.01 = 0.99, the smallest scale and the one the growing phase starts from.
        return 1 - c_ScaleDif;
    }

    public bool UpdateScale(out float scale)
    {
        base.Update();
        scale = 0;

        m_Timer -= Time.deltaTime;

        switch (m_ScaleState)
        {
            case EScaleState.ScalingUp:
                if (m_Timer < 0)
                {
                    // Once the timer passes zero, the scale is set exactly to 1.01 rather than
                    // left wherever the last lerp step put it.
                    scale = 1 + c_ScaleDif;
                    m_ScaleState = EScaleState.Up;
                    m_Timer = c_ScaleFixDuration;
                }
                else
                {
                    // The factor falls as the timer runs out. With 0.2 s left it is 1, giving
                    // 0.99; with 0.1 s left it is 0.5, giving 1.0.
                    scale = Mathf.Lerp(1 + c_ScaleDif, 1 - c_ScaleDif, m_Timer * c_ScalingDurationReverse);
                }
                return true;
            case EScaleState.Up:
                if (m_Timer < 0)
                {
                    m_ScaleState = EScaleState.ScalingDown;
                    m_Timer = c_ScalingDuration;
                }
                // In the hold states scale stays 0, so the false result tells the caller not to
                // apply it.
                return false;
            case EScaleState.ScalingDown:
                if (m_Timer < 0)
                {
                    scale = 1 - c_ScaleDif;
                    m_ScaleState = EScaleState.Down;
                    m_Timer = c_ScaleFixDuration;
                }
                else
                {
                    // Mirror image of the growing phase: 0.2 s left gives 1.01, and the scale
                    // drops toward 0.99 as the timer runs out.
                    scale = Mathf.Lerp(1 - c_ScaleDif, 1 + c_ScaleDif, m_Timer * c_ScalingDurationReverse);
                }
                return true;
            case EScaleState.Down:
                if (m_Timer < 0)
                {
                    m_ScaleState = EScaleState.ScalingUp;
                    m_Timer = c_ScalingDuration;
                }
                return false;
        }

        // Reached only for a value outside the four states handled above.
        throw new NotImplementedException(m_ScaleState + " not implemented yet");
    }

    #endregion
}
