/*
 * The innermost compound, with no inner compound. Its Slice cuts the sprite directly and creates
 * the two pieces that outer body parts attach theirs to.
 */
using UnityEngine;

using JalbeVio;

public class CompoundRoot : CompoundBase
{
	public CompoundRoot(ICompoundable compoundable) : base(compoundable)
	{

	}

	public CompoundRoot(ICompoundable compoundable, tk2dBaseSprite sprite, tk2dSpriteAnimator spriteAnimator, tk2dBaseSprite shadow, tk2dSpriteAnimator shadowAnimator) : base(compoundable, sprite, spriteAnimator, shadow, shadowAnimator)
	{

	}

	public override bool Slice(Vector2 p1, Vector2 p2, out ManualSprite slice1, out ManualSprite slice2, out bool slice1IsAtLeft, out Vector3 slicePointSum, out int slicePointCount)
	{
		// The as-cast yields null for any other tk2dBaseSprite subclass.
		tk2dSprite sprite = m_Sprite as tk2dSprite;
		Vector3[] verticesA, verticesB;
		Vector2[] uvsA, uvsB;
		int[] indicesA, indicesB;
		bool result = tk2dExtension.ComputeSliceVertices(sprite, p1, p2, out slicePointSum, out slice1IsAtLeft, out verticesA, out verticesB, out uvsA, out uvsB, out indicesA, out indicesB);

		// Two points per real cut, none when the line misses.
		slicePointCount = result ? 2 : 0;
		// Both pieces are created even without a cut, so callers get slice roots to parent to
		// unless CreateManualSprite returns null.
		m_FirstSlice = slice1 = CreateSlice(sprite, verticesA, uvsA, indicesA);
		m_SecondSlice = slice2 = CreateSlice(sprite, verticesB, uvsB, indicesB);

		if(m_FirstSlice != null && m_SecondSlice != null)
		{
			m_FirstSlice.name += "_slice1";
			m_SecondSlice.name += "_slice2";

			if(m_Shadow != null)
			{
				tk2dSprite shadowSprite = m_Shadow as tk2dSprite;
				m_FirstSliceShadow = CreateSlice(shadowSprite, verticesA, uvsA, indicesA);
				if(m_FirstSliceShadow != null)
				{
					m_FirstSliceShadow.transform.parent = m_FirstSlice.transform;
				}
				// The second shadow piece is made only for a real cut.
				if(result)
				{
					m_SecondSliceShadow = CreateSlice(shadowSprite, verticesB, uvsB, indicesB);
					if(m_SecondSliceShadow != null)
					{
						m_SecondSliceShadow.transform.parent = m_SecondSlice.transform;
					}
				}
			}
		}
		
		return result;
	}
}
