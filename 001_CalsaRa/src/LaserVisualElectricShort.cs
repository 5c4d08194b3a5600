using UnityEngine;
using JalbeVio.Asset;

/// <summary>
/// Gathers graphic management for electric short laser behaviour (GrapnelBow bow).
/// </summary>
public sealed class LaserVisualElectricShort : LaserVisual
{
    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualElectricShort(Laser laser) : base(laser, ETransition.None, EStart.Lock, ERun.Idle)
    {
    }

    /// <summary>
    /// Initialization.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        Scale = 0.5f;
    }

    /// <summary>
    /// Shutdown.
    /// </summary>
    public override void Shutdown()
    {
        Scale = 1f;
        base.Shutdown();
    }

    #endregion

    #region display

    #endregion

    #endregion
}
