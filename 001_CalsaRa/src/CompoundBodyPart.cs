/*
 * A non-root body part that places its sprite and shadow at a local offset. When sliced, it first
 * slices the inner compound and then cuts its own sprite, hanging each piece under the matching
 * root piece.
 */
using UnityEngine;

using JalbeVio;

public class CompoundBodyPart : CompoundBase
{
	public CompoundBodyPart(CompoundBase compound, ICompoundable compoundable, string compoundName, Vector3 posLocal) : base(compound, compoundable, compoundName)
	{
		PrepareCompound(posLocal);
	}

	public CompoundBodyPart(CompoundBase compound, ICompoundable compoundable, tk2dBaseSprite sprite, tk2dSpriteAnimator spriteAnimator, Vector3 posLocal, tk2dBaseSprite shadow, tk2dSpriteAnimator shadowAnimator) : base(compound, compoundable, sprite, spriteAnimator, shadow, shadowAnimator)
	{
		PrepareCompound(posLocal);
	}

	/// <summary>
	/// The shadow gets the same local position so it starts aligned; ApplyShadowValues moves it
	/// later.
	/// </summary>
	private void PrepareCompound(Vector3 posLocal)
	{
		m_Sprite.transform.localPosition = posLocal;
		if(m_Shadow != null)
		{
			m_Shadow.transform.localPosition = posLocal;
		}
	}
	
	public override bool Slice(Vector2 p1, Vector2 p2, out ManualSprite slice1, out ManualSprite slice2, out bool slice1IsAtLeft, out Vector3 slicePointSum, out int slicePointCount)
	{
		// Needs a non-null inner compound, whose outputs supply the two root pieces that this
		// part's pieces are parented to.
		bool result = m_InternalCompound.Slice(p1, p2, out slice1, out slice2, out slice1IsAtLeft, out slicePointSum, out slicePointCount);

		bool slice1A;
		Vector3[] verticesA, verticesB;
		Vector2[] uvsA, uvsB;
		int[] indicesA, indicesB;

		Vector3 pointPosition;
		bool toConn = tk2dExtension.ComputeSliceVertices(m_Sprite, p1, p2, out pointPosition, out slice1A, out verticesA, out verticesB, out uvsA, out uvsB, out indicesA, out indicesB);
		
		m_FirstSlice = CreateSlice(m_Sprite, verticesA, uvsA, indicesA);
		Transform t = m_FirstSlice.transform;
		// Piece A goes under slice1 when it lies on the same side as slice1, otherwise under
		// slice2.
		t.parent = slice1IsAtLeft == slice1A ? slice1.transform : slice2.transform;
		if(m_Shadow != null)
		{
			m_FirstSliceShadow = CreateSlice(m_Shadow, verticesA, uvsA, indicesA);
			m_FirstSliceShadow.transform.parent = t;
		}

		// Only when the line crosses this part is there a second piece. Its point is added to the
		// sum and the count grows by 2, matching the root's count for its own cut.
		if(toConn)
		{
			slicePointSum = slicePointSum + pointPosition;
			slicePointCount = slicePointCount + 2;
			m_SecondSlice = CreateSlice(m_Sprite, verticesB, uvsB, indicesB);
			Transform t2 = m_SecondSlice.transform;
			t2.parent = slice1IsAtLeft == slice1A ? slice2.transform : slice1.transform;
			if(m_Shadow != null)
			{
				m_SecondSliceShadow = CreateSlice(m_Shadow, verticesB, uvsB, indicesB);
				m_SecondSliceShadow.transform.parent = t2;
			}
		}

		// True if the cut touched any part in the chain.
		return result || toConn;
	}
}
