/*
 * Nuclear station running state. It plays the running animation and the smoke, spins the centre 45
 * degrees per second about Z, and grows the smoke scale from zero.
 */
using UnityEngine;

public sealed class ProduceEnergyState : AIState
{
	private static readonly Vector3 c_EulerAngles = new Vector3(0.0f, 0.0f, 45.0f);
	
	private const float c_ScaleSpeed = .2f;
	
	private float m_IncrementScale;
	
    public ProduceEnergyState() { }
	
	public override void Enter()
	{
		base.Enter();
        m_IncrementScale = 0;
		
		NuclearStation n = (NuclearStation)m_Owner;
		m_Owner.PlayAnimation("NuclearStationRunning");
        n.SmokeAnimator.Play();
	}
	
	public override void Update ()
	{
		base.Update();

		NuclearStation n = (NuclearStation)m_Owner;
		
		Vector3 euler = c_EulerAngles;
		// Only Z is scaled by frame time, so the rotation is 45 degrees per second.
		euler.z *= Time.deltaTime;

		n.CenterNuclear.transform.Rotate(euler);
		
		// The scale grows by 0.2 per second, so it takes about five seconds; it is set before the
		// increment, so the last applied value stays below 1.
		if (m_IncrementScale < 1)
		{
			n.Smoke.scale = new Vector3 (m_IncrementScale, m_IncrementScale, m_IncrementScale);
			m_IncrementScale += c_ScaleSpeed * Time.deltaTime;
		}
	}
}
