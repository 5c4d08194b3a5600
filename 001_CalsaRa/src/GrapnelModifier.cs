/*
 * Grapnel-laser effect. While the threshold is under 1.5 it slows the owner in proportion. At 1.5
 * or more it calls ProcessCatch if the owner is an Enemy. The owner is published as
 * LaserGrapnel.TargetEnemy while the effect lasts, and Reset restores base speed.
 */
using UnityEngine;

public sealed class GrapnelModifier : AIModifier
{
	#region Fields
	
	private const float				c_CaughtThreshold					= 1.5f;

	private const float				c_CaughtThresholdReverse			= 1 / c_CaughtThreshold;

	#region Static

	#endregion //Static

	#endregion //Fields

	#region Publics

	public GrapnelModifier() : base(Laser.ELaserType.LaserGrapnel) {}

	public override void OnBeginModifier()
	{
		base.OnBeginModifier();

		LaserGrapnel.TargetEnemy = (Enemy)m_Owner;
	}

	public override void Execute()
	{
		base.Execute();

		// Example: a threshold of 0.75 gives slow 0.5 and half speed. Frozen owners keep the zero
		// speed that freezing set.
		var slow		= 1.0f - m_Threshold * c_CaughtThresholdReverse;
		
		if (slow <= 0)
		{
			var enemy	= m_Owner as Enemy;
			if (enemy != null)
			{
				enemy.ProcessCatch();
			}
		}
		else
		{
			if (!m_Owner.IsFrozen)
			{
				m_Owner.MaxSpeed		= m_Owner.BaseMaxSpeed * slow;
			}
		}
	}

	public override void Reset()
	{
		base.Reset();

		m_Owner.MaxSpeed			= m_Owner.BaseMaxSpeed;
	}

	public override void OnStopModifier()
	{
		base.OnStopModifier();

		// Clears the shared target only if it still points at this owner.
		if (LaserGrapnel.TargetEnemy == m_Owner)
		{
			LaserGrapnel.TargetEnemy	= null;
		}
	}

	public override float GetThresholdBase()
	{
		return 0.5f;
	}
		
	#endregion //Publics
}
