using JalbeVio.Asset;
using UnityEngine;

/// <summary>
/// Gathers graphic management for multiple lasers behaviour (Front finger laser).
/// </summary>
public abstract class LaserVisualMulti : LaserVisual
{
    #region fields

    /// <summary>
    /// Sub visuals.
    /// </summary>
    protected LaserVisual[] m_SubVisuals;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    protected LaserVisualMulti(Laser laser, LaserVisual[] subVisuals) : base(laser, ETransition.None, EStart.ZeroSized, ERun.Idle)
    {
        m_SubVisuals = subVisuals;
    }

    #endregion

    #region display

    /// <summary>
    /// Main laser body sprite.
    /// </summary>
    public override tk2dBaseSprite Sprite
    {
        get
        {
            if (m_SubVisuals.Length > 0)
            { return m_SubVisuals[0].Sprite;  }
            return null;
        }
    }

    /// <summary>
    /// Are flags dirty?
    /// </summary>
    public override bool Dirty
    {
        set
        {
            for (int i = 0; i < m_SubVisuals.Length; i++)
            { m_SubVisuals[i].Dirty = value; }
        }
    }

    /// <summary>
    /// Bounds parts array.
    /// </summary>
    public override SLaserBoundsPart[] BoundsParts
    {
        get
        {
            if (m_SubVisuals.Length > 0)
            { return m_SubVisuals[0].BoundsParts; }
            return null;
        }
    }

    /// <summary>
    /// Color.
    /// </summary>
    public override Color VisualColor
    {
        get
        {
            if (m_SubVisuals.Length > 0)
            { return m_SubVisuals[0].VisualColor; }
            return Color.white;
        }
        set
        {
            for (int i = 0; i < m_SubVisuals.Length; i++)
            { m_SubVisuals[i].VisualColor = value; }
        }
    }

    /// <summary>
    /// Alpha.
    /// </summary>
    public override float Alpha
    {
        get
        {
            if (m_SubVisuals.Length > 0)
            { return m_SubVisuals[0].Alpha; }
            return 0f;
        }
        set
        {
            for (int i = 0; i < m_SubVisuals.Length; i++)
            { m_SubVisuals[i].Alpha = value; }
        }
    }

    /// <summary>
    /// Boost shifting.
    /// </summary>
    public override float BoostShiftingFactor
    {
        set
        {
            for (int i = 0; i < m_SubVisuals.Length; i++)
            { m_SubVisuals[i].BoostShiftingFactor = value; }
        }
    }

    /// <summary>
    /// Shown laser?
    /// </summary>
    public override bool Shown
    {
        get
        {
            if (m_SubVisuals.Length > 0)
            { return m_SubVisuals[0].Shown; }
            return false;
        }
        set
        {
            for (int i = 0; i < m_SubVisuals.Length; i++)
            { m_SubVisuals[i].Shown = value; }
        }
    }

    /// <summary>
    /// Scale.
    /// </summary>
    public override float Scale
    {
        set
        {
            for (int i = 0; i < m_SubVisuals.Length; i++)
            { m_SubVisuals[i].Scale = value; }
        }
    }

    /// <summary>
    /// Transition.
    /// </summary>
    public override ETransition Transition
    {
        set
        {
            for (int i = 0; i < m_SubVisuals.Length; i++)
            { m_SubVisuals[i].Transition = value; }
        }
    }

    /// <summary>
    /// Addition to pos Z.
    /// </summary>
    public override float AdditionnalPosZ
    {
        set
        {
            for (int i = 0; i < m_SubVisuals.Length; i++)
            { m_SubVisuals[i].AdditionnalPosZ = value; }
        }
    }

    #region visual / display stuff

    /// <summary>
    /// Initialization.
    /// </summary>
    public override void Initialize()
    {
        for (int i = 0; i < m_SubVisuals.Length; i++)
        { m_SubVisuals[i].Initialize(); }
    }

    /// <summary>
    /// State update.
    /// </summary>
    public override void Update()
    {
        for (int i = 0; i < m_SubVisuals.Length; i++)
        { m_SubVisuals[i].Update(); }
    }

    /// <summary>
    /// Transition in.
    /// </summary>
    /// <param name="time">Time elapsed since transition begining.</param>
    public override void UpdateTransitionIn(float time)
    {
        for (int i = 0; i < m_SubVisuals.Length; i++)
        { m_SubVisuals[i].UpdateTransitionIn(time); }
    }

    /// <summary>
    /// Transition out.
    /// </summary>
    /// <param name="time">Time elapsed since transition begining.</param>
    public override void UpdateTransitionOut(float time)
    {
        for (int i = 0; i < m_SubVisuals.Length; i++)
        { m_SubVisuals[i].UpdateTransitionOut(time); }
    }

    /// <summary>
    /// Shutdown.
    /// </summary>
    public override void Shutdown()
    {
        for (int i = 0; i < m_SubVisuals.Length; i++)
        { m_SubVisuals[i].Shutdown(); }
    }

    #endregion

    #endregion

    #endregion

}
