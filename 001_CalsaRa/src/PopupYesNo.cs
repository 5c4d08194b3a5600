/*
 * A popup with "Yes" and "No" text buttons. Each closes the popup and passes its own name to the
 * stored callback. Both use the shared 40 threshold, which MenuElement squares.
 */
using UnityEngine;

using JalbeVio;

public class PopupYesNo : PopupBase
{
	#region Members
	public			const string	c_YesGOName					= "Yes";
	public			const string	c_NoGOName					= "No";
	#endregion

	protected override void Awake ()
	{
		base.Awake ();

		tk2dTextMesh yes = Finder.FindComponent<tk2dTextMesh> (transform, c_YesGOName);
		m_Elements.Add (new MenuElement<VisualMenuElementText>(OnButtonYesPressed, new VisualMenuElementText(yes), c_TouchedThreshold));
		
		tk2dTextMesh no = Finder.FindComponent<tk2dTextMesh> (transform, c_NoGOName);
		m_Elements.Add (new MenuElement<VisualMenuElementText>(OnButtonNoPressed, new VisualMenuElementText(no), c_TouchedThreshold));
	}
	
	#region Callbacks
	void OnButtonYesPressed ()
	{
		HandleButtonPressed (c_YesGOName);
	}
	
	void OnButtonNoPressed ()
	{
		HandleButtonPressed (c_NoGOName);
	}
	#endregion
}
