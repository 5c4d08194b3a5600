/*
 * Moves equipment straight toward m_TargetPosition in the XY plane at Velocity units per second,
 * and calls OnReachTarget on every frame it is within 80 units.
 */
using UnityEngine;

public abstract class DirectToTargetBehaviour : EquipmentBehaviour
{
	protected const float c_MaxDistBeforeReach = 80f;
	protected const float c_MaxSqrDistBeforeReach = c_MaxDistBeforeReach * c_MaxDistBeforeReach;
	protected Vector3 m_CurrentDirection;

	protected override void Update()
	{
		base.Update();
		m_CurrentDirection = m_TargetPosition - transform.position;
		if (m_CurrentDirection.sqrMagnitude <= c_MaxSqrDistBeforeReach)
		{
			OnReachTarget();
		}
		else
		{
			Vector3 s = m_CurrentDirection.normalized * Velocity * Time.deltaTime;
			// Zeroing z keeps the object's depth unchanged while it moves.
			s.z = 0f;
			transform.position += s;
		}
	}

	protected virtual float Velocity
	{
		get
		{
			return 500f;
		}
	}

	public virtual float Height
	{
		get
		{
			return 0f;
		}
	}
}
