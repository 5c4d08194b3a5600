/*
 * A light steering vehicle for the game's 2D entities. It moves its transform in the XY plane (Z
 * is kept unless AxisZIgnore is cleared) by the sum of its steers' forces, accelerated through
 * its internal mass, and turns its up axis toward its motion. It moves only while it can move
 * (m_CanMove, fixed by the entity kind) and while it is activated (Activate, e.g. on pause).
 */
using UnityEngine;

using JalbeVio.Steering;

public class AutonomousVehicleLight : Vehicle
{
	#region Members
	/// <summary>
	/// Inertia of the vehicle: the steering force is divided by it. Steer weights use Mass.
	/// </summary>
	protected float		m_InternalMass	= 1.0f;
	/// <summary>
	/// False for entities that never move (static allies, chrysalis...).
	/// </summary>
	protected bool		m_CanMove		= true;
	/// <summary>
	/// Cleared by Activate(false): the vehicle keeps its velocity but does not move.
	/// </summary>
	private bool		m_Activated		= true;
	#endregion

	#region Steering
	public void Activate(bool b)
	{
		m_Activated = b;
	}

	protected override void UpdateVehicle(float deltaTime)
	{
		if (!m_CanMove || !m_Activated || deltaTime <= 0.0f)
			return;

		m_LastForce = ComputeSteeringForce();
		// No steer pulls (arrived, eating, waiting): the vehicle stops rather than coast on.
		if (m_LastForce == Vector3.zero)
			m_Velocity = Vector3.zero;
		m_Velocity = ApplyIgnorance(Vector3.ClampMagnitude(m_Velocity + m_LastForce * (deltaTime / StepMass), MaxSpeed));

		if (m_Velocity.sqrMagnitude > 0.000001f)
		{
			transform.position += m_Velocity * deltaTime;
			ComputeNewForward();
		}
	}

	/// <summary>
	/// The internal mass: a force toward a velocity is multiplied by it, the steering weights use Mass.
	/// </summary>
	protected override float StepMass
	{
		get { return m_InternalMass > 0.0f ? m_InternalMass : 1.0f; }
	}

	/// <summary>
	/// Keeps Z as forward and turns the up axis toward the velocity.
	/// </summary>
	protected override void ComputeNewForward()
	{
		Vector3 up = new Vector3(m_Velocity.x, m_Velocity.y, 0.0f);
		if (up.sqrMagnitude > 0.000001f)
			transform.rotation = Quaternion.LookRotation(Vector3.forward, up.normalized);
	}
	#endregion

	#region Properties
	public bool CanMove
	{
		get { return m_CanMove; }
	}

	public bool AxisZIgnore
	{
		get { return m_AxisZIgnore; }
		set { m_AxisZIgnore = value; }
	}
	#endregion
}
