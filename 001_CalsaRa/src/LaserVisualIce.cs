using UnityEngine;
using JalbeVio.Asset;

/// <summary>
/// Gathers graphic management for ice laser behaviour (Microwaves bow).
/// </summary>
public sealed class LaserVisualIce : LaserVisual
{
    #region fields

    /// <summary>
    /// Const shifting speed.
    /// </summary>
    private const float c_ShiftingSpeed = 550f;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualIce(Laser laser) : base(laser, ETransition.Flip, EStart.ZeroSizeCentered, ERun.Shifting)
    {
    }

    #endregion

    #region display

    /// <summary>
    /// Units per second.
    /// </summary>
    public override float ShiftingSpeed
    {
        get { return c_ShiftingSpeed; }
    }

    #endregion

    #endregion
}
