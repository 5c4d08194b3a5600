/*
 * Base for strip-shaped touchables made of a central element plus clones supplied by the subclass
 * constructor. Registering, unregistering and ownership checks cover the clones as well.
 */
using System;
using UnityEngine;
using JalbeVio;

public abstract class RectTouchable : DefaultTouchable
{
	#region Constructors
	public RectTouchable(string name, Vector3 pos, float threshold, Action onPressAction)
		: base (name, pos, threshold, onPressAction)
	{
	}
	#endregion

	/// <summary>
	/// Set by the subclass constructor after the base constructor has fixed the center and
	/// threshold; it must be non-null before registration or IsMine runs.
	/// </summary>
	protected CloneTouchable[] m_Touchables;

	public override void RegisterAsTouchable(bool b)
	{
		base.RegisterAsTouchable(b);
		TouchManager touchMgr = MonoBehaviourPersistantSingleton<TouchManager>.Instance;
		if (b)
		{
			for (int j = 0; j < m_Touchables.Length; j++)
			{
				touchMgr.RegisterTouchable(m_Touchables[j]);
			}
		}
		else
		{
			for (int j = 0; j < m_Touchables.Length; j++)
			{
				touchMgr.UnregisterTouchable(m_Touchables[j]);
			}
		}
	}

	public override bool IsMine(ITouchable touchable)
	{
		// A release over the center or over any clone counts as landing on this element.
		if(base.IsMine(touchable)) return true;

		CloneTouchable cloneTouchable = touchable as CloneTouchable;

		if(cloneTouchable == null) return false;
		else
		{
			for(int j = 0; j < m_Touchables.Length; j++)
			{
				if(m_Touchables[j] == cloneTouchable) return true;
			}
		}
		return false;
	}
}
