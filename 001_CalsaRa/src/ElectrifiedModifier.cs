/*
 * Electric-laser status lasting half a second. On begin it reads the owner's sensibility and scans
 * the lasers hitting the owner. It takes the first LaserBow that yields an active child and aims
 * that child from the nearest point on the bow's visual to the owner. It then starts the child and
 * applies the bow's electric damage once.
 */
using UnityEngine;
using JalbeVio;

public sealed class ElectrifiedModifier : AIModifier
{
	public const float c_Duration = 0.5f;

	public ElectrifiedModifier()
		: base(Laser.ELaserType.LaserElectric)
	{ }

	public override void OnBeginModifier()
	{
		base.OnBeginModifier();

		Enemy e						= (Enemy)m_Owner;
		m_Sensibility				= e.GetSensibilityTo(LaserBringer);
		InGameState.LaserHitInfo[]	lasersHit = m_Owner.LaserAttackers;
		
		for(int i = 0 , count = lasersHit.Length ; i < count ; ++i)
		{
			InGameState.LaserHitInfo l = lasersHit[i];
			if(l.Laser is LaserBow)
			{
				LaserBow master				= (LaserBow)l.Laser;
				LaserBowChild slave			= master.ActivateChild();
				
				if(slave != null)
				{
					Vector3 startPos		= master.Visual.FindNearestPoint( m_Owner.Position);
					// Only X and Y are subtracted, so the child's length is the planar distance to
					// the owner.
					Vector2 dir				= (Vector2)Matht.SubstractXY( m_Owner.Position, startPos );
					slave.Length			= dir.magnitude;
					slave.Direction			= dir.normalized;
					slave.StartPos			= startPos;
					
					slave.StartLaser();
					m_Owner.TakeDamages(master.ElectricDamages);
					// At most one chain per begin: the scan stops after the first bow that yields
					// a child.
					break;
				}
			}
		}
	}

	public override float GetThresholdBase()
	{
		return c_Duration;
	}
}
