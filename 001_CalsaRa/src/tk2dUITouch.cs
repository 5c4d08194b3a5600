/*
 * A touch record filled either by copying a Unity Touch or from raw values, so mouse and finger
 * input share one type. MOUSE_POINTER_FINGER_ID is the finger id reserved for the mouse pointer.
 */
using UnityEngine;

/// <summary>
/// Platform independent touch struct
/// </summary>
public struct tk2dUITouch
{
	// Finger Id identifying mouse
    public const int MOUSE_POINTER_FINGER_ID = 9999;
	
	/// <summary>
	/// Chaining to this() is required because a struct constructor must initialise every
	/// auto-property's backing field before any setter may be called.
	/// </summary>
	public tk2dUITouch(TouchPhase _phase, int _fingerId, Vector2 _position, Vector2 _deltaPosition, float _deltaTime) : this()
	{
		phase = _phase;
		fingerId = _fingerId;
		position = _position;
		deltaPosition = _deltaPosition;
		deltaTime = _deltaTime;
	}
	
	public tk2dUITouch(Touch touch) : this()
	{
		phase = touch.phase;
		fingerId = touch.fingerId;
		position = touch.position;
		deltaPosition = touch.deltaPosition;
		deltaTime = touch.deltaTime;
	}

	public TouchPhase phase { get; private set; }
	public int fingerId { get; private set; }
	public Vector2 position { get; private set; }
	public Vector2 deltaPosition { get; private set; }
	public float deltaTime { get; private set; }
	
	public override string ToString ()
	{
		return phase.ToString()+","+fingerId+","+position+","+deltaPosition+","+deltaTime;
	}
}
