/*
 * Repel laser wagon with magenta impacts, a violet boost colour and a 10-pixel base beam; Clone
 * copies it onto a new laser generator through the copy constructor.
 */
using UnityEngine;

public sealed class LaserRepel : LaserWagon
{
    private static readonly Color c_BoostColor = new Color(0.596f, 0f, 1f);

    public LaserRepel() : base(ELaserType.LaserRepel, true, true, true) { }
    public LaserRepel(LaserRepel other, ILaserGenerator laserGenerator) : base(other, laserGenerator) { }
    public override Laser Clone(ILaserGenerator laserGenerator)
    {
        return new LaserRepel(this, laserGenerator);
    }

    public override UnityEngine.Color GetColorImpact() { return Color.magenta; }
    public override UnityEngine.Color GetColorBoost() { return c_BoostColor; }

    public override int PixelWidthBase { get { return 10; } }
}
