/*
 * Builds the pause button as a touchable target centered on the layout's pause glow sprite; a tap
 * passes straight to InGameState.TriggerPause. Layout registers it with TouchManager after
 * loading, flips IsSleeping during tutorial pauses, and scales GlowSprite with the rest of the
 * layout glow.
 */
using UnityEngine;

public sealed class LayoutPause : JalbeVio.XKObject, ITouchable
{
    private const float c_Treshold = 50.0f;
    /// <summary>
    /// The squared value, 50 * 50 = 2500, is what TouchedThreshold reports.
    /// </summary>
    private const float c_SqrThreshold = c_Treshold * c_Treshold;

    private readonly InGameState m_InGameState;
    private readonly tk2dBatchedSprite m_Glow;
    private readonly Vector3 m_TouchableCenter;

    public LayoutPause(InGameState inGame, tk2dBatchedSprite glow)
    {
        m_InGameState = inGame;

        m_Glow = glow;

        // Moves from the sprite position by half of boundsData[1], with y negated, to get the
        // touch center.
        Vector3 offset = m_Glow.GetSpriteDefinition().boundsData[1] * 0.5f;
        offset.y = -offset.y;
        m_TouchableCenter = m_Glow.position + offset;
    }

    public tk2dBatchedSprite GlowSprite { get { return m_Glow; } }

    #region ITouchable

    public Vector3 TouchableCenter { get { return m_TouchableCenter; } }
    public Vector3 TouchPos { get; set; }
    public Vector3 Velocity { get; set; }

    public string TouchableName { get { return "LayoutPause"; } }
    public float TouchedThreshold { get { return c_SqrThreshold; } }
    public bool IsTouched { get; set; }
    public bool HasTouchMoved { get; set; }
    public int FingerId { get; set; }

    public int Priority { get; set; }
    public bool IsTouchable { get; set; }

    public bool IsSleeping { get; set; }
    public bool BeganTouchOutsideEnabled { get { return true; } }

    public void OnBeganTouch()
    {
    }
    public void OnReleaseTouch()
    {
    }
    public void OnTapped()
    {
        m_InGameState.TriggerPause();
    }
    /// <summary>
    /// Counts a touchable as this one only when it is this exact instance.
    /// </summary>
    public bool IsMine(ITouchable touchable)
    {
        return ((touchable as LayoutPause) == this);
    }

    #endregion
}
