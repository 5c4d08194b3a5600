/*
 * Prism landing: puts the prism at its spawn point and plays the landing animation. When the
 * animation completes, it stops animating and switches to PrismIdleState.
 */
using UnityEngine;
using ITowerOfBabel.IG;

public sealed class PrismLandingState : AIState
{	
	public PrismLandingState() { }

	public override void Enter()
	{
		base.Enter();

		Prism p = (Prism)m_Owner;
		m_Owner.transform.position = m_Owner.SpawnPoint;

		p.PlayAnimation("PrismLanding");
	}

	protected override void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		base.OnAnimationCompleted(animator, clip);

		Prism	p = (Prism)m_Owner;
		p.StopAnimation();
		AskForNewState<PrismIdleState>();
	}
}
