/*
 * Turret start-up: puts the turret at its spawn point and plays the landing animation. When the
 * animation completes, it stops animating and starts targeting.
 */
using UnityEngine;
using JalbeVio;

public sealed class StartingTurret : AIState
{
	public StartingTurret() { }

	public override void Enter()
	{
		base.Enter ();

		m_Owner.transform.position = m_Owner.SpawnPoint;
		m_Owner.PlayAnimation("Turret_Landing");
	}

	protected override void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		base.OnAnimationCompleted(animator, clip);

		m_Owner.StopAnimation();
		AskForNewState<TargetingState>();
	}
}
