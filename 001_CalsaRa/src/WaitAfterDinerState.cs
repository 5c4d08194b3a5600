/*
 * Enemy wait state: a frozen owner goes to IdleStateEnemy; otherwise, once the shared map is no
 * longer dirty, it releases its reserved position and resumes path following.
 */
using UnityEngine;
using JalbeVio.Steering;

public sealed class WaitAfterDinerState : AIState
{
	private static Map s_Map;

	public WaitAfterDinerState()
	{
		if( WaitAfterDinerState.s_Map == null )
		{
			InGameState ig = JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
			WaitAfterDinerState.s_Map = ig.MapInGame;
		}

	}

	public override void Update()
	{
		base.Update();
		
		AI	ai = m_Owner;
		if (!ai.IsFrozen)
		{
			if (!s_Map.Dirty)
			{
				ai.UnreserveTargetPosition();
	
				AskForNewState<FollowPathState>();
			}
		}
		else
		{
			AskForNewState<IdleStateEnemy>();
		}
	}
}
