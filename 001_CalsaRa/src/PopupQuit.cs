/*
 * A yes/no popup with an extra help sprite button that reports "HelpButton". It also has a
 * shortcut that opens it at screen center without the black background.
 */
using System;

using UnityEngine;

using JalbeVio;

public sealed class PopupQuit : PopupYesNo
{
	#region Members
	public			const string	c_HelpName	= "HelpButton";
	#endregion

	protected override void Awake ()
	{
		base.Awake ();

		tk2dBaseSprite help = Finder.FindComponent<tk2dBaseSprite> (transform, c_HelpName);
		m_Elements.Add (new MenuElement<VisualMenuElementSprite>(OnButtonHelpPressed, new VisualMenuElementSprite(help), c_TouchedThreshold));
	}
	
	public void InitializePopup (Action<string> onPressedBtn)
	{
		Vector3 pos = Constants.SCREEN_MIDDLE;
		// Only the depth is changed, to 3. The x and y stay at screen center.
		pos.z = 3f;
		InitializePopup (pos, onPressedBtn, false);
	}
	
	#region Callbacks
	void OnButtonHelpPressed ()
	{
		HandleButtonPressed (c_HelpName);
	}
	#endregion
}
