/*
 * Enemy state that steers toward its lure target with arrival steering for five seconds and then
 * returns to path following. Leaving turns the arrival steering off.
 */
using UnityEngine;
using JalbeVio.Steering;

public sealed class LureState : AIState
{
    private const float c_StartBrakeDist    = 10.0f;
    private const float c_CatchDist         = 10.0f;
    private const float c_Duration          =  5.0f;
    
    private float m_Timer;

    public LureState() { }

	public override void Enter()
	{
		base.Enter();

        Enemy ai = (Enemy)m_Owner;

		// Reach-target progress is cleared before steering toward the new target.
		ai.ResetReachTarget();
		
		SteerForArrival asteer = ai.SteerArrival;
		asteer.StartBrakeDistance = c_StartBrakeDist;
		asteer.CatchDistance = c_CatchDist;
		asteer.Active = true;
		asteer.Target = ai.TargetLure; 
		m_Timer = c_Duration;
	}
	
	public override void Update()
	{
		base.Update();
		m_Timer -= Time.deltaTime;
		if (m_Timer < 0.0f)
		{
			AskForNewState<FollowPathState>();
		}
	}

	public override void Leave()
	{
		base.Leave();
		
		SteerForArrival	asteer = m_Owner.SteerArrival;
		asteer.Active = false;	
	}	
}
