/*
 * Fire laser wagon with red impacts, an orange-red boost colour and a 12-pixel base beam, whose
 * animation clip depends on the current level.
 */
using UnityEngine;

public sealed class LaserFire : LaserWagon
{
    private static readonly Color c_BoostColor = new Color(1f, 0.17f, 0f);

    public LaserFire() : base(ELaserType.LaserFire, true, true, true) { }
    public LaserFire(LaserFire other, ILaserGenerator laserGenerator) : base(other, laserGenerator) { }
    public override Laser Clone(ILaserGenerator laserGenerator)
    {
        return new LaserFire(this, laserGenerator);
    }

    public override UnityEngine.Color GetColorImpact() { return Color.red; }
    public override UnityEngine.Color GetColorBoost() { return c_BoostColor; }

    public override int PixelWidthBase { get { return 12; } }

    /// <summary>
    /// On level 2 every sub-visual uses the base clip; on any other level only sub-visual 1 gets it
    /// and the others get null.
    /// </summary>
    public override string GetClipName(int subVisualLaser)
    {
        if (Datas.CurrentLevel == 2) { return base.GetClipName(subVisualLaser); }
        if(subVisualLaser == 1){ return base.GetClipName(1); }
        return null;
    }
}
