/*
 * Stands in for another ITouchable at a second fixed position, so one element can be hit from
 * several spots. Name, threshold, priority, sleeping state, callbacks and ownership checks are
 * forwarded to the wrapped element. Touch position, velocity, finger and touched flags belong to
 * the clone itself.
 */
using UnityEngine;
using JalbeVio;

public class CloneTouchable : XKObject, ITouchable
{
	#region ITouchable
	readonly ITouchable m_Touchable;

	readonly Vector3 m_Position;
	public Vector3 TouchableCenter { get { return m_Position; } }

	public Vector3 TouchPos { get; set; }
	public Vector3 Velocity { get; set; }

	public string TouchableName { get { return m_Touchable.TouchableName; } }
	public float TouchedThreshold { get { return m_Touchable.TouchedThreshold; }}

	public bool IsTouched { get; set; }

	public bool HasTouchMoved { get; set; }
	public int FingerId { get; set; }

	public int Priority
	{
		get { return m_Touchable.Priority; }
		// Writes are discarded, so the priority TouchManager assigns at registration has no effect
		// here. Reads always come from the wrapped element.
		set { }
	}

	public bool IsTouchable { get; set; }

	public bool IsSleeping
	{
		get { return m_Touchable.IsSleeping; }
		set { }
	}

  public bool BeganTouchOutsideEnabled { get { return m_Touchable.BeganTouchOutsideEnabled; } }

	public void OnBeganTouch()
	{
		m_Touchable.OnBeganTouch();
	}
	public void OnReleaseTouch()
	{
		m_Touchable.OnReleaseTouch();
	}
	public void OnTapped()
	{
		m_Touchable.OnTapped();
	}
	public bool IsMine(ITouchable touchable)
	{
		return m_Touchable.IsMine(touchable);
	}
	#endregion

	// ======================================================================
	#region Constructors
	public CloneTouchable(ITouchable touchable, Vector3 pos)
	{
		m_Touchable = touchable;
		m_Position = pos;
	}
	#endregion
}
