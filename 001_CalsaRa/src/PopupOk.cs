/*
 * A popup with a single OK text button that closes it and reports "Ok" to the callback. It uses
 * the menu glow color instead of the base one.
 */
using UnityEngine;

using JalbeVio;

public sealed class PopupOk : PopupBase
{
	#region Members
	const string	c_OkGOName					= "Ok";
	#endregion

	protected override void Awake ()
	{
		base.Awake ();
		
		// The button is created after base.Awake, so the base Activate(false) there does not reach
		// it.
		tk2dTextMesh okMesh = Finder.FindComponent<tk2dTextMesh> (transform, c_OkGOName);
		m_Elements.Add (new MenuElement<VisualMenuElementText>(OnButtonOkPressed, new VisualMenuElementText(okMesh), c_TouchedThreshold));
	}
	
	protected override Color GlowColor
	{
		get
		{
			return Constants.INTERFACE_GLOW_COLOR_MENU;
		}
	}
	
	#region Callbacks
	void OnButtonOkPressed ()
	{
		HandleButtonPressed (c_OkGOName);
	}
	#endregion
}
