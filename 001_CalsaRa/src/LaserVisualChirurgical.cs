using UnityEngine;
using JalbeVio.Asset;

/// <summary>
/// Gathers graphic management for chirurgical laser behaviour (Front finger laser).
/// </summary>
public sealed class LaserVisualChirurgical : LaserVisual
{
    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualChirurgical(Laser laser) : base(laser, ETransition.Flip, EStart.ZeroSizeCentered, ERun.Idle)
    {

    }

    #endregion

    #region properties

    #endregion

    #endregion
}
