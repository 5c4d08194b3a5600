/*
 * Sealed LaserWagon of the Base laser type, cloned through its copy constructor and returning
 * fixed impact, boost and width values.
 */
using UnityEngine;

public sealed class LaserBase : LaserWagon
{
    /// <summary>
    /// Alpha defaults to 1, so the boost colour is opaque.
    /// </summary>
    private static readonly Color c_BoostColor = new Color(0.31f, 1, 0);

    public LaserBase()
      : base(Laser.ELaserType.LaserBase, true, true, true)
    {
    }

    public LaserBase(LaserBase other, ILaserGenerator laserGenerator)
      : base(other, laserGenerator)
    {
    }

    public override Laser Clone(ILaserGenerator laserGenerator)
    {
        // Each call builds a new LaserBase bound to the given generator.
        return new LaserBase(this, laserGenerator);
    }

    public override Color GetColorImpact()
    {
        return Color.green;
    }

    public override Color GetColorBoost()
    {
        return c_BoostColor;
    }

    public override int PixelWidthBase
    {
        get
        {
            return 8;
        }
    }
}
