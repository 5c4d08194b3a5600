// Stand-in for Unity's engine: the host's side of input (what a player's fingers, keys and GPS would give), and the frame hooks the player loop calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class HostInput
	{
		// One text drawn by an IMGUI control in the last OnGUI pass, with its rectangle in screen pixels (top-left origin).
		public struct DrawnText
		{
			public string Kind;
			public string Text;
			public Rect Rect;
			public bool Enabled;

			public override string ToString()
			{
				return string.Format("{0} \"{1}\" at ({2:0},{3:0},{4:0},{5:0}){6}", Kind, Text, Rect.x, Rect.y, Rect.width, Rect.height, Enabled ? "" : " (disabled)");
			}
		}

		// What one frame of the host's input holds.
		private sealed class FrameInput
		{
			public bool Pointer;
			public TouchPhase Phase;
			public Vector2 Position;
			public KeyCode Key = KeyCode.None;
			public bool KeyRelease;
		}

		internal const int c_MouseButtons = 3;
		private const int c_DragMoveFrames = 4;
		// How many OnGUI passes a press or a typed text waits for its control before it is dropped.
		private const int c_GUIPendingPasses = 60;

		private static readonly Queue<FrameInput> s_Pending = new Queue<FrameInput>();

		internal static Vector3 s_MousePosition;
		internal static readonly bool[] s_MouseHeld = new bool[c_MouseButtons];
		internal static readonly bool[] s_MouseDown = new bool[c_MouseButtons];
		internal static readonly bool[] s_MouseUp = new bool[c_MouseButtons];
		internal static readonly List<Touch> s_Touches = new List<Touch>();
		internal static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
		private static Vector2 s_LastTouchPosition;
		private static bool s_TouchHeld;

		// IMGUI requests waiting for the next OnGUI pass.
		internal static string s_PressLabel;
		internal static int s_PressPasses;
		internal static string s_TypeText;
		internal static int s_TypePasses;

		private static List<DrawnText> s_DrawingTexts = new List<DrawnText>();
		private static List<DrawnText> s_LastTexts = new List<DrawnText>();

		public static bool HasLocation { get; private set; }
		internal static LocationInfo Location;

		public static Vector3 Acceleration { get; set; }
		public static DeviceOrientation DeviceOrientation { get; set; } = DeviceOrientation.Unknown;

		// The IMGUI texts of the last OnGUI pass (for the host's "screen" command).
		public static IList<DrawnText> LastGUITexts { get { return s_LastTexts.AsReadOnly(); } }

		// True while some host input is still waiting for its frames.
		public static bool Busy { get { return s_Pending.Count > 0; } }

		//	HOST COMMANDS ---------------------------------------------------------------------

		// A touch and a left mouse click at screen pixels (origin bottom-left): began/down this frame, ended/up the next.
		public static void Tap(float x, float y)
		{
			Vector2 p = new Vector2(x, y);
			s_Pending.Enqueue(new FrameInput { Pointer = true, Phase = TouchPhase.Began, Position = p });
			s_Pending.Enqueue(new FrameInput { Pointer = true, Phase = TouchPhase.Ended, Position = p });
		}

		// A touch (and left mouse drag) from (x1,y1) to (x2,y2): began, moved over a few frames, ended.
		public static void Drag(float x1, float y1, float x2, float y2)
		{
			s_Pending.Enqueue(new FrameInput { Pointer = true, Phase = TouchPhase.Began, Position = new Vector2(x1, y1) });
			for (int i = 1; i <= c_DragMoveFrames; i++)
			{
				float t = (float)i / c_DragMoveFrames;
				Vector2 p = new Vector2(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t);
				s_Pending.Enqueue(new FrameInput { Pointer = true, Phase = TouchPhase.Moved, Position = p });
			}
			s_Pending.Enqueue(new FrameInput { Pointer = true, Phase = TouchPhase.Ended, Position = new Vector2(x2, y2) });
		}

		// A key down for one frame (up the next).
		public static void Key(KeyCode k)
		{
			s_Pending.Enqueue(new FrameInput { Key = k });
			s_Pending.Enqueue(new FrameInput { Key = k, KeyRelease = true });
		}

		// In the next OnGUI pass, the enabled IMGUI control whose text is this label reports a press.
		public static void Press(string label)
		{
			s_PressLabel = label;
			s_PressPasses = 0;
		}

		// Text for the focused IMGUI text field (else the next text field drawn): it becomes the field's content.
		public static void Type(string text)
		{
			s_TypeText = text ?? string.Empty;
			s_TypePasses = 0;
		}

		// Runs the location service at this position; without it the device has no GPS.
		public static void SetLocation(double latitude, double longitude)
		{
			HasLocation = true;
			LocationInfo info = new LocationInfo();
			info.latitude = (float)latitude;
			info.longitude = (float)longitude;
			info.horizontalAccuracy = 10f;
			info.verticalAccuracy = 10f;
			info.timestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			Location = info;
		}

		// Forgets everything the host fed (a new run).
		public static void Reset()
		{
			s_Pending.Clear();
			s_MousePosition = new Vector3(0f, 0f, 0f);
			ClearFrame();
			Array.Clear(s_MouseHeld, 0, c_MouseButtons);
			s_KeysHeld.Clear();
			s_TouchHeld = false;
			s_PressLabel = null;
			s_TypeText = null;
			HasLocation = false;
			Location = new LocationInfo();
			s_DrawingTexts.Clear();
			s_LastTexts.Clear();
			GUI.ResetState();
		}

		//	FRAME HOOKS (called by the player loop) -------------------------------------------

		// Before the frame's scripts: applies the next frame of host input.
		public static void BeginFrame()
		{
			ClearFrame();
			if (s_Pending.Count > 0)
				Apply(s_Pending.Dequeue());
			else if (s_TouchHeld)
				AddTouch(TouchPhase.Stationary, s_LastTouchPosition);
			Input.location.Tick();
		}

		// Before the OnGUI calls of the frame.
		public static void BeginGUI()
		{
			s_DrawingTexts = new List<DrawnText>();
			GUI.BeginPass();
		}

		// After the OnGUI calls of the frame.
		public static void EndGUI()
		{
			GUI.EndPass();
			s_LastTexts = s_DrawingTexts;
			if (s_PressLabel != null && ++s_PressPasses >= c_GUIPendingPasses)
				s_PressLabel = null;
			if (s_TypeText != null && ++s_TypePasses >= c_GUIPendingPasses)
				s_TypeText = null;
		}

		// After the frame.
		public static void EndFrame()
		{
		}

		//	INTERNALS -------------------------------------------------------------------------

		internal static void RecordText(string kind, string text, Rect screenRect, bool enabled)
		{
			if (string.IsNullOrEmpty(text))
				return;
			s_DrawingTexts.Add(new DrawnText { Kind = kind, Text = text, Rect = screenRect, Enabled = enabled });
		}

		private static void ClearFrame()
		{
			Array.Clear(s_MouseDown, 0, c_MouseButtons);
			Array.Clear(s_MouseUp, 0, c_MouseButtons);
			s_KeysDown.Clear();
			s_KeysUp.Clear();
			s_Touches.Clear();
		}

		private static void Apply(FrameInput input)
		{
			if (input.Pointer)
			{
				s_MousePosition = new Vector3(input.Position.x, input.Position.y, 0f);
				switch (input.Phase)
				{
					case TouchPhase.Began:
						s_MouseDown[0] = true;
						s_MouseHeld[0] = true;
						s_TouchHeld = true;
						break;
					case TouchPhase.Ended:
					case TouchPhase.Canceled:
						s_MouseUp[0] = true;
						s_MouseHeld[0] = false;
						s_TouchHeld = false;
						break;
				}
				AddTouch(input.Phase, input.Position);
			}
			else if (s_TouchHeld)
			{
				AddTouch(TouchPhase.Stationary, s_LastTouchPosition);
			}

			if (input.Key != KeyCode.None)
			{
				if (input.KeyRelease)
				{
					s_KeysHeld.Remove(input.Key);
					s_KeysUp.Add(input.Key);
				}
				else
				{
					s_KeysHeld.Add(input.Key);
					s_KeysDown.Add(input.Key);
				}
			}
		}

		private static void AddTouch(TouchPhase phase, Vector2 position)
		{
			Touch touch = new Touch();
			touch.fingerId = 0;
			touch.phase = phase;
			touch.position = position;
			touch.deltaPosition = phase == TouchPhase.Began ? new Vector2(0f, 0f) : new Vector2(position.x - s_LastTouchPosition.x, position.y - s_LastTouchPosition.y);
			touch.deltaTime = Time.deltaTime;
			touch.tapCount = 1;
			s_Touches.Add(touch);
			s_LastTouchPosition = position;
		}
	}
}
