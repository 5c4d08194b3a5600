using UnityEngine;
using JalbeVio.Asset;

/// <summary>
/// Gathers graphic management for flux electric laser behaviour (Graphic wagon part for grapnel).
/// </summary>
public sealed class LaserVisualGrapnelFlux : LaserVisualElectric
{

    #region fields

    /// <summary>
    /// Const position Z.
    /// </summary>
    private const float c_PosZ = 14;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualGrapnelFlux(Laser laser) : base(laser)
    {
    }

    #endregion

    #region visual / display stuff

    /// <summary>
    /// State update.
    /// </summary>
    public override void Update()
    {
        base.Update();
        if (m_LaserBehaviour != null)
        {
            UpdateLaserTransform(m_LaserBehaviour);
        }
    }

    /// <summary>
    /// Const randomize shift start for first frame.
    /// </summary>
    protected override float RandomizedShiftStart
    {
        get { return 0f; }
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
