/*
 * Lure landing: hides the particles, plays the default animation, and moves to StartLure when that
 * animation completes.
 */
using UnityEngine;

public sealed class LandingLureState : AIState
{
    public LandingLureState() {}

	public override void Enter()
	{
		base.Enter();
		
		Lure	l = (Lure)m_Owner;
		l.ShowParticles(false);
		m_Owner.PlayAnimation();
	}
	
	protected override void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		base.OnAnimationCompleted(animator, clip);
		
		AskForNewState<StartLure>();
	}
}
