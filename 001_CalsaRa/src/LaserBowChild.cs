/// <summary>
/// Short electric bow laser without damages, exposing its current show phase read-only.
/// </summary>
public sealed class LaserBowChild : LaserBowBase
{
    public LaserBowChild() : base(ELaserType.LaserElectricShort, false) { }

    public LaserBowBase.EShowState ShowState
    {
        get { return m_ShowState; }
    }
}
