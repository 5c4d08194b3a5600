/*
 * Burning status brought by the fire laser. On begin it sets the wander radius and distance for
 * enemies that can move, raises max speed by 150 for owners that are neither Rot nor frozen, and
 * attaches a pooled fire sprite. It also derives the burning time from the upgrade strength times
 * the owner's sensibility. Execute fades the sprite near the end and deals damage per second.
 * Synergy hits a frozen owner far harder; for an owner that is not frozen, a FrozenModifier in the
 * list gets its freeze duration restarted and burn damage is suspended. Reset restores speed,
 * turns wander off and returns the sprite to the shared pool.
 */
using JalbeVio;
using JalbeVio.Steering;
using System.Collections.Generic;
using UnityEngine;

public sealed class BurntModifier : AIModifier
{
	public const string c_Animation = "Fire";
	
	private const float	c_DamagesBase		= 25.0f;
	private const float	c_ToFrozenDamagesBase	= 6000.0f;
	private const float	c_FadeOutDuration	= 1.0f;
	private const float c_WanderRadius		= 200.0f;
	private const float	c_WanderDistance	= 5.0f;

	/// <summary>
	/// One factory shared by every instance, fetched on the first construction.
	/// </summary>
	private static FactoryBase<AnimatedSprite>	s_FXFactory;
	private AnimatedSprite		m_SpriteFX;
	
	private float		m_CurrentDamages;
    private float		m_BurningTime;
	private float		m_FadeOutDuration;
	private float		m_FadeOutDurationReverse;
	
	public BurntModifier()
		: base(Laser.ELaserType.LaserFire)
	{
		if (BurntModifier.s_FXFactory == null)
		{
			s_FXFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.FXFact.GetFactoryOfType<AnimatedSprite>();
		}
	}

	public override void OnBeginModifier()
	{
		base.OnBeginModifier();

		Enemy ai = (Enemy)m_Owner;
		if (ai.CanMove)
		{
			m_Owner.SteerForWander.WanderRadius	= BurntModifier.c_WanderRadius;
			m_Owner.SteerForWander.WanderDistance	= BurntModifier.c_WanderDistance;
		}
		
		if (!(m_Owner is Rot) && !m_Owner.IsFrozen)
		{
			m_Owner.MaxSpeed	+= 150.0f;
		}
		
		m_SpriteFX = s_FXFactory.GetElement();
		if (m_SpriteFX != null)
		{
			m_SpriteFX.transform.parent			= m_Owner.transform;
			m_SpriteFX.transform.localPosition	= ai.BurnLocalPos;
			m_SpriteFX.transform.localRotation	= Quaternion.Euler(0, 0, 270);
			m_SpriteFX.Sprite.scale				= ai.BurnScale;
	
			m_SpriteFX.SpriteAnimator.Play(BurntModifier.c_Animation);
		}
		
		m_Sensibility 			= ai.GetSensibilityTo(LaserBringer);
        // Example: strength 3 and sensibility 0.5 give 1.5 s of burning and a 1 s fade with
        // reciprocal 1; strength 0.4 and sensibility 1 give a 0.4 s fade with reciprocal 2.5.
        m_BurningTime			= GameManager.Instance.Upgrades.GetSpecialLaserData(LaserBringer).SpecialEffectStrength * m_Sensibility;
        m_FadeOutDuration		= Mathf.Min(BurntModifier.c_FadeOutDuration, m_BurningTime);
        m_FadeOutDurationReverse	= 1.0f / m_FadeOutDuration;
	}
	
	public override void OnRequired()
	{
		base.OnRequired();

		// The damage rate is set again each time the modifier is required, which undoes any pause
		// set by Synergy.
		m_CurrentDamages	= BurntModifier.c_DamagesBase * m_Sensibility;

		// The owner only wanders while it is not frozen, and the fire sprite is only shown then.
		m_Owner.SteerForWander.Active = !m_Owner.IsFrozen;
		
		if (m_SpriteFX != null)
		{
			m_SpriteFX.gameObject.SetActive(!m_Owner.IsFrozen);
		}

		// Restore the threshold to the full burning time.
		m_Threshold	= GetThresholdBase();
	}
	
	public override void Execute()
	{
		base.Execute();

		if (m_SpriteFX != null)
		{
			// Full brightness until the threshold drops inside the fade window; with a 1 s window
			// and a threshold of 0.25, colour and alpha are 0.25.
			float ratio	= m_Threshold < m_FadeOutDuration ? m_Threshold * m_FadeOutDurationReverse : 1.0f;
			m_SpriteFX.Sprite.color	= new Color(ratio, ratio, ratio, ratio);
		}
		
		if (m_CurrentDamages > 0.0f)
		{
			// Scaled by frame time, so the owner loses 25 times its sensibility per second.
			m_Owner.TakeDamages(m_CurrentDamages * Time.deltaTime);
		}
	}

	public override void Synergy(List<ModifiersComponent<AI>.ModifierInfos> otherModifiers)
	{
		base.Synergy (otherModifiers);

		if (m_Owner.IsFrozen)
		{
			// A frozen owner loses 6000 times its sensibility per second instead of the normal
			// burn.
			m_Owner.TakeDamages(c_ToFrozenDamagesBase * m_Sensibility * Time.deltaTime);
		}
		else
		{
			ModifiersComponent<AI>.ModifierInfos	frozen = null;

			// Only the first FrozenModifier in the list is used.
			for (int i = 0, count = otherModifiers.Count; i < count; ++i)
			{
				ModifiersComponent<AI>.ModifierInfos f = otherModifiers[i];

				if (f.Modifier.Is<FrozenModifier>())
				{
					frozen = f;
					break;
				}
			}

			if (frozen != null)
			{
				//
				// Reset the duration of freeze
				frozen.Modifier.CurrentThreshold	= frozen.Modifier.GetThresholdBase();
				// Burn damage stays at zero while the freeze is being held.
				m_CurrentDamages					= 0.0f;
			}
			else
			{
				// With no freeze present, restore the normal damage rate.
				m_CurrentDamages		= BurntModifier.c_DamagesBase * m_Sensibility;
			}
		}
	}
	
	public override void Reset()
	{
		base.Reset();

		// Rot owners were never sped up. Every other owner gets BaseMaxSpeed back, even if it was
		// frozen at begin and never got the boost.
		if (!(m_Owner is Rot))
		{
			m_Owner.MaxSpeed = m_Owner.BaseMaxSpeed;
		}
		
		m_Owner.SteerForWander.Active = false;

		if (m_SpriteFX != null)
		{
			m_SpriteFX.SpriteAnimator.Stop();

			tk2dBaseSprite	sprite = m_SpriteFX.Sprite;

			// Rotation, scale and colour go back to their defaults before the sprite returns to
			// the pool, so the next user starts clean.
			m_SpriteFX.transform.rotation	= Quaternion.identity;
			sprite.scale = Vector3.one;
			sprite.color = Color.white;
			
			s_FXFactory.ReleaseElement(m_SpriteFX);
		}
	}
	
	/// <summary>
	/// The duration is the burning time computed in OnBeginModifier.
	/// </summary>
	public override float GetThresholdBase()
	{
		return m_BurningTime;
	}
}
