/// <summary>
/// Base AI modifier that keeps the laser type that brings it, fixed at construction, and resets the
/// sensibility multiplier to 1 on each begin.
/// </summary>
public class AIModifier : BaseModifier<AI>
{
	override public void OnBeginModifier()
	{
		base.OnBeginModifier();		

		m_Sensibility = 1.0f;
	}

	protected Laser.ELaserType LaserBringer
	{
		get
		{
			return m_LaserBringer;
		}
	}
	
	protected float m_Sensibility;
	private readonly Laser.ELaserType m_LaserBringer;

	protected AIModifier(Laser.ELaserType laserBringer)
	{
		m_LaserBringer = laserBringer;
	}
}
