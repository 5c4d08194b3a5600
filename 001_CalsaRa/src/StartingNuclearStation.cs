/*
 * Nuclear station start-up: puts the station at its spawn point with the smoke scaled to zero,
 * plays the default animation, and switches to ProduceEnergyState when it completes.
 */
using UnityEngine;

public sealed class StartingNuclearStation : AIState
{
    public StartingNuclearStation() { }
	
	public override void Enter ()
	{
		base.Enter();
		
		m_Owner.transform.position = m_Owner.SpawnPoint;
		m_Owner.PlayAnimation();
		
		NuclearStation n = (NuclearStation)m_Owner;
		
		n.Smoke.scale = Vector3.zero;
		
	}
	
	protected override void OnAnimationCompleted (tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		base.OnAnimationCompleted(animator, clip);
		AskForNewState<ProduceEnergyState>();
	}
}
