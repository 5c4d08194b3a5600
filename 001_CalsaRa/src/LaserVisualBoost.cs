using UnityEngine;

/// <summary>
/// Gathers graphic management for boost laser behaviour.
/// </summary>
public sealed class LaserVisualBoost : LaserVisual
{
    #region fields

    /// <summary>
    /// Const position Z for laser behind the two first visuals.
    /// </summary>
    private const float c_PosZ = 11f;
    /// <summary>
    /// Addition pos Z for cloned laser.
    /// </summary>
    private const float c_GeneratedAddPosZ = 2f;
    /// <summary>
    /// Shifting speed.
    /// </summary>
    private readonly float m_ShiftingSpeed;
    /// <summary>
    /// Addition speed purcent.
    /// </summary>
    private const float c_AdditionSpeedPurcent = 0.1f;

    #endregion

    #region methds

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    /// <param name="laserVisual">Visual of the boosted laser.</param>
    public LaserVisualBoost(LaserWagon laser, LaserVisual laserVisual) : base(laser, ETransition.Flip, EStart.ZeroSizeCentered, ERun.Shifting)
    {
        if (laserVisual.Is(ERun.Shifting))
        {
            m_ShiftingSpeed = laserVisual.ShiftingSpeed + c_AdditionSpeedPurcent * laserVisual.ShiftingSpeed;
        }
        else
        {
            m_ShiftingSpeed = 300f;
        }
    }

    /// <summary>
    /// Construct laser with parameter for cloned laser.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    /// <param name="laserVisual">Visual of the boosted laser.</param>
    /// <param name="clone">Is it a cloned laser?</param>
    /// <returns>The created boost visual.</returns>
    public static LaserVisualBoost CreateWithLaserBoost(LaserWagon laser, LaserVisual laserVisual, bool clone)
    {
        var result = new LaserVisualBoost(laser, laserVisual);
        if (clone)
        {
            result.AdditionnalPosZ = c_GeneratedAddPosZ;
            result.Transition = ETransition.None;
        }

        return result;
    }

    #endregion

    #region visual stuff

    /// <summary>
    /// Units per second.
    /// </summary>
    public override float ShiftingSpeed
    {
        get { return m_ShiftingSpeed; }
    }

    /// <summary>
    /// Laser Clip name.
    /// </summary>
    public override string ClipName
    {
        get { return ((LaserWagon)m_Laser).BoostClipName; }
    }

    /// <summary>
    /// Laser pos Z.
    /// </summary>
    protected override float PosZ
    {
        get { return c_PosZ; }
    }

    #endregion

    #endregion
}
