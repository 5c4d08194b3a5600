using UnityEngine;
using JalbeVio.Asset;

/// <summary>
/// Gathers graphic management for microwaves laser behaviour (Microwaves bow).
/// </summary>
public sealed class LaserVisualMicrowaves : LaserVisual
{
    #region fields

    /// <summary>
    /// Const shifting speed.
    /// </summary>
    private const float c_ShiftingSpeed = 400f;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualMicrowaves(Laser laser) : base(laser, ETransition.Flip, EStart.ZeroSizeCentered, ERun.Shifting)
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
