/*
 * Turret is an ally that fires spreads of pooled TurretBullets from its barrel sprite whenever its
 * animator calls Fire, and dies after 500 volleys. Spawn hides the barrel, resets the volley count
 * and starts the FSM in StartingTurret. Bullets per volley come from the equipment's SpecialEffect
 * and must be odd: one shot straight along the barrel plus side shots spread by the fixed
 * rotations.
 */
using UnityEngine;
using ITowerOfBabel.IG.AI;
using JalbeVio;

namespace ITowerOfBabel.IG
{
	public sealed class Turret : Ally
	{
		public const float c_PosZ = 26.0f;
		private const int c_MaxFires = 500;
        public const float c_MaxDistanceFromStart = 1250.0f;
		public const string c_TurretBarrelName = "TurretBarrel";
		private const float c_Length = 20.0f;
		private const float c_Angle = 10.0f;
        private static readonly Vector3 s_PosTurretBarrel = new Vector3(0.0f, 0.0f, -0.2f);
		/// <summary>
		/// Side shots use these in order, alternating sides, so three shots per volley give +10°
		/// and -10°.
		/// </summary>
		private static readonly Quaternion[] s_Rotations = new Quaternion[]{ Quaternion.AngleAxis(c_Angle, Vector3.forward), Quaternion.AngleAxis(-c_Angle, Vector3.forward), Quaternion.AngleAxis(2 * c_Angle, Vector3.forward), Quaternion.AngleAxis(-2 * c_Angle, Vector3.forward)};

		// Variables
		private tk2dBaseSprite m_TurretBarrel;
        private tk2dSpriteAnimator m_TurretBarrelAnimator;
		private short m_FiresCount;
		// ========================

		// Is called when the object is pulled from the pool
		public override bool Spawn(ref Vector3 position)
		{
			bool ret = base.Spawn(ref position);
			m_TurretBarrel.gameObject.SetActive(false);

			m_FiresCount = 0;

			m_AIFSM.InitializeFSM<StartingTurret>();

			return ret;
		}

		// ==========
		public override global::AI.ESpriteType SpriteType
		{
			get
            {
				return global::AI.ESpriteType.Turret;
			}
		}

		protected override float PosZ
		{
			get 
			{ 
				return c_PosZ; 
			}
		}

		protected override CompoundBase CreateCompounds()
		{
			tk2dBaseSprite shadow;
			tk2dSpriteAnimator shadowAnimator;
			CompoundBase.RetrieveSprites(transform, c_TurretBarrelName, out m_TurretBarrel, out m_TurretBarrelAnimator, out shadow, out shadowAnimator);

			return new CompoundBodyPart(base.CreateCompounds(), this, m_TurretBarrel, m_TurretBarrelAnimator, s_PosTurretBarrel, shadow, shadowAnimator);
		}

		public int MaxFires
		{
			get
			{
				return c_MaxFires;
			}
		}

		public tk2dBaseSprite TurretBarrelSprite
		{
			get
			{
				return m_TurretBarrel;
			}
		}

		public override float BaseHeight
		{
			get
			{
				return 5.0f;
			}
		}

		// ====================

		// Called by animator
		public void Fire()
		{
			int nbShots = m_AllyGroup.Equip.ItemDatas.SpecialEffect;
			// An even count logs an error and fires nothing, and the volley is not counted toward
			// c_MaxFires.
			if(nbShots %2 == 0)
			{
				XKLog.Log("Error", "Turret :: Fire -> The turret must have an odd number of fires");
				return;
			}

			GameManager gm = MonoBehaviourPersistantSingleton<GameManager>.Instance;
			gm.SoundConfig.PlaySound(SoundConfig.EItemSound.Turret_Shot);

			Vector3 up = m_TurretBarrel.transform.up;

			var tbbFactory = gm.EquipBehFact.GetFactoryOfType<TurretBullet>();
			TurretBullet tbb = tbbFactory.GetElement();
			// The center bullet, and the barrel animation, occur only if the pool returns an
			// element.
			if (tbb != null)
			{
				SpawnTurretBullet(tbb, up);
				m_TurretBarrelAnimator.Play();
			} 

			nbShots--;
			// Side shots are fired only when the pool has room for all of them, so the spread
			// stays symmetric.
			if (nbShots > 0 && tbbFactory.HasFreeElements(nbShots))
			{
				for(int i = 0; i < nbShots; i++)
				{
					tbb = tbbFactory.GetElement();
					if (tbb != null) 
					{
						// With five shots, the four side bullets go at +10°, -10°, +20° and -20°
						// from the barrel's up direction.
						Quaternion rot = Quaternion.LookRotation(Vector3.forward, s_Rotations[i] * Vector3.up);
						Vector3 dir = rot * up;
						SpawnTurretBullet(tbb, dir);
					}
				}
			}

			// Pre-increment, so the turret dies right after its 500th counted volley.
			if (++m_FiresCount == c_MaxFires)
				Die();
		}

		private void SpawnTurretBullet(TurretBullet tbb, Vector3 direction)
		{
			Vector3 start = m_TurretBarrel.transform.position;
			Vector3 end = start + direction * c_MaxDistanceFromStart;
			Vector3 screenPos;
			// The bullet's end is clipped to the screen border; if no border point is found, the
			// full 1250-unit end point is used.
			if (!Map.ComputeBorderScreenPos(end, start, out screenPos))
				screenPos = end;

			tbb.Spawn(start, screenPos, this); 
		}
	}
}
