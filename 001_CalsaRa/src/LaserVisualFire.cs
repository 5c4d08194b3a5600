using UnityEngine;
using JalbeVio.Asset;

/// <summary>
/// Gathers graphic management for fire laser behaviour (Front finger laser).
/// </summary>
public sealed class LaserVisualFire : LaserVisualMulti
{
    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualFire(Laser laser)
        : base(laser, new LaserVisual[] {
			new LaserVisualFireSub1(laser),
			new LaserVisualFireSub2(laser),
			new LaserVisualFireSub3(laser)
		})
    {
    }

    #endregion

    #endregion
}



public sealed class LaserVisualFireSub1 : LaserVisual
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
    public LaserVisualFireSub1(Laser laser): base(laser, ETransition.Flip, EStart.ZeroSizeCentered, ERun.Shifting)
    {

    }

    #endregion

    #region properties

    /// <summary>
    /// Units per second.
    /// </summary>
    public override float ShiftingSpeed
    {
        get { return c_ShiftingSpeed;  }
    }

    #endregion

    #endregion
}

public sealed class LaserVisualFireSub2 : LaserVisual
{
    #region fields

    /// <summary>
    /// Const shifting speed.
    /// </summary>
    private const float c_ShiftingSpeed = 800f;
    /// <summary>
    /// Const position Z.
    /// </summary>
    private const float c_PosZ = 12.1f;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualFireSub2(Laser laser) : base(laser, ETransition.Flip, EStart.ZeroSizeCentered, ERun.Shifting)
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

    /// <summary>
    /// Laser Clip name.
    /// </summary>
    public override string ClipName
    {
        get { return m_Laser.GetClipName(2); }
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

public sealed class LaserVisualFireSub3 : LaserVisual
{
    #region fields

    /// <summary>
    /// Const shifting speed.
    /// </summary>
    private const float c_ShiftingSpeed = 700f;
    /// <summary>
    /// Const position Z.
    /// </summary>
    private const float c_PosZ = 12.2f;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualFireSub3(Laser laser) : base(laser, ETransition.Flip, EStart.ZeroSizeCentered, ERun.Shifting)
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

    /// <summary>
    /// Laser Clip name.
    /// </summary>
    public override string ClipName
    {
        get { return m_Laser.GetClipName(3); }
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
