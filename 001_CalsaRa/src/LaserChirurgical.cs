/*
 * Laser wagon of type LaserChirurgical with white impacts and a fixed greyish boost colour; Clone
 * builds a copy tied to the given laser generator through the copy constructor.
 */
using UnityEngine;

public sealed class LaserChirurgical : LaserWagon
{
    public const float c_SCDoubleChirurgicalDamageCoef = 1f + 0.5f;

    private static readonly Color c_BoostColor = new Color(0.32f, 0.32f, 0.26f);

    public LaserChirurgical() : base(ELaserType.LaserChirurgical, true, true, true) { }
    public LaserChirurgical(LaserChirurgical other, ILaserGenerator laserGenerator) : base(other, laserGenerator) { }
    public override Laser Clone(ILaserGenerator laserGenerator)
    {
        return new LaserChirurgical(this, laserGenerator);
    }

    public override UnityEngine.Color GetColorImpact() { return Color.white; }
    public override UnityEngine.Color GetColorBoost() { return c_BoostColor; }

    public override float SCAdditionalDamagesCoef { get { return 0f; } }
}
