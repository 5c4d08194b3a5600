/*
 * Microwave laser wagon with white impacts and a dark blue boost colour, keeping the inherited
 * beam width and clip; Clone copies it onto a new laser generator.
 */
using UnityEngine;

public sealed class LaserMicrowaves : LaserWagon
{
    private static readonly Color c_BoostColor = new Color(0f, 0.17f, 0.686f);

    public LaserMicrowaves() : base(ELaserType.LaserMicrowaves, true, true, true) { }
    public LaserMicrowaves(LaserMicrowaves other, ILaserGenerator laserGenerator) : base(other, laserGenerator) { }
    public override Laser Clone(ILaserGenerator laserGenerator)
    {
        return new LaserMicrowaves(this, laserGenerator);
    }

    public override UnityEngine.Color GetColorImpact() { return Color.white; }
    public override UnityEngine.Color GetColorBoost() { return c_BoostColor; }
}
