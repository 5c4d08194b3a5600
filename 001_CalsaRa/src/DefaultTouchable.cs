/*
 * A touchable with a fixed center and a circular hit area that runs its press action when tapped;
 * its begin and release callbacks do nothing. Registration goes through the persistent
 * TouchManager, which sets IsTouchable, Priority and the sleeping state.
 */
using System;
using UnityEngine;
using JalbeVio;

/// <summary>
/// Basic and most common touchable.
/// </summary>
public class DefaultTouchable : XKObject, ITouchable
{
	#region Constructors
	public DefaultTouchable(string name, Vector3 pos, float treshold, Action onPressAction)
	{
		m_Name = name;
		m_Position = pos;
		// Stored squared because TouchManager compares it with squared distances; a threshold of
		// 10 is kept as 100.
		m_Threshold = treshold * treshold;
		m_OnPressAction = onPressAction;
	}
	#endregion

	public virtual void RegisterAsTouchable(bool b)
	{
		// TouchManager maintains IsTouchable, so a call matching the current state does nothing.
		if(IsTouchable == b) return;

		if(b) MonoBehaviourPersistantSingleton<TouchManager>.Instance.RegisterTouchable(this);
		else  MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(this);
	}

	#region ITouchable
	readonly string m_Name;
	public string TouchableName { get { return m_Name; } }

	readonly Vector3 m_Position;
	public Vector3 TouchableCenter { get { return m_Position; }}

	public Vector3 TouchPos { get; set; }
	public Vector3 Velocity { get; set; }

	readonly float m_Threshold;
	public float TouchedThreshold { get { return m_Threshold; } }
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

	public virtual bool IsMine(ITouchable touchable)
	{
		// Matches only this instance; an argument of another type casts to null and does not
		// match.
		return (touchable as DefaultTouchable) == this;
	}
	#endregion
}
