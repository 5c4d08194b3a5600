using UnityEngine;
using JalbeVio.Asset;

/// <summary>
/// Gathers graphic management for base laser behaviour (Front finger laser).
/// </summary>
public sealed class LaserVisualBase : LaserVisualMulti
{
    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualBase(Laser laser)
        : base(laser, new LaserVisual[] { new LaserVisualBaseSub1(laser) })
    {
    }

    #endregion

    #region usage

    #endregion

    #endregion
}



public sealed class LaserVisualBaseSub1 : LaserVisual
{
    #region fields

    /// <summary>
    /// Const shifting speed.
    /// </summary>
    private const float c_ShiftingSpeed = 600f;
    
    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualBaseSub1(Laser laser) : base(laser, LaserVisual.ETransition.Flip, LaserVisual.EStart.ZeroSizeCentered, LaserVisual.ERun.Shifting)
    {

    }

    #endregion

    #region properties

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
