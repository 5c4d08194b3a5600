/*
 * A popup base that hides itself on wake, sets its message and position when opened, and closes
 * when a button reports its name. Activate shows or hides the GameObject together with every
 * element in m_Elements, and those elements register or unregister their touches. Subclasses add
 * buttons after base.Awake and route each button's press to HandleButtonPressed. That method hides
 * the popup before calling the stored callback.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using JalbeVio;

public class PopupBase : XKBehaviour
{
	#region Members
	/// <summary>
	/// Initial list capacity only. More elements can still be added.
	/// </summary>
	const short					c_ClickableElementsCountBase = 2;
	const string				c_MessageGOName		= "Message";
	const string				c_BlackBGName		= "BlackBG";
	protected const float		c_TouchedThreshold	= 40f;
	
	tk2dTextMesh					m_MessageTextMesh;
	protected readonly List<IMenuElement>		m_Elements = new List<IMenuElement>(c_ClickableElementsCountBase);
	GameObject						m_BlackBG;
	protected Action<string>		m_OnButtonPressed;
	#endregion

	/// <summary>
	/// GlowColor is virtual, so subclasses choose the tint used here.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();

		BackgroundColor.SetGlowColor (transform, GlowColor);
		m_MessageTextMesh = Finder.FindComponent<tk2dTextMesh> (transform, c_MessageGOName);
		// The black background may be absent, so later code checks for null.
		m_BlackBG = Finder.FindGameObject (transform, c_BlackBGName, false);
		
		Activate (false);
	}
	
	#region Activate methods
	public void Activate (bool b)
	{
		gameObject.SetActive (b);
		
		for (int i = 0; i < m_Elements.Count; i++)
		{
			m_Elements[i].Activate (b);
		}
	}

	public bool IsVisible
	{
		get
		{
			return gameObject.activeSelf;
		}
	}
	#endregion
	
	/// <summary>
	/// The two-argument defaults apply only when the call is bound to this signature.
	/// </summary>
	public virtual void InitializePopup (Vector3 position, string message, Action<string> onPressedBtn = null, bool blackbg = true)
	{
		m_MessageTextMesh.SetupTk2dTextMesh (message);
		InitializePopup (position, onPressedBtn, blackbg);
	}
	
	protected void InitializePopup (Vector3 position, Action<string> onPressedBtn, bool blackbg)
	{
		transform.position = position;
		m_OnButtonPressed = onPressedBtn;
		if (m_BlackBG != null)
		{
			m_BlackBG.SetActive (blackbg);
		}

		// Activation happens only when the popup is hidden, so reopening an already visible popup
		// just moves it and swaps the callback.
		if (!gameObject.activeSelf)
		{
			Activate (true);
		}
	}
	
	protected tk2dTextMesh MessageTextMesh
	{
		get
		{
			return m_MessageTextMesh;
		}
	}

	protected virtual Color GlowColor
	{
		get
		{
			return Constants.INTERFACE_GLOW_COLOR_BASE;
		}
	}
	
	/// <summary>
	/// Hiding first means a callback that reopens the popup finds it inactive and activates it
	/// again. In the reverse order the reopened popup would be hidden straight away.
	/// </summary>
	protected void HandleButtonPressed (string btnName)
	{
		Activate (false);
		if (m_OnButtonPressed != null)
		{
			m_OnButtonPressed (btnName);
		}
	}
}
