/*
 * Prism is a stationary ally that splits each incoming laser into a fan of generated lasers at
 * fixed angles from its position. It keeps one GeneratedLaser per source laser in
 * m_SplittedLasers. Each time ApplyLaserEffects runs, it matches that list against the current
 * attackers: kept entries are synchronized, entries whose source is gone are shut down, and new
 * sources get a new fan. OnUpdate animates the floating scale and updates every fan, and
 * ApplyRotation re-aims the fans when the prism turns.
 */
using UnityEngine;
using System.Collections.Generic;
using ITowerOfBabel.IG.AI;
using JalbeVio;

namespace ITowerOfBabel.IG
{
	public sealed class Prism : HitableAlly, ILaserGenerator
	{
		#region Structs and enums

		/// <summary>
		/// Bits stored in the inherited m_BoolsMask through IsBool and SetBool.
		/// </summary>
		[System.Flags]
		public enum EPrismBools
		{
			None						= 0,

			ParentCount					= 1 << 11,
			PrismImpactIsActive			= 1 << 12,
		}

		#endregion

		// Constants
		private const float c_PosZ = 10.0f;
		private const float c_GenLaserAlphaCoef = 0.8f;
		private const int c_GeneratedLaserByLevel = 2;
		public const int c_MaxGeneratedLasers = 6;
		private const string c_PrismImpactClipName = "Prism_Impact";
		/// <summary>
		/// Six rotations about Z (±90°, ±45°, ±135°); generated laser j uses entry j, so a fan can
		/// hold at most six lasers, matching c_MaxGeneratedLasers.
		/// </summary>
		private static readonly Quaternion[] s_Rotations = new Quaternion[]{ Quaternion.AngleAxis(90.0f, Vector3.forward), Quaternion.AngleAxis(-90.0f, Vector3.forward), Quaternion.AngleAxis(45.0f, Vector3.forward), Quaternion.AngleAxis(-45.0f, Vector3.forward), Quaternion.AngleAxis(135.0f, Vector3.forward), Quaternion.AngleAxis(-135.0f, Vector3.forward)};
		private static readonly Vector3 c_PosPrismImpact = new Vector3(0.0f, 0.0f, -0.1f);

        // Variables
        private tk2dBaseSprite m_PrismImpactSprite;
		private tk2dSpriteAnimator m_PrismImpactAnimator;
		private readonly List<GeneratedLaser> m_SplittedLasers = new List<GeneratedLaser>();
		private readonly FloattingComponent m_FloattingComponent = new FloattingComponent();
		// ========================

		// Setup
		protected override void Awake()
		{
			base.Awake();

			m_CanMove = false;
		}

		// ==================================================

		// Loop
		protected override void OnUpdate()
		{
            float newScale;
			// Scale is written only when the floating component reports a new value.
			if (m_FloattingComponent.UpdateScale(out newScale))
				ScaleValue = newScale;
			
			base.OnUpdate();

			for (int i = 0; i < m_SplittedLasers.Count; i++)
				m_SplittedLasers[i].Update();
		}

		// Is called when the object is pulled from the pool
		public override bool Spawn(ref Vector3 position)
		{
			bool ret = base.Spawn(ref position);

			PlayAnimation();

			transform.position = position;
			// The impact sprite starts hidden with its flag cleared, so the first laser hit turns
			// it on.
			m_PrismImpactSprite.transform.localPosition = c_PosPrismImpact;
			m_PrismImpactSprite.gameObject.SetActive(false);

			SetBool(EPrismBools.PrismImpactIsActive, false);

			m_AIFSM.InitializeFSM<PrismLandingState>();

            // Runs after the FSM is initialized and replaces any scale left from a previous use of
            // the pooled object.
            ScaleValue = m_FloattingComponent.InitializeScale();

			return ret;
		}

		public override void ReleaseEntity()
		{
			base.ReleaseEntity();

			// Every fan is shut down before the list is cleared, so no generated laser outlives
			// the released prism.
			for (int i = m_SplittedLasers.Count - 1; i >= 0; i--)
				m_SplittedLasers[i].Shutdown();
			m_SplittedLasers.Clear();
		}

		// ==========

		protected override bool CheckApplyLaserEffects()
		{
			// Keeps laser effects running while fans exist, so that losing all attackers still
			// reaches the teardown branch below.
			return m_SplittedLasers.Count > 0 || base.CheckApplyLaserEffects();
		}

		protected override void ApplyLaserEffects()
		{
			// With no attackers, every fan is removed and the impact effect is turned off.
			if (m_LaserAttackers == null || m_LaserAttackers.Length == 0)
			{
				for (int i = m_SplittedLasers.Count - 1; i >= 0; i--)
					m_SplittedLasers[i].Shutdown();
				m_SplittedLasers.Clear();

				if (IsBool(EPrismBools.PrismImpactIsActive))
				{
					m_PrismImpactSprite.gameObject.SetActive(false);
					m_PrismImpactAnimator.Stop();
					SetBool(EPrismBools.PrismImpactIsActive, false);
				}

				return;
			}

			if (!IsBool(EPrismBools.PrismImpactIsActive))
			{
				m_PrismImpactSprite.gameObject.SetActive(true);
				m_PrismImpactAnimator.Play();
				SetBool(EPrismBools.PrismImpactIsActive, true);
			}

			Vector3 position = Position;

			int cnt = m_LaserAttackers.Length;
			// Starts with every attacking laser; lasers matched to an existing entry are removed,
			// so only new sources are left for the creation loop.
			List<Laser> toSplit = new List<Laser>(cnt);
			for (int i = 0; i < cnt; i++)
				toSplit.Add(m_LaserAttackers[i].Laser);
			
			// Both loops run backward so RemoveAt does not skip elements.
			for (int i = m_SplittedLasers.Count - 1; i >= 0; i--) 
			{
				bool found = false;
				GeneratedLaser genLaser = m_SplittedLasers[i];
				for (int j = cnt - 1; j >= 0; j--) 
				{
					Laser l1 = toSplit[j];
					Laser l2 = genLaser.OriginalLaser;
					if (l1 == l2) 
					{
						found = true;

						// Remove from new to split
						toSplit.RemoveAt(j);
						cnt--;

						break;
					} 
					// Check if two lasers are clones of each other
					else if (l1.RootLaser == l2.RootLaser) 
					{
						toSplit.RemoveAt(j);
						cnt--;
					}
				}

				// If the laser still exists, we synchronize its clones
				if (found) 
				{
					// Fans that are kept follow their source at 0.8 times its alpha.
					foreach (var l in genLaser.GeneratedLasers)
						l.Synchronize(c_GenLaserAlphaCoef);
				} 
				// Else we kill its children
				else 
				{
					genLaser.Shutdown();
					m_SplittedLasers.RemoveAt(i);
				}
			}

			for (int i = 0; i < toSplit.Count; i++) 
			{
				Laser laser = toSplit[i];

				GeneratedLaser genLaser = new GeneratedLaser(this, laser);
				float halfWidth = ComputeHalfWidth(genLaser);
				var generatedLasers = genLaser.GeneratedLasers;
				for (int j = 0; j < generatedLasers.Length; j++) 
				{
					// Generated laser j takes the incoming laser's direction rotated by
					// s_Rotations[j], expressed relative to the prism's up axis; for an unrotated
					// prism, j = 0 points 90° counterclockwise from the incoming direction.
					var rot = Quaternion.LookRotation(Vector3.forward, s_Rotations[j] * laser.RealDirection);
					var dir = rot * transform.up;

					var laserGenerated = generatedLasers[j];
					laserGenerated.Parent = this.transform;
					laserGenerated.Direction = dir;
					// Each laser runs from the prism to the screen border in its direction.
					laserGenerated.Length = ComputeLength(position, dir, halfWidth);
					laserGenerated.StartPos = position;
					laserGenerated.StartLaser();
				}

				m_SplittedLasers.Add(genLaser);
			}
		}

		// ====================================================================================================

		protected override float PosZ
		{
			get 
			{ 
				return c_PosZ; 
			}
		}

		public override global::AI.ESpriteType SpriteType
		{
			get
			{
				return global::AI.ESpriteType.Prism;
			}
		}

		protected override CompoundBase CreateCompounds()
		{
			tk2dBaseSprite shadow;
			tk2dSpriteAnimator shadowAnimator;
			CompoundBase.RetrieveSprites(transform, c_PrismImpactClipName, out m_PrismImpactSprite, out m_PrismImpactAnimator, out shadow, out shadowAnimator);

			return new CompoundBodyPart(base.CreateCompounds(), this, m_PrismImpactSprite, m_PrismImpactAnimator, c_PosPrismImpact, shadow, shadowAnimator);
		}

        public override float BaseHeight
        {
            get
            {
                return 15.0f;
            }
        }

        /// <summary>
        /// Comes from the equipment's SpecialEffect value.
        /// </summary>
        public int GeneratedLaserCount
        {
            get
            {
                return m_AllyGroup.Equip.ItemDatas.SpecialEffect;
            }
        }

        // ============


        private bool IsBool(EPrismBools b)
        {
            // True only if every bit of b is set.
            return (m_BoolsMask & (int)b) == (int)b;
        }

        private void SetBool(EPrismBools b, bool value)
        {
            if (value)
                m_BoolsMask |= (int)b;
            else
                m_BoolsMask &= ~(int)b;
        }

        Vector3 ILaserGenerator.Position { get { return Position; } }

		public bool CannotHitByLaser(Laser l)
		{
			// Lasers that cannot be cloned, and this prism's own generated lasers, do not count as
			// hits, so its output is not split again by itself.
			if (!l.CanBeCloned)
				return true;
			
			for (int i = 0; i < m_SplittedLasers.Count; i++)
			{
				foreach (var l2 in m_SplittedLasers[i].GeneratedLasers)
				{
					if (l == l2)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Matches either a source laser or any laser generated from it.
		/// </summary>
		public bool Has(Laser l)
		{
			for (int i = 0; i < m_SplittedLasers.Count; i++)
			{
				var genLaser = m_SplittedLasers[i];
				if (genLaser.OriginalLaser == l)
					return true;
				foreach (var l2 in genLaser.GeneratedLasers)
				{
					if (l2 == l)
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Rotation requires cross attackers, equipment at its maximum level, and at least one
		/// cross where neither laser has a LaserGenerator.
		/// </summary>
		public bool ShouldRotate()
		{
			if (m_CrossAttackers == null)
				return false;

			var eqDatas = m_AllyGroup.Equip.Datas;
			if (eqDatas.CurrentLevel != eqDatas.LevelMax)
				return false;

			for (int i = 0; i < m_CrossAttackers.Length; i++)
			{
				var cross = m_CrossAttackers[i];
				if (cross.FirstLaser.LaserGenerator == null && cross.SecondLaser.LaserGenerator == null)
					return true;
			}

			return false;
		}

		public void ApplyRotation(float angle, bool finalize)
		{
			// Finalizing snaps back to no rotation; otherwise the prism turns by angle degrees
			// about Z.
			if (finalize)
				transform.rotation = Quaternion.identity;
			else 
				transform.Rotate(0.0f, 0.0f, angle);

			var position = Position;
			for (int i = 0; i < m_SplittedLasers.Count; i++) 
			{
				var genLaser = m_SplittedLasers[i];
				float halfWidth = ComputeHalfWidth(genLaser);
				foreach (var l in genLaser.GeneratedLasers)
				{
					var tileMap = l.Visual.Sprite;
					if (tileMap != null)
					{
						// Direction is read back from each generated laser's sprite, which follows
						// the prism because its Parent is this transform; lasers without a sprite
						// keep their old direction and length.
						var dir = tileMap.transform.up;
						l.Direction = dir;
						l.Length = ComputeLength(position, dir, halfWidth);
					}
				}
			}
		}

		private static float ComputeHalfWidth(GeneratedLaser generatedLaser)
		{
			var tileMap = generatedLaser.OriginalLaser.Visual.Sprite;
			// Half the untrimmed width of the source laser's sprite, so a 40-unit-wide sprite
			// gives 20; falls back to 50 when there is no sprite.
			return tileMap == null ?
				50.0f : 
				tileMap.GetUntrimmedBounds().size.x * 0.5f;
		}

		private static float ComputeLength(Vector3 position, Vector3 direction, float halfWidth)
		{
			// A point 5120 units away is clipped to the screen border with a halfWidth margin, and
			// the result is the XY distance to it.
			Vector3 endPos = position + direction * 5120.0f;
			Map.ComputeBorderScreenPos(endPos, position, halfWidth, out endPos);

			return Vector2.Distance(position, endPos);
		}
	}
}
