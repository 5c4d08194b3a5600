/*
 * Turns a visual menu element into a touch target that changes color while pressed and runs an
 * action when tapped. The constructors store a base color and a pressed color and create extra
 * line touchables from the width. Activate shows or hides the element and then registers or
 * unregisters this object and every clone with the TouchManager singleton. The touch callbacks
 * swap between pressed and base colors, and a tap runs the optional action and plays the menu
 * sound. IsMine lets touch handling treat a clone as this element.
 */
using System;

using UnityEngine;

using JalbeVio;

public class MenuElement<T> : XKObject, IMenuElement, ITouchable where T : class, IVisualMenuElement
{
	readonly Action		m_OnPressedAction;
	protected readonly T m_Element;
	/// <summary>
	/// Holds height squared, not height, and is returned as TouchedThreshold. A height of 40 stores
	/// 1600.
	/// </summary>
	readonly float		m_SquareThreshold;
	protected readonly Color m_ColorPressed;
	/// <summary>
	/// Clones built from the width and registered or unregistered together with this object.
	/// </summary>
	readonly		CloneTouchable[] m_Touchables;

	#region Color
	/// <summary>
	/// Color restored on release. It starts as the element's color at construction and changes only
	/// through ColorBase.
	/// </summary>
	Color		m_ColorBase;
	#endregion

	#region Constructor
	public MenuElement (Action onPressedAction, T element, float radius)
		: this (onPressedAction,
				element,
				radius,
				radius,
			    Constants.COLOR_PRESSED)
	{}

	public MenuElement (Action onPressedAction, T element, float width, float height)
		: this (onPressedAction,
				element,
				width,
				height,
			    Constants.COLOR_PRESSED)
	{}
	
	public MenuElement (Action onPressedAction, T element, float radius, Color colorPressed)
		: this (onPressedAction,
				element,
				radius,
				radius,
			    colorPressed)
	{}

	/// <summary>
	/// Only height feeds the threshold. Width only sizes the line touchables.
	/// </summary>
	public MenuElement (Action onPressedAction, T element, float width, float height, Color colorPressed)
	{
		m_OnPressedAction = onPressedAction;
		m_Element = element;
		m_SquareThreshold = height * height;
		m_ColorBase = element.VisualColor;
		m_ColorPressed = colorPressed;
		m_Touchables = TouchManager.CreateLineTouchables (this,
		                                                  width);
	}
	#endregion

	#region Properties
	public IVisualMenuElement IElement
	{
		get
		{
			return m_Element;
		}
	}

	public T Element
	{
		get
		{
			return m_Element;
		}
	}
	
	/// <summary>
	/// Writes both the live color and the stored base so a later release restores the new color
	/// rather than the old one.
	/// </summary>
	public Color ColorBase
	{
		set
		{
			m_Element.VisualColor = value;
			m_ColorBase = value;
		}
	}
	#endregion

	#region Activation methods
	/// <summary>
	/// Activated must be set before registering, because RegisterTouchable(priority) checks
	/// m_Element.Activated. In the reverse order an activation would not register.
	/// </summary>
	public virtual void Activate (bool b)
	{
		m_Element.Activated = b;
		RegisterTouchable (b);
	}

	public void RegisterTouchable (bool b)
	{
		if (b)
		{
			RegisterTouchable (TouchManager.EPriority.Default);
		}
		else
		{
			UnregisterTouchable ();
		}
	}

	public void RegisterTouchable (TouchManager.EPriority priority)
	{
		// This class only reads IsTouchable and never writes it. The guard stops registration when
		// the element is inactive or IsTouchable is already true.
		if (m_Element.Activated && !IsTouchable)
		{
			TouchManager touchManager = MonoBehaviourPersistantSingleton<TouchManager>.Instance;
			touchManager.RegisterTouchable (this, priority);
			
			for (int i = 0; i < m_Touchables.Length; i++)
			{
				touchManager.RegisterTouchable (m_Touchables[i], priority);
			}
		}
	}

	public void UnregisterTouchable ()
	{
		if (IsTouchable)
		{
			TouchManager touchManager = MonoBehaviourPersistantSingleton<TouchManager>.Instance;
			touchManager.UnregisterTouchable(this);
			
			for (var i = 0; i < m_Touchables.Length; i++)
			{
				touchManager.UnregisterTouchable (m_Touchables [i]);
			}
		}
	}
	#endregion

	#region ITouchable
	public Vector3	TouchableCenter
	{
		get
		{
			return m_Element.TouchableCenter;
		}
	}
	public Vector3	TouchPos		{ get; set; }

	public Vector3	Velocity		{ get; set; }

	public string	TouchableName
	{
		get
		{
			return m_Element.Name;
		}
	}
	public float	TouchedThreshold
	{
		get
		{
			return m_SquareThreshold;
		}
	}
	public bool		IsTouched		{ get; set; }

	public bool		HasTouchMoved	{ get; set; }

	public int		FingerId		{ get; set; }

	public int		Priority		{ get; set; }

	public bool		IsTouchable		{ get; set; }

	public bool		IsSleeping		{ get; set; }

	public bool		BeganTouchOutsideEnabled
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// The pressed color is shown until OnReleaseTouch puts back m_ColorBase.
	/// </summary>
	public virtual void OnBeganTouch ()
	{
		m_Element.VisualColor = m_ColorPressed;
	}

	public virtual void OnReleaseTouch ()
	{
		m_Element.VisualColor = m_ColorBase;
	}

	/// <summary>
	/// A null action is skipped, but the sound still plays on every tap.
	/// </summary>
	public virtual void OnTapped ()
	{
		if (m_OnPressedAction != null)
		{
			m_OnPressedAction ();
		}
		
		MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound (SoundConfig.EMenuSound.Bip);
	}
	#endregion

	/// <summary>
	/// True for this object itself or for any of its clone touchables. Any other touchable gives
	/// false.
	/// </summary>
	public bool IsMine (ITouchable touchable)
	{
		if (touchable as MenuElement<T> == this)
		{
			return true;
		}

		var touch = touchable as CloneTouchable;
		if (touch == null)
		{
			return false;
		}
		
		for (var i = 0; i < m_Touchables.Length; i++)
		{
			if (m_Touchables[i] == touch)
			{
				return true;
			}
		}

		return false;
	}
}
