/*
 * Implements enemies that stand still as a cocoon or egg and, when hatched, spawn enemies of
 * another type T from T's pool. ChrysalisBase<T> records its sprite scale and color in Awake and
 * restores them on every Spawn. It also exposes pulsing, color and scale transition targets and a
 * hatch time, which subclasses override. Spawn fails unless T's factory has room for LaidCount
 * elements. Hatch spawns the offspring, returns the chrysalis to its own pool and plays a cocoon
 * explosion.
 */
using UnityEngine;
using JalbeVio;

namespace ITowerOfBabel.IG.AI
{
	public abstract class ChrysalisBase<T> : Enemy, IChrysalis where T : Enemy
	{
		private const string c_CocoonExplosionName = "CocoonExplosion";
		private const float c_PosZ = 20.0f;
		private const float c_DefaultTimeToHatch = 5.0f;

		/// <summary>
		/// Static fields of a generic class exist once per closed type, so HornetEgg and
		/// HornetMotherChrysalis each cache their own factory, shared by every instance of that
		/// subclass.
		/// </summary>
		private static FactoryBase<T> s_Factory = null;

		// Variables
		private float m_BaseSpriteScale;
		private Color m_BaseSpriteColor;

		// Setup
		protected override void Awake()
		{
			base.Awake();

			// Captured once before any use from the pool; BaseScale, BaseColor and the default
			// targets all return these values.
			m_BaseSpriteScale = ScaleValue;
			m_BaseSpriteColor = m_Compound.SpriteColor;

			// A chrysalis never moves on its own.
			m_CanMove = false;
		}

		// Is called when the object is pulled from the pool
		public override bool Spawn(ref Vector3 position)
		{
			// The lookup runs on the first Spawn; if it yields null, it is retried on the next
			// Spawn.
			if (s_Factory == null)
				s_Factory = MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<T>();

			// For example, HornetEgg needs 10 free SimpleHornet slots; with only 9 free, Spawn
			// returns false before base.Spawn runs.
			if (s_Factory == null || s_Factory.HasFreeElements(LaidCount) == false)
				return false;

			bool ret = base.Spawn(ref position);

			// Set after base.Spawn so color and scale left by an earlier use of this pooled object
			// are reset to the Awake values.
			ComputedColor = m_BaseSpriteColor;
			m_Compound.ScaleValue = m_BaseSpriteScale;

			return ret;
		}

		// =========================
		protected override object SpawnSoundRef
		{
			get
			{
				return SoundConfig.EEnemySound.Egg;
			}
		}

		protected override float PosZ
		{
			get 
			{ 
				return c_PosZ; 
			}
		}

		// ========================
		public virtual float GetTimeToHatch()
		{
			return c_DefaultTimeToHatch;
		}

		public void Hatch()
		{
			// Capacity is checked again because the pool may have filled since Spawn; without room
			// no offspring appear, but the chrysalis is still released and explodes.
			if (s_Factory != null && s_Factory.HasFreeElements(LaidCount))
			{
				for (int i = 0; i < LaidCount; i++) 
				{
					// Each offspring gets its own swarm of one member, all at SpawnPoint.
					Swarm<T> swarm = new Swarm<T>(SpawnPoint, 1);
					swarm.InitializeSpawnable(null);
					Vector3 position = SpawnPoint;
					swarm.Spawn(ref position);
				}
			}

			ReleaseEntity();
			DynamicEntity.InGame.ExplosionCocoonAt(transform, ExplosionScale);
		}

		public virtual bool ShouldPulsate
		{
			get
			{
				return true;
			}
		}

		public virtual bool NeedColorTransition
		{
			get
			{
				return false;
			}
		}

		public Color BaseColor
		{
			get
			{
				return m_BaseSpriteColor;
			}
		}

		public virtual Color TargetColor
		{
			get
			{
				return m_BaseSpriteColor;
			}
		}

		public virtual bool NeedScaleTransition
		{
			get
			{
				return false;
			}
		}

		public float BaseScale
		{
			get
			{
				return m_BaseSpriteScale;
			}
		}

		public virtual float TargetScale
		{
			get
			{
				return m_BaseSpriteScale;
			}
		}

		/// <summary>
		/// Used both as the free-slot requirement in Spawn and Hatch and as the number of swarms
		/// created.
		/// </summary>
		protected virtual int LaidCount
		{
			get
			{
				return 1;
			}
		}

		protected virtual float ExplosionScale
		{
			get
			{
				return ScaleValue;
			}
		}
	}

	/// <summary>
	/// Egg that lays ten SimpleHornets after 8 seconds, does not pulsate, explodes at a fixed 0.3
	/// scale and returns itself to the HornetEgg pool when released.
	/// </summary>
	public sealed class HornetEgg : ChrysalisBase<SimpleHornet>
	{
		private const float c_ExplosionScale = 0.3f;
		public const int c_LaidCount = 10;

		public override global::AI.ESpriteType SpriteType
		{
			get
			{
				return global::AI.ESpriteType.SpawnableEnemiesCount;
			}
		}

		public override void ReleaseEntity()
		{
			base.ReleaseEntity();
			MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<HornetEgg>().ReleaseElement(this);
		}

		protected override float ExplosionScale
		{
			get
			{
				return c_ExplosionScale;
			}
		}

		protected override int LaidCount
		{
			get
			{
				return c_LaidCount;
			}
		}

		public override float GetTimeToHatch()
		{
			return 8.0f;
		}

		public override bool ShouldPulsate
		{
			get
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Chrysalis that hatches one HornetMother after 10 seconds and requests a scale transition
	/// toward 0.8, returning itself to its own pool when released.
	/// </summary>
	public sealed class HornetMotherChrysalis : ChrysalisBase<HornetMother>
	{
		private const float c_TargetScale = 0.8f;

		public override global::AI.ESpriteType SpriteType
		{
			get
			{
				return global::AI.ESpriteType.HornetMotherChrysalis;
			}
		}

		public override void ReleaseEntity()
		{
			base.ReleaseEntity();
			MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<HornetMotherChrysalis>().ReleaseElement(this);
		}

		public override float BaseHeight
		{
			get
			{
				return 3.0f;
			}
		}

		public override bool NeedScaleTransition
		{
			get
			{
				return true;
			}
		}

		public override float TargetScale
		{
			get
			{
				return c_TargetScale;
			}
		}

		public override float GetTimeToHatch()
		{
			return 10.0f;
		}
	}
}
