/*
 * A tooltip renderer with a horizontal and a vertical sliced-sprite arrow under the root. The
 * width of each arrow at construction is kept as its base size. Activation stretches each arrow to
 * the requested length plus that base, then defers to the base renderer. Both arrows join and
 * leave the highlighter together with the base renderer's parts.
 */
using UnityEngine;

using JalbeVio;

public sealed class ToolTipRenderer2Arrows : ToolTipRenderer
{
	readonly tk2dSlicedSprite m_ArrowH;
	readonly tk2dSlicedSprite m_ArrowV;
	readonly float m_ArrowHBaseSize;
	readonly float m_ArrowVBaseSize;
	
	public ToolTipRenderer2Arrows (string name, GameObject root, bool finger)
		: base (
			name,
			root,
			finger)
	{
		m_ArrowH = Finder.FindComponent<tk2dSlicedSprite> (root, "ArrowH");
		// The base size is recorded only when the lookup passes IsValid. Otherwise it keeps the
		// default 0.
		if (m_ArrowH.IsValid (string.Format ("{0} {1}/ArrowH.tk2dSlicedSprite", name, root.name), root))
		{
			m_ArrowHBaseSize = m_ArrowH.dimensions.x;
		}
		
		// Arrow V
		m_ArrowV = Finder.FindComponent<tk2dSlicedSprite> (root, "ArrowV");
		if (m_ArrowV.IsValid (string.Format ("{0} {1}/ArrowV.tk2dSlicedSprite", name, root.name), root))
		{
			m_ArrowVBaseSize = m_ArrowV.dimensions.x;
		}
	}

	public override void AddToHighlighter (Highlighter highlighter)
	{
		base.AddToHighlighter (highlighter);
		highlighter.Add (m_ArrowH);
		highlighter.Add (m_ArrowV);
	}
	
	public override void RemoveFromHighlighter (Highlighter highlighter)
	{
		base.RemoveFromHighlighter (highlighter);
		highlighter.Remove (m_ArrowH);
		highlighter.Remove (m_ArrowV);
	}
	
	/// <summary>
	/// A base width of 20 and an arrowHLength of 100 resize ArrowH to 120.
	/// </summary>
	public override string Activate (string text, string animation, float arrowHLength, float arrowVLength)
	{
		m_ArrowH.ResizeSlicedSprite (arrowHLength + m_ArrowHBaseSize);
		m_ArrowV.ResizeSlicedSprite (arrowVLength + m_ArrowVBaseSize);
		return base.Activate (text, animation, arrowHLength, arrowVLength);
	}
}
