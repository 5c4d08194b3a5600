/*
 * A shared base for unlockable menu buttons. It keeps the current unlockable element and the
 * unlocked and locked colors. Constructors pass a null tap action to MenuElement and use the
 * threshold as both width and height. Subclasses may replace m_UnlockableElement later, which is
 * why it is not readonly.
 */
using UnityEngine;

using JalbeVio;

public abstract class MenuUnlockableElementBase<T> : MenuElement<T>, IMenuUnlockableElement where T : class, IVisualMenuElement
{
    protected IUnlockableElement m_UnlockableElement;
	protected readonly Color				m_ColorUnlocked;
	protected readonly Color				m_ColorLocked;
	
	protected MenuUnlockableElementBase (T element,
	                                     float touchedThreshold,
	                                     IUnlockableElement unlockableElement)
		: this (element,
		        touchedThreshold,
		        unlockableElement,
				Constants.COLOR_PRESSED,
				Constants.COLOR_UNLOCKED,
				Constants.COLOR_LOCKED)
	{}

	protected MenuUnlockableElementBase (T element,
	                                     float touchedThreshold,
	                                     IUnlockableElement unlockableElement,
					                     Color colorPressed,
					                     Color colorUnlocked,
					                     Color colorLocked)
		: base (null,
				element,
				touchedThreshold,
				touchedThreshold,
				colorPressed)
	{
        m_UnlockableElement = unlockableElement;
		m_ColorUnlocked = colorUnlocked;
		m_ColorLocked = colorLocked;
		// Replaces the color that MenuElement read from the element, so every unlockable button
		// starts with the unlocked color.
		ColorBase = colorUnlocked;
	}

    public IUnlockableElement UnlockedElement
    {
        get
        {
            return m_UnlockableElement;
        }
    }
}
