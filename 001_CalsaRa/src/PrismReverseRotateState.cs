/*
 * Prism state that turns back toward world up at 75 degrees per second, returning to forward
 * rotation if ShouldRotate becomes true.
 */
using UnityEngine;
using ITowerOfBabel.IG;

public sealed class PrismReverseRotateState : AIState
{
	private const float c_RotationSpeed = 75.0f;
	
	public PrismReverseRotateState() { }

	public override void Update()
	{
		base.Update();
		
		Prism	p = (Prism)m_Owner;
		if (p.ShouldRotate())
		{
			AskForNewState<PrismRotateState>();
		}
		else
		{
			float	rotateAngle = c_RotationSpeed * Time.deltaTime;
			float 	unsignedAngle = Vector3.Angle(m_Owner.transform.up, Vector3.up);
			// Goes idle once this frame's step would pass the remaining angle; at 60 fps the step
			// is 1.25°, so the prism stops within 1.25° of upright.
			if (rotateAngle > unsignedAngle)
			{
				AskForNewState<PrismIdleState>();
			}
			else
			{
				p.ApplyRotation(-rotateAngle, false);
			}
		}
	}
}
