/// <summary>
/// Dizziness from the repel laser, lasting 2 seconds: on begin it flags the owner dizzy and cuts
/// max and current speed to 20% of base; reset clears the flag and restores max speed unless the
/// owner is frozen.
/// </summary>
public sealed class DizzyModifier : AIModifier
{
	private const float c_DizzyTime = 2.0f;

	public DizzyModifier()
		: base(Laser.ELaserType.LaserRepel)
	{ }

	public override void OnBeginModifier()
	{
		base.OnBeginModifier();

		m_Owner.IsDizzy	= true;
		m_Owner.MaxSpeed = m_Owner.CurrentSpeed	= m_Owner.BaseMaxSpeed * 0.2f;
	}		
	
	public override void Reset()
	{
		base.Reset();

		if (!m_Owner.IsFrozen)
		{
			m_Owner.MaxSpeed	= m_Owner.BaseMaxSpeed;
		}

		m_Owner.IsDizzy		= false;
	}

	public override float GetThresholdBase()
	{
		return c_DizzyTime;
	}
}
