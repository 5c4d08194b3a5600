/*
 * Turret state that fires once on entry, then returns to TargetingState after its timer runs out.
 */
using UnityEngine;
using ITowerOfBabel.IG;

public sealed class FireState : AIState
{
    private const float c_Duration = 0.1f;
    
    private float m_Timer;
    
	public FireState() { }

	public override void Enter()
	{
		base.Enter();

		Turret	t = (Turret)m_Owner;
		t.Fire();
		m_Timer = c_Duration;
	}

	public override void Update()
	{
		base.Update();

		m_Timer -= Time.deltaTime;
		// The test is strictly below zero, so the timer must pass 0.1 s.
		if (m_Timer < 0.0f)
		{
			AskForNewState<TargetingState>();
		}
	}
}
