/*
 * A vertical strip: half the width becomes the hit radius, and clones one radius apart cover the
 * height.
 */
using System;
using UnityEngine;
using JalbeVio;

public class ColumnTouchable : RectTouchable
{
	#region Constructors
	public ColumnTouchable(string name, Vector3 pos, float width, float height, Action onPressAction)
		: base (name, pos, width * .5f, onPressAction)
	{
		m_Touchables = TouchManager.CreateColumnTouchables(this, height);
	}
	#endregion
}
