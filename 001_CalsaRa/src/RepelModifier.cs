/*
 * Repel-laser effect. On start it drops the owner's reserved square, turns on direction steering
 * and sets speed to the laser upgrade's strength times the enemy's WeightReverse, halved if the
 * owner is frozen. Each Execute keeps the owner at x of 10 or more and y of 758 or less, turns it
 * away from its steering direction and adds to a dizziness timer. When the effect stops, an
 * unfrozen owner whose timer passed 1.0 gets a DizzyModifier.
 */
using UnityEngine;

public sealed class RepelModifier : AIModifier
{
	#region Fields
	
	private const float				c_LimitPosX							= 10.0f;
	private const float				c_LimitPosY							= 758;

	private const float				c_RepelTimeToBeDizzyBase			= 1.0f;

	private float					m_TimerDizzy						= 0;

	#region Static

	#endregion //Static

	#endregion //Fields

	#region Publics

	public RepelModifier() : base(Laser.ELaserType.LaserRepel) {}

	public override void OnBeginModifier()
	{
		base.OnBeginModifier();

		var enemy					= m_Owner as Enemy;
		// A larger WeightReverse raises both the repel speed and how fast the dizziness timer
		// builds.
		m_Sensibility				= enemy.WeightReverse;

		m_TimerDizzy				= 0;
		m_Owner.UnreserveTargetPosition();
		m_Owner.IsRepel				= true;
		m_Owner.SteerDirection.Active	= true;
			
		m_Owner.MaxSpeed = GameManager.Instance.Upgrades.GetSpecialLaserData(LaserBringer).SpecialEffectStrength * m_Sensibility;
		if (m_Owner.IsFrozen)
		{
			m_Owner.MaxSpeed *= 0.5f;
		}
	}

	public override void Execute()
	{
		base.Execute();

		var newPos					= m_Owner.transform.position;
		if (newPos.x < c_LimitPosX)
		{
			newPos.x				= c_LimitPosX;
		}

		if (newPos.y > c_LimitPosY)
		{
			newPos.y				= c_LimitPosY;
		}
		m_Owner.transform.position	= newPos;
		m_Owner.transform.rotation	= Quaternion.LookRotation(Vector3.forward, -m_Owner.SteerDirection.Direction);

		// Example: with a sensibility of 2, the timer passes 1.0 after about half a second.
		m_TimerDizzy				+= Time.deltaTime * m_Sensibility;
	}

	public override void OnStopModifier()
	{
		base.OnStopModifier();

		if (!m_Owner.IsFrozen
		&&  m_TimerDizzy > c_RepelTimeToBeDizzyBase)
		{
			m_Owner.AIModifiersComp.RequireModifier<DizzyModifier>(0);
		}
	}

	public override void Reset()
	{
		base.Reset();

		m_Owner.SteerDirection.Active	= false;
		m_Owner.SteerDirection.Direction= Vector3.zero;

		// Speed is restored according to state: a frozen owner stays at 0, a dizzy one keeps
		// CurrentSpeed, and any other goes back to BaseMaxSpeed.
		if (m_Owner.IsFrozen)
		{
			m_Owner.MaxSpeed			= 0;
		}
		else if (m_Owner.IsDizzy)
		{
			m_Owner.MaxSpeed			= m_Owner.CurrentSpeed;
		}
		else
		{
			m_Owner.MaxSpeed			= m_Owner.BaseMaxSpeed;
		}
		m_Owner.IsRepel					= false;
	}
	
	public override float GetThresholdBase()
	{
		return 0.1f;
	}
		
	#endregion //Publics
}
