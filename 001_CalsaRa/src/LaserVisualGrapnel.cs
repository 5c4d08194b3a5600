using UnityEngine;
using JalbeVio.Asset;

/// <summary>
/// Gathers graphic management for grapnel laser behaviour (Grapnel bow).
/// </summary>
public sealed class LaserVisualGrapnel : LaserVisual
{
    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualGrapnel(Laser laser) : base(laser, ETransition.None, EStart.ZeroSizeCentered, ERun.Shifting)
    {
    }

    #endregion

    #region display

    #region visual / display stuff

    #region sound

    #endregion

    #endregion

    #endregion

    #endregion
}
