/*
 * Enemy state that stops wandering, then releases any old reservation and steers to a target cell.
 * The cell is the nearest one in either of two map states along the owner's up direction, and it
 * is reserved. On arrival the enemy switches to EatingRotState. A frozen enemy goes to
 * IdleStateEnemy. A poisoned enemy, or one for which UpdateMovingToTarget returns true with the
 * 30-second limit, picks a new target by running Enter again.
 */
using JalbeVio;
using JalbeVio.Steering;
using UnityEngine;
public sealed class MoveTargetEatRot : AIState
{
	private const float	c_StartBrakeDistance	= 20.0f;
	private const float	c_CatchDistance			= 10.0f;
	private const float c_UnreachTimeOut		= 30.0f;

	/// <summary>
	/// Map shared by all instances, taken from the in-game state on the first construction.
	/// </summary>
	private static Map s_Map;

	public MoveTargetEatRot()
	{
		if( MoveTargetEatRot.s_Map == null )
		{
			InGameState ig = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
			MoveTargetEatRot.s_Map = ig.MapInGame;
		}
	}

	public override void Enter()
	{
		base.Enter();
		AI	ai = m_Owner;
		ai.SteerForWander.Active = false;
		
		//
		// Transition OUT
		ai.UnreserveTargetPosition();
		
		//
		// Transition IN
		ai.ResetReachTarget();
		
		SteerForArrival steerArrival = ai.SteerArrival;
		steerArrival.StartBrakeDistance = MoveTargetEatRot.c_StartBrakeDistance;
		steerArrival.CatchDistance = MoveTargetEatRot.c_CatchDistance;
        steerArrival.Active = true;

        Vector3 targetPos;
        // The search starts at the owner's position along its up vector and accepts a square in
        // either of the two given states.
        s_Map.FindNearestWithDirection(ai.Position, ai.transform.up, Map.EGridSquareState.GIE, Map.EGridSquareState.GIESG, out targetPos);
        ai.ReserveTargetPosition(targetPos);
        steerArrival.Target = targetPos;
	}

	public override void Update()
	{
		base.Update();
		
		Enemy	ai = (Enemy)m_Owner;
		if (ai.IsFrozen)
		{
			AskForNewState<IdleStateEnemy>();
		}
		else if (!ai.IsPoisoned)
		{
			if (ai.HasReachedTarget())
			{
				AskForNewState<EatingRotState>();
			}
			else if (ai.UpdateMovingToTarget(MoveTargetEatRot.c_UnreachTimeOut))
			{
				ai.UnreserveTargetPosition();
				// Enter again releases the reservation, then reserves and steers to a freshly
				// found target.
				Enter();
			}
		}
		else 
		{
			// Re-targets first, then clears the poison flag, so one poisoning causes a single
			// re-target.
			Enter ();
			ai.IsPoisoned = false;
		}
		
	}

	public override void Leave()
	{
		base.Leave();
		SteerForArrival steerArrival = m_Owner.SteerArrival;

		steerArrival.Active = false;
	}
}
