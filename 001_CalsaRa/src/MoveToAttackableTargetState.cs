/*
 * Enemy state that claims its target ally by clearing IsFree and then steers to it with arrival
 * steering. It switches to HitTargetState once the target is reached. If there is no target, or
 * the target is not free on entry, it logs an error and falls back to path following. After ten
 * seconds without reaching the target, it frees the ally, clears the owner's target and returns to
 * path following.
 */
using UnityEngine;
using JalbeVio.Steering;

public sealed class MoveToAttackableTargetState : AIState
{
	private const float c_StartBrakeDistance	= 20.0f;
	private const float c_CatchDistance			= 10.0f;
	private const float c_TimerOut				= 10.0f;	
	
	private float m_Timer;
	
	public MoveToAttackableTargetState() { }

	public override void Enter()
	{
		base.Enter();

		Enemy			owner		= (Enemy)m_Owner;
		IAttackableAlly targetAlly	= owner.TargetAlly;

		if (targetAlly == null || !targetAlly.IsFree)
		{
			JalbeVio.XKLog.Log("Error", string.Format("MoveToAttackableTargetState :: Enter -> A {0} has entered {1} without any InterestPoint!", owner.GetType(), GetType()));
			AskForNewState<FollowPathState>();
			return;
		}

		// The ally is marked taken here; only the timeout branch marks it free again.
		targetAlly.IsFree = false;

		//
		// Transition IN
		owner.ResetReachTarget();
		
		SteerForArrival steerArrival = owner.SteerArrival;
		steerArrival.StartBrakeDistance = c_StartBrakeDistance;
		steerArrival.CatchDistance = c_CatchDistance;
		steerArrival.Target = targetAlly.Position;
		steerArrival.Active = true;

		m_Timer = c_TimerOut;
	}

	public override void Update()
	{
		base.Update();
		
		Enemy owner = (Enemy)m_Owner;
		if (owner.HasReachedTarget())
		{
			AskForNewState<HitTargetState>();
		}
		else
		{
			m_Timer -= Time.deltaTime;
			// Less than or equal, so exactly ten elapsed seconds already count as a timeout.
			if (m_Timer <= 0.0f)
			{
				owner.TargetAlly.IsFree = true ;
				JalbeVio.XKLog.Log("Warning", 
					                          string.Format("A {0} has not reached its target {1}", owner.GetType(), owner.TargetAlly.GetType()));
				owner.TargetAlly = null;
				AskForNewState<FollowPathState>();
			}
		}
	}

	public override void Leave()
	{
		base.Leave();
		
		SteerForArrival steerArrival = m_Owner.SteerArrival;
		steerArrival.Active = false;
	}
}
