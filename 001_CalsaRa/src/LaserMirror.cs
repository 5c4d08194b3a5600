/*
 * Mirror laser, derived from Laser rather than LaserWagon, with an 8-pixel base beam and a flat
 * base damage of 60; the grapnel puts it back in both slots after a capture.
 */
using UnityEngine;

public sealed class LaserMirror : Laser
{
    private const float c_Damages = 60f;

    public LaserMirror() : base(ELaserType.LaserMirror, true, true, true) { }
    public LaserMirror(LaserMirror other, ILaserGenerator laserGenerator) : base(other, laserGenerator) { }
    public override Laser Clone(ILaserGenerator laserGenerator)
    {
        return new LaserMirror(this, laserGenerator);
    }

    public override int PixelWidthBase { get { return 8; } }

    protected override float DamagesBase { get { return c_Damages; } }

    /// <summary>
    /// Every sub-visual gets the same clip, whatever the level.
    /// </summary>
    public override string GetClipName(int subVisualLaser)
    {
            return "LaserBaseLvl1-1";
    }
}
