/*
 * Ice laser wagon with cyan impacts, a blue boost colour and a narrow 5-pixel base beam; Clone
 * copies it onto a new laser generator through the copy constructor.
 */
using UnityEngine;

public sealed class LaserIce : LaserWagon
{
    private static readonly Color c_BoostColor = new Color(0f, 0.49f, 1f);

    public LaserIce() : base(ELaserType.LaserIce, true, true, true) { }
    public LaserIce(LaserIce other, ILaserGenerator laserGenerator) : base(other, laserGenerator) { }
    public override Laser Clone(ILaserGenerator laserGenerator)
    {
        return new LaserIce(this, laserGenerator);
    }

    public override UnityEngine.Color GetColorImpact() { return Color.cyan; }
    public override UnityEngine.Color GetColorBoost() { return c_BoostColor; }

    public override int PixelWidthBase { get { return 5; } }
}
