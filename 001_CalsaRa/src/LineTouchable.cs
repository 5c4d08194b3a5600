/*
 * A horizontal strip: half the height becomes the hit radius, and clones one radius apart cover
 * the width.
 */
using System;
using UnityEngine;
using JalbeVio;

public class LineTouchable : RectTouchable
{
	#region Constructors
	public LineTouchable(string name, Vector3 pos, float width, float height, Action onPressAction)
		: base (name, pos, height * .5f, onPressAction)
	{
		m_Touchables = TouchManager.CreateLineTouchables(this, width);
	}
	#endregion
}
