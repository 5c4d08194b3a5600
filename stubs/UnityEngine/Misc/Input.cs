// Stand-in for Unity's engine: Input (keys, mouse, touches, device motion, location), fed by the host through HostInput.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum DeviceOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		FaceUp = 5,
		FaceDown = 6
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	public enum LocationServiceStatus
	{
		Stopped = 0,
		Initializing = 1,
		Running = 2,
		Failed = 3
	}

	public enum TouchScreenKeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
		NumbersAndPunctuation = 2,
		URL = 3,
		NumberPad = 4,
		PhonePad = 5,
		NamePhonePad = 6,
		EmailAddress = 7
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Clear = 12,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Space = 32,
		Exclaim = 33,
		DoubleQuote = 34,
		Hash = 35,
		Dollar = 36,
		Ampersand = 38,
		Quote = 39,
		LeftParen = 40,
		RightParen = 41,
		Asterisk = 42,
		Plus = 43,
		Comma = 44,
		Minus = 45,
		Period = 46,
		Slash = 47,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		Colon = 58,
		Semicolon = 59,
		Less = 60,
		Equals = 61,
		Greater = 62,
		Question = 63,
		At = 64,
		LeftBracket = 91,
		Backslash = 92,
		RightBracket = 93,
		Caret = 94,
		Underscore = 95,
		BackQuote = 96,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260,
		Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
		KeypadPeriod = 266,
		KeypadDivide = 267,
		KeypadMultiply = 268,
		KeypadMinus = 269,
		KeypadPlus = 270,
		KeypadEnter = 271,
		KeypadEquals = 272,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Insert = 277,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289,
		F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
		Numlock = 300,
		CapsLock = 301,
		ScrollLock = 302,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public struct LocationInfo
	{
		public float latitude { get; internal set; }
		public float longitude { get; internal set; }
		public float horizontalAccuracy { get; internal set; }
		public float verticalAccuracy { get; internal set; }
		public double timestamp { get; internal set; }
	}

	// The device's location service: enabled only when the host gave a position (HostInput.SetLocation).
	public class LocationService
	{
		private LocationServiceStatus m_Status = LocationServiceStatus.Stopped;
		private LocationInfo m_LastData;

		public bool isEnabledByUser { get { return HostInput.HasLocation; } }

		public LocationServiceStatus status { get { return m_Status; } }

		public LocationInfo lastData { get { return m_LastData; } }

		public void Start()
		{
			if (m_Status == LocationServiceStatus.Running || m_Status == LocationServiceStatus.Initializing)
				return;
			m_Status = HostInput.HasLocation ? LocationServiceStatus.Initializing : LocationServiceStatus.Failed;
		}

		public void Stop()
		{
			m_Status = LocationServiceStatus.Stopped;
		}

		// Called once a frame: a started service gets its fix one frame after Start.
		internal void Tick()
		{
			if (m_Status == LocationServiceStatus.Initializing || m_Status == LocationServiceStatus.Running)
			{
				if (!HostInput.HasLocation)
				{
					m_Status = LocationServiceStatus.Failed;
					return;
				}
				m_LastData = HostInput.Location;
				m_Status = LocationServiceStatus.Running;
			}
		}
	}

	// The on-screen keyboard of phones: it keeps the text it was opened with (no phone keyboard here).
	public class TouchScreenKeyboard
	{
		public string text { get; set; }

		public bool active { get; set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure)
		{
			TouchScreenKeyboard keyboard = new TouchScreenKeyboard();
			keyboard.text = text ?? string.Empty;
			keyboard.active = true;
			return keyboard;
		}
	}

	public static class Input
	{
		private static readonly LocationService s_Location = new LocationService();

		public static Vector3 mousePosition { get { return HostInput.s_MousePosition; } }

		public static bool GetMouseButton(int button)
		{
			return button >= 0 && button < HostInput.c_MouseButtons && HostInput.s_MouseHeld[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button >= 0 && button < HostInput.c_MouseButtons && HostInput.s_MouseDown[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button >= 0 && button < HostInput.c_MouseButtons && HostInput.s_MouseUp[button];
		}

		public static int touchCount { get { return HostInput.s_Touches.Count; } }

		public static Touch[] touches { get { return HostInput.s_Touches.ToArray(); } }

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= HostInput.s_Touches.Count)
				throw new ArgumentException("Index out of bounds.");
			return HostInput.s_Touches[index];
		}

		public static bool GetKey(KeyCode key)
		{
			return HostInput.s_KeysHeld.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return HostInput.s_KeysDown.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return HostInput.s_KeysUp.Contains(key);
		}

		public static bool anyKey
		{
			get { return HostInput.s_KeysHeld.Count > 0 || HostInput.s_MouseHeld[0] || HostInput.s_MouseHeld[1] || HostInput.s_MouseHeld[2]; }
		}

		public static bool anyKeyDown
		{
			get { return HostInput.s_KeysDown.Count > 0 || HostInput.s_MouseDown[0] || HostInput.s_MouseDown[1] || HostInput.s_MouseDown[2]; }
		}

		// No joystick nor scroll wheel: every axis rests at 0.
		public static float GetAxis(string axisName)
		{
			return 0f;
		}

		public static Vector3 acceleration { get { return HostInput.Acceleration; } }

		public static DeviceOrientation deviceOrientation { get { return HostInput.DeviceOrientation; } }

		public static LocationService location { get { return s_Location; } }
	}
}
