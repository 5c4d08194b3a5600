/*
 * Cricket enemy that gradually turns its sprite toward its velocity and returns itself to the
 * Cricket pool when released. It also supplies its sprite type, depth, height, nibble scale and
 * spawn sound.
 */
using UnityEngine;
using JalbeVio;

namespace ITowerOfBabel.IG.AI
{
	public sealed class Cricket : Enemy
	{
		private const float c_PosZ = 17.0f;
		private const float c_AngleMax = 2.0f * Mathf.PI;

		public override void ReleaseEntity()
		{
			base.ReleaseEntity();
			MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<Cricket>().ReleaseElement(this);
		}

		protected override void ComputeNewForward()
		{
			// Turning only happens while m_SCSlicer is null.
			if (m_SCSlicer == null)
			{
				// At most 2π radians per second, so a full half-turn takes half a second at any
				// frame rate.
				var newUp = Vector3.RotateTowards(transform.up, Velocity, c_AngleMax * Time.deltaTime, 0.0f);
				// Keeping forward on world Z limits the rotation to the XY plane, with the
				// sprite's up axis along the new heading.
				transform.rotation = Quaternion.LookRotation(Vector3.forward, newUp);
			}
		}

		protected override Vector3 ComputeHitableCenter()
		{
			Bounds bounds = m_Sprite.GetBounds();
			// The local bounds are enlarged by their size scaled by Scale, then the center is
			// converted to world space.
			bounds.Expand(Matht.ScaleXY(bounds.size, Scale));

			return transform.TransformPoint(bounds.center);
		}

		// =========================
		public override global::AI.ESpriteType SpriteType
		{
			get
			{
				return global::AI.ESpriteType.Cricket;
			}
		}

		public override float ScaleNibble
		{
			get
			{
				return 0.5f;
			}
		}

		protected override float PosZ
		{
			get 
			{ 
				return c_PosZ; 
			}
		}

		public override float BaseHeight
		{
			get
			{
				return 12.0f;
			}
		}

		protected override object SpawnSoundRef
		{
			get
			{
                return SoundConfig.EEnemySound.Cricket;
			}
		}
	}
}
