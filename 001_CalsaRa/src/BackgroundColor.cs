/*
 * Tints the "BG" and "Highlight" child sprites of an object with the base interface glow color.
 * Any other code can apply another color through the static SetGlowColor.
 */
using UnityEngine;

using JalbeVio;

public class BackgroundColor : XKBehaviour
{
	public const string	c_BGName		= "BG";
	public const string	c_HighlightName	= "Highlight";

	/// <summary>
	/// Applies the color once when the object wakes, then removes only this component and leaves
	/// the GameObject and its sprites in place.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();
		SetGlowColor (transform, Constants.INTERFACE_GLOW_COLOR_BASE);
		
		Destroy (this);
	}
	
	/// <summary>
	/// Looks up each child sprite by name under root and sets its color only when IsValid passes,
	/// so either sprite can be absent.
	/// </summary>
	public static void SetGlowColor (Transform root, Color color)
	{
		tk2dBaseSprite bg = Finder.FindComponent<tk2dBaseSprite> (root, c_BGName);
		if (bg.IsValid (c_BGName))
		{
			bg.color = color;
		}
		
		tk2dBaseSprite highlight = Finder.FindComponent<tk2dBaseSprite> (root, c_HighlightName);
		if (highlight.IsValid(c_HighlightName))
		{
			highlight.color = color;
		}
	}
}
