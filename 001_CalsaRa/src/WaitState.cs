/*
 * Enemy wait state: a frozen owner goes to IdleStateEnemy; otherwise, once the shared map is not
 * dirty, it releases its reserved position and moves to MoveTargetEat.
 */
using UnityEngine;
using JalbeVio.Steering;
public sealed class WaitState : AIState
{
	private static Map s_Map;

	public WaitState()
	{
		if( WaitState.s_Map == null )
		{
			InGameState ig = JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
			WaitState.s_Map = ig.MapInGame;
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
				AskForNewState<MoveTargetEat>();
			}
		}
		else
		{
			AskForNewState<IdleStateEnemy>();
		}
	}
}
