/*
 * Flips the owner between surface and underground on its first Update: an underground owner rises
 * to z 21 and a surface one sinks to z 31. Both then go on to MoveTargetEatableState.
 */
using UnityEngine;
using JalbeVio.Steering;

public sealed class WaitUndergroundState : AIState
{
	private const float c_DefaultPosZ	= 19.0f;
	
	public WaitUndergroundState() { }
	
	public override void Update()
	{
		base.Update();
		
		if(m_Owner.IsUnderground)
		{
			Vector3 trPos = m_Owner.transform.position;
			// 19 + 2 = 21 is the depth used when surfacing.
			m_Owner.transform.position = new Vector3( trPos.x, trPos.y, c_DefaultPosZ + 2.0f );
			m_Owner.IsUnderground = false;
			AskForNewState<MoveTargetEatableState>();
		}
		else
		{
			Vector3 trPos = m_Owner.transform.position;
			// 19 + 12 = 31 is the depth used when going underground.
			m_Owner.transform.position = new Vector3( trPos.x, trPos.y, c_DefaultPosZ + 12.0f );
			m_Owner.IsUnderground = true;
			AskForNewState<MoveTargetEatableState>();
		}
	}
}
