/*
 * Ice-laser effect on an AI. While the inherited threshold stays under 3.5, each Execute scales
 * the owner's color by (slow, slow, 1.5) and lowers its speed. Once the threshold reaches 3.5, the
 * owner freezes and a coroutine shakes it in place again and again. Both the wait between shakes
 * and the length of each shake grow with the current threshold. Reset thaws the owner and stops
 * its coroutines.
 */
using UnityEngine;
using JalbeVio;

public sealed class FrozenModifier : AIModifier
{
	public enum EUnfreezingMovement : byte
	{
		#region Enum

		CenterRight	= 0,
		RightCenter,
		CenterLeft,
		LeftCenter
		
		#endregion //Enum
	}

	#region Fields

	private const float				c_ThresholdBase						= 1.5f;
	
	private const float				c_FrozenThreshold					= 3.5f;
	
	/// <summary>
	/// Multiplying by this value stands in for dividing by 3.5 in Execute.
	/// </summary>
	private const float				c_FrozenThresholdReverse			= 1 / c_FrozenThreshold;

    private const float c_SpriteFxAlpha = 0.7f; 

	#region Static

	private static FactoryBase<AnimatedSprite>		s_FXFactory			= null;
		
	private const float				c_UnfreezeWaitDurationFactor		= 0.3f;
	
	private const float				c_UnfreezingOffset					= 2.0f;

	private const float				c_UnfreezingMovementDuration		= 0.1f;
	private const short				c_UnfreezingShakeCount				= 1;
	private const float				c_UnfreezingPartMovementDuration	= c_UnfreezingMovementDuration / 4;

	#endregion //Static

	#endregion //Fields

	#region Publics

	public FrozenModifier() : base(Laser.ELaserType.LaserIce)
	{
		if (s_FXFactory == null)
		{
			s_FXFactory = JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.FXFact.GetFactoryOfType<AnimatedSprite>();
		}
	}

	public override void OnRequired()
	{
		base.OnRequired();

		// Caps the threshold at 3.5 while frozen. While it stays capped, the wait in Unfreezing
		// never exceeds 0.3 * 3.5 / 1.5 = 0.7 s.
		if (m_Owner.IsFrozen 
		&& m_Threshold > c_FrozenThreshold)
		{
			m_Threshold = c_FrozenThreshold;
		}
	}

	public override void Execute()
	{
		base.Execute();

		if (m_Owner.IsFrozen) { return; }

		// Example: a threshold of 1.75 gives slow 0.5, so red and green scale by 0.5, blue by 1.5,
		// and speed is halved. At 3.5 or more, slow is 0 or below and the owner freezes.
		var slow		= 1.0f - m_Threshold * c_FrozenThresholdReverse;

		if (slow > 0)
		{
			if (!m_Owner.IsFrozen)
			{
                m_Owner.ComputedColor = Matht.ScaleRGB(m_Owner.ComputedColor, new Color(slow, slow, c_ThresholdBase));
				m_Owner.MaxSpeed		= m_Owner.BaseMaxSpeed * slow;
			}
		}
		else
		{
			m_Owner.IsFrozen		= true;
			// Started on the owner, so the StopAllCoroutines call in Reset ends it.
			m_Owner.StartCoroutine(this.Unfreezing(m_Owner));
		}
	}

	public override void Reset()
	{
		base.Reset();

		m_Owner.IsFrozen			= false;
		// Stops every coroutine running on the owner, not only Unfreezing.
		m_Owner.StopAllCoroutines();
	}

	public override float GetThresholdBase()
	{
		return c_ThresholdBase;
	}
		
	#endregion //Publics

	#region Privates

	/// <summary>
	/// Runs until stopped: it waits, shakes and repeats, recomputing the wait from the threshold on
	/// each cycle.
	/// </summary>
	private System.Collections.IEnumerator	Unfreezing(AI owner)
	{
		while (true)
		{
			var durationFactor		= c_UnfreezeWaitDurationFactor * m_Threshold / this.GetThresholdBase();

			yield return new WaitForSeconds(durationFactor);

			yield return owner.StartCoroutine(this.UnfreezingMovement(owner));
		}
	}

	private System.Collections.IEnumerator	UnfreezingMovement(AI owner)
	{
		var initialPos		= owner.Position;

		var offset			= owner.transform.right * c_UnfreezingOffset;

		var right			= initialPos + offset;
		var left			= initialPos - offset;

		var start			= initialPos;
		var end				= right;
			
		var timer			= 0.0f;

		var state			= EUnfreezingMovement.CenterRight;

		var currentShakeCount = 0;
		

		// Each of the four legs lasts 0.025 * threshold / 1.5 seconds, about 0.058 s at a
		// threshold of 3.5.
		var duration		= c_UnfreezingPartMovementDuration * m_Threshold / this.GetThresholdBase();
		var durationReverse = 1.0f / duration;

		// Waits one frame before the first move.
		yield return null;
		
		while (currentShakeCount < c_UnfreezingShakeCount)
		{
			timer			+= Time.deltaTime;
			// Leftover time carries into the next leg, and Vector3.Lerp clamps any fraction above
			// 1.
			if (timer > duration)
			{
				timer		-= duration;

				start		= end;
				
				if (state == EUnfreezingMovement.CenterRight)
				{
					end		= initialPos;
					state	= EUnfreezingMovement.RightCenter;
				}
				else if (state == EUnfreezingMovement.RightCenter)
				{
					end		= left;
					state	= EUnfreezingMovement.CenterLeft;
				}
				else if (state == EUnfreezingMovement.CenterLeft)
				{
					end		= initialPos;
					state	= EUnfreezingMovement.LeftCenter;
				}
				else if (state == EUnfreezingMovement.LeftCenter)
				{
					end			= right;
					state		= EUnfreezingMovement.CenterRight;
					// Finishing the left-to-center leg completes one shake. With
					// c_UnfreezingShakeCount at 1, the loop ends after this frame.
					currentShakeCount++;
				}
			}

			owner.transform.position = Vector3.Lerp(start, end, timer * durationReverse);

			yield return null;
		}

		// Snaps back so a partial leg never leaves the owner offset.
		owner.transform.position	= initialPos;
	}

	#endregion //Privates
}
