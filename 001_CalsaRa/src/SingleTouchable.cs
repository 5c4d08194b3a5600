/*
 * A touchable tied to a Transform: its center follows the transform's current position on every
 * read, and its name is the object's name. It runs an optional press action when tapped and
 * otherwise behaves like DefaultTouchable.
 */
using System;
using Object = UnityEngine.Object;
using UnityEngine;
using JalbeVio;

public class SingleTouchable : XKObject, ITouchable
{
	#region Constructors
	public SingleTouchable(Transform trans, float touchedThreshold)
		: this(trans, touchedThreshold, null)
	{
	}
	public SingleTouchable(Transform trans, float touchedThreshold, Action onPressAction)
	{
		m_Transform = trans;
		UnityEngineExtensions.IsValid(m_Transform, "TouchableBase.Transform");
		// Kept as given, unlike DefaultTouchable, yet TouchManager compares it with a squared
		// distance, so a hit radius r needs r*r here.
		m_TouchedThreshold = touchedThreshold;
		m_OnPressAction = onPressAction;
	}
	#endregion

	public void RegisterAsTouchable(bool b)
	{
		// IsTouchable is maintained by TouchManager; a call matching the current state does
		// nothing.
		if(IsTouchable == b) return;

		if(b) MonoBehaviourPersistantSingleton<TouchManager>.Instance.RegisterTouchable(this);
		else MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(this);
	}

	#region ITouchable
	readonly Transform m_Transform;
	public Vector3 TouchableCenter { get { return m_Transform.position; } }

	public Vector3 TouchPos { get; set; }
	public Vector3 Velocity { get; set; }

	public string TouchableName { get { return m_Transform.name; } }

	readonly float m_TouchedThreshold;
	public float TouchedThreshold { get { return m_TouchedThreshold; } }

	public bool IsTouched { get; set; }

	public bool HasTouchMoved { get; set; }
	public int FingerId { get; set; }
	public int Priority { get; set; }
	
	public bool IsTouchable { get; set; }
	public bool IsSleeping { get; set; }

  public bool BeganTouchOutsideEnabled { get { return true; } }

	readonly Action m_OnPressAction;

	public void OnBeganTouch()
	{
	}
	public void OnReleaseTouch()
	{
	}
	public void OnTapped()
	{
		if(m_OnPressAction != null) m_OnPressAction();
	}
	public bool IsMine(ITouchable touchable)
	{
		return (touchable as SingleTouchable) == this;
	}
	#endregion
}
