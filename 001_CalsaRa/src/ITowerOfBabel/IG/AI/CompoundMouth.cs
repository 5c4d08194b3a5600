/*
 * Provides enemy body parts whose manual sprite slices come from the shared Enemy slice pool, plus
 * a mouth part whose animation depends on whether its owner is eating. Every constructor here
 * forwards directly to CompoundBodyPart. The mouth requires an IMouth owner, and
 * SelectEatingAnimation casts to that interface. Generic and default animation requests on the
 * mouth are both routed to the eat or no-eat clip, so the mouth never plays anything else through
 * them.
 */
using UnityEngine;
using JalbeVio;

namespace ITowerOfBabel.IG.AI
{
    public class CompoundBodyPartEnemy : CompoundBodyPart
    {
        public CompoundBodyPartEnemy(CompoundBase compound, ICompoundableEnemy compoundable, string compoundName, Vector3 posLocal) : base(compound, compoundable, compoundName, posLocal)
        {
        }

        public CompoundBodyPartEnemy(CompoundBase compound, ICompoundableEnemy compoundable, tk2dBaseSprite sprite, tk2dSpriteAnimator spriteAnimator, Vector3 posLocal, tk2dBaseSprite shadow, tk2dSpriteAnimator shadowAnimator) : base(compound, compoundable, sprite, spriteAnimator, posLocal, shadow, shadowAnimator)
        {
        }

        /// <summary>
        /// Slices are taken from and returned to the same Enemy.SliceFactory, so each created
        /// sprite must go back through DestroyManualSprite.
        /// </summary>
        protected override ManualSprite CreateManualSprite()
        {
            return Enemy.SliceFactory.GetElement();   
        }

        protected override void DestroyManualSprite(ManualSprite sprite)
        {
            Enemy.SliceFactory.ReleaseElement(sprite);
        }
    }
	
	public sealed class CompoundMouth : CompoundBodyPartEnemy
	{
		/// <summary>
		/// Offsets of half of Enemy.ZInterval along Z, on the positive and negative side of the
		/// part's origin.
		/// </summary>
		public static readonly Vector3 c_UnderMouthLocalPos = new Vector3(0.0f, 0.0f,  Enemy.ZInterval * 0.5f);
		public static readonly Vector3 c_TopMouthLocalPos = new Vector3(0.0f, 0.0f,  -Enemy.ZInterval * 0.5f);

		private const string c_MouthSpriteName = "Mouth";

		public CompoundMouth(CompoundBase compound, IMouth compoundable, Vector3 posLocal) : base(compound, compoundable, c_MouthSpriteName, posLocal)
		{
		}

        public CompoundMouth(CompoundBase compound, IMouth compoundable, tk2dBaseSprite sprite, tk2dSpriteAnimator spriteAnimator, Vector3 posLocal, tk2dBaseSprite shadow, tk2dSpriteAnimator shadowAnimator) : base(compound, compoundable, sprite, spriteAnimator, posLocal, shadow, shadowAnimator)
        {
        }

        // Override Animation methods
        protected override void PlayAnimationInternal(float startTime)
        {
			SelectEatingAnimation(startTime);
        }

        protected override void PlayDefaultAnimationInternal(float startTime)
        {
            SelectEatingAnimation(startTime);
        }

        // Other methods
        public void PlayAnimationEat()
        {
            PlayAnimationEat(0.0f);
        }

        public void PlayAnimationEat(float startTime)
        {
            // The clip name is the owner's full runtime type name followed by the suffix, so each
            // owner type needs its own "_Mouth_Eat" and "_Mouth_NoEat" clips.
            PlayAnimation(m_Compundable.GetType() + "_Mouth_Eat", startTime);
        }

        public void PlayAnimationNoEat()
        {
            PlayAnimationNoEat(0.0f);
        }

        public void PlayAnimationNoEat(float startTime)
        {
            PlayAnimation(m_Compundable.GetType() + "_Mouth_NoEat", startTime);
        }

		private void SelectEatingAnimation(float startTime)
		{
			// Matches the IMouth owner that both constructors require.
			IMouth mouth = (IMouth)m_Compundable;
			if (mouth.IsEating)
				PlayAnimationEat(startTime);
			else
				PlayAnimationNoEat(startTime);
		}
	}
}
