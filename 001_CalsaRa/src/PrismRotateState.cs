/*
 * Prism state that turns 15 degrees per second while ShouldRotate holds, then switches to reverse
 * rotation to come back upright.
 */
using UnityEngine;
using ITowerOfBabel.IG;
public sealed class PrismRotateState : AIState
{
	private const float c_CompletRevolution = 360.0f;
	public const float c_RotationSpeed = 15.0f;
	
	public PrismRotateState() { }

	public override void Update()
	{
		base.Update();

		Prism	p = (Prism)m_Owner;
		if (!p.ShouldRotate())
		{
			AskForNewState<PrismReverseRotateState>();
		}
		else
		{
			p.ApplyRotation(c_RotationSpeed * Time.deltaTime, false);
		}
	}
}
