/*
 * Lure active state: plays the running animation, shows the particles, and spins the sprite 10
 * degrees per second about negative Z.
 */
using UnityEngine;
using JalbeVio.Steering;

public sealed class StartLure : AIState 
{
	private static readonly Vector3 c_VectorRotate = new Vector3(0,0,-1);

	private const string c_LureStartAnim = "Lure_Running";
    
    
	private const float c_SpeedRotate = 10.0f;
	
	public StartLure() { }

	public override void Enter()
	{
		base.Enter();
		Lure	l = (Lure)m_Owner;
		m_Owner.PlayAnimation(c_LureStartAnim);
		
		l.ShowParticles(true);
	}
	
	public override void Update()
	{
		base.Update();

		m_Owner.Sprite.transform.Rotate(c_VectorRotate, c_SpeedRotate* Time.deltaTime);
	}	
}
