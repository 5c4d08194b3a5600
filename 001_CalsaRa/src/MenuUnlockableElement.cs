/*
 * A menu button for an unlockable element. Tapping hands the element to a callback, and the color
 * shows whether the element is unlocked, can be unlocked, or neither. Only unlocked or unlockable
 * elements show the pressed color on touch. The color is recomputed only when the button is
 * activated.
 */
using System;

using UnityEngine;

using JalbeVio;

public class MenuUnlockableElement<T> : MenuUnlockableElementBase<T> where T : class, IVisualMenuElement
{
	readonly Action<IUnlockableElement>		m_UnlockableEvent;
	
	public MenuUnlockableElement (Action<IUnlockableElement> onPressedAction,
                                  T element,
                                  float touchedThreshold,
	                              IUnlockableElement unlockableElement)
		: this (onPressedAction,
		        element,
		        touchedThreshold,
		        unlockableElement,
				Constants.COLOR_PRESSED,
				Constants.COLOR_UNLOCKED,
				Constants.COLOR_LOCKED)
	{}
	
	public MenuUnlockableElement (Action<IUnlockableElement> onPressedAction,
	                              T element,
	                              float touchedThreshold,
	                              IUnlockableElement unlockableElement,
					              Color colorPressed,
					              Color colorUnlocked,
					              Color colorLocked)
		: base (element,
		        touchedThreshold,
		        unlockableElement,
				colorPressed,
				colorUnlocked,
				colorLocked)
	{
		m_UnlockableEvent = onPressedAction;
		m_UnlockableElement = unlockableElement;
	}
	
	#region Touch
	/// <summary>
	/// A locked element that cannot be unlocked gets no pressed feedback, but a tap still reaches
	/// OnTapped.
	/// </summary>
	public override void OnBeganTouch ()
	{
		if (m_UnlockableElement.IsUnlocked ||
		    m_UnlockableElement.IsUnlockable())
		{
			base.OnBeganTouch ();
		}
	}

	/// <summary>
	/// Does not call base.OnTapped, so no menu sound plays.
	/// </summary>
	public override void OnTapped ()
	{
		m_UnlockableEvent (m_UnlockableElement);
	}
	#endregion
	
	/// <summary>
	/// On deactivation this returns early, so the color stays as it was until the next activation.
	/// </summary>
	public override void Activate(bool b)
	{
		base.Activate (b);

		if (!b)
		{
			return;
		}

		UpdateColor ();
	}

	/// <summary>
	/// An unlocked element keeps the pressed color as its base, an unlockable one gets the unlocked
	/// color, and any other gets the locked color.
	/// </summary>
	protected virtual void UpdateColor ()
	{
		if (m_UnlockableElement.IsUnlocked)
		{
			ColorBase = m_ColorPressed;
		}
		else if (m_UnlockableElement.IsUnlockable () )
		{
			ColorBase = m_ColorUnlocked;
		}
		else
		{
			ColorBase = m_ColorLocked;
		}
	}
}
