/*
 * Prism rest state: plays the Prism animation, calls ApplyRotation with zero and true, and starts
 * rotating once ShouldRotate returns true.
 */
using UnityEngine;
using ITowerOfBabel.IG;

public sealed class PrismIdleState : AIState
{
	public PrismIdleState() { }

	public override void Enter()
	{
		base.Enter();

		Prism p = (Prism)this.m_Owner;
		m_Owner.PlayAnimation("Prism");
		p.ApplyRotation(0.0f, true);
	}

	public override void Update()
	{
		base.Update();
		
		Prism	p = (Prism)m_Owner;
		if (p.ShouldRotate())
		{
			AskForNewState<PrismRotateState>();
		}
	}
}
