/*
 * Surgical-laser effect applied when the modifier is required. It derives damage from the enemy's
 * slicer lasers, scales it by the enemy's sensitivity and applies it. If the enemy survives and no
 * effect is showing, it plays a pooled Slice animation on the enemy. The effect sprite returns to
 * the pool when its animation completes or when the modifier resets.
 */
using UnityEngine;

public sealed class SliceModifier : AIModifier
{
	#region Fields

	#region Static

	private static FactoryBase<AnimatedSprite>		s_FXFactory		= null;

	#endregion //Static

	private AnimatedSprite			m_SpriteFX						= null;

	#endregion //Fields

	#region Publics

	public SliceModifier() : base(Laser.ELaserType.LaserChirurgical) 
	{
		if (s_FXFactory == null)
		{
			s_FXFactory = GameManager.Instance.FXFact.GetFactoryOfType<AnimatedSprite>();
		}
	}

	public override void OnRequired()
	{
		base.OnRequired();

		var enemy			= m_Owner as Enemy;
			
		var slicer			= enemy.SCSlicer;
		// An enemy with no slicer takes no damage and shows no effect.
		if (slicer == null){ return; }

		var secondLaser		= slicer.SecondLaser;
		var firstLaser		= slicer.FirstLaser;

		float dmg;
	            
		// Example: with strength 10 on both lasers the damage is 15, and with sensitivity 0.5 it
		// becomes 7.5. When the first laser is not surgical, the second laser's strength is used
		// without checking its type.
		if (firstLaser.LaserType == Laser.ELaserType.LaserChirurgical
		&&  secondLaser.LaserType == Laser.ELaserType.LaserChirurgical)
		{
			dmg				= firstLaser.LaserDatas.SpecialEffectStrength * 1.5f;
		}
		else if (firstLaser.LaserType == Laser.ELaserType.LaserChirurgical)
		{
			dmg				= firstLaser.LaserDatas.SpecialEffectStrength;
		}
		else
		{
			dmg				= secondLaser.LaserDatas.SpecialEffectStrength;
		}

		dmg					*= enemy.GetSensibilityTo(Laser.ELaserType.LaserChirurgical);

		// Damage of 0.001 or less is ignored, so an insensitive enemy neither takes damage nor
		// shows the effect.
		if (dmg <= 0.001f){ return; }

		m_Owner.TakeDamages(dmg);

		// A second slice while the animation still plays adds damage but no new sprite.
		if (m_SpriteFX == null
		&&  m_Owner.IsAlive())
		{
			m_SpriteFX				= s_FXFactory.GetElement();
			if (m_SpriteFX != null)
			{
				m_SpriteFX.transform.parent = enemy.transform;
				Vector2 i1;
				Vector2 i2;				
				Vector2 i3;

				Vector3 end;

				Vector3 sliceLineDirection;

				// The sprite is placed at the slice line end when the slice crosses the enemy, and
				// otherwise at its hit center. Its z is then forced to 16, and it is rotated along
				// the slice direction.
				if(enemy.SliceIntersect(out i1, out i2, out i3, out sliceLineDirection))
				{
					end = enemy.SliceLineEnd;
				}
				else
				{
					end = enemy.HitableCenter;
				}

				end.z       			= 16;
				m_SpriteFX.transform.position = end;
				m_SpriteFX.transform.localRotation = Quaternion.LookRotation(Vector3.forward, sliceLineDirection);

				var animator = m_SpriteFX.SpriteAnimator;
				animator.Play("Slice");
				animator.AnimationCompleted = OnAnimationCompleted;
			}
		}
	}

	public override void Reset()
	{
		base.Reset();

		this.ReleaseFX();
	}

	private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		this.ReleaseFX();
	}

	/// <summary>
	/// Clearing the field lets the next slice spawn a new effect and makes a second release call do
	/// nothing.
	/// </summary>
	private void ReleaseFX()
	{
		if (m_SpriteFX != null)
		{
			m_SpriteFX.SpriteAnimator.Stop();
			s_FXFactory.ReleaseElement(m_SpriteFX);
			m_SpriteFX		= null;
		}
	}


	#endregion //Publics

	#region Privates
	#endregion //Privates
}
