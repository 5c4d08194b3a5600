// Stand-in for Unity's engine: immediate-mode GUI (GUI, GUILayout, Event). Nothing is drawn: controls are laid out roughly,
// their texts and rectangles are recorded for the host, and they report the presses and typed text the host gives (HostInput).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		Ignore = 11,
		Used = 12
	}

	// The input event of the current OnGUI pass.
	public class Event
	{
		internal static Event s_Current = new Event();

		internal Vector2 m_ScreenMousePosition;

		public static Event current { get { return s_Current; } set { s_Current = value ?? new Event(); } }

		public EventType type { get; set; }

		public KeyCode keyCode { get; set; }

		// In the coordinates of the current GUI.matrix, origin top-left.
		public Vector2 mousePosition
		{
			get { return GUIUtility.ScreenToGUIPoint(m_ScreenMousePosition); }
			set { m_ScreenMousePosition = value; }
		}

		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }

		public Event()
		{
			type = EventType.Repaint;
		}
	}

	public sealed class GUILayoutOption
	{
		internal enum EKind { Width, Height, MinWidth, MinHeight, MaxWidth, MaxHeight, ExpandWidth, ExpandHeight }

		internal readonly EKind m_Kind;
		internal readonly float m_Value;

		internal GUILayoutOption(EKind kind, float value)
		{
			m_Kind = kind;
			m_Value = value;
		}
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		// A layout group: an area, a column or a row, filled from its cursor.
		internal sealed class Group
		{
			public Rect Area;
			public bool Horizontal;
			public bool Reserves;
			public float Cursor;
			public float ExtentW;
			public float ExtentH;
			public float MaxHeight = float.MaxValue;
		}

		private const float c_Spacing = 4f;

		private static readonly GUISkin s_DefaultSkin = new GUISkin();
		private static GUISkin s_Skin;
		private static readonly Stack<Group> s_Groups = new Stack<Group>();
		internal static Rect s_LastRect;
		private static string s_NextControlName;
		private static string s_FocusedName = string.Empty;
		private static int s_FocusedIndex = -1;
		private static bool s_FocusSeenThisPass;
		private static bool s_FocusSeenLastPass;
		private static int s_TextFieldIndex;

		public static GUISkin skin
		{
			get { return s_Skin != null ? s_Skin : s_DefaultSkin; }
			set { s_Skin = value; }
		}

		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static Color backgroundColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static Color contentColor { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void Label(Rect position, string text)
		{
			Label(position, text, skin.label);
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			TakeControlName();
			HostInput.RecordText("Label", text, ToScreen(position), enabled);
		}

		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			TakeControlName();
			HostInput.RecordText("Window", text, ToScreen(clientRect), enabled);
			Group group = new Group();
			group.Area = new Rect(clientRect.x + 8f, clientRect.y + 20f, Math.Max(0f, clientRect.width - 16f), Math.Max(0f, clientRect.height - 28f));
			s_Groups.Push(group);
			int count = s_Groups.Count;
			try
			{
				if (func != null)
					func(id);
			}
			finally
			{
				while (s_Groups.Count >= count && s_Groups.Count > 1)
					s_Groups.Pop();
			}
			return clientRect;
		}

		// No window is moved by a drag here.
		public static void DragWindow(Rect position)
		{
		}

		public static void SetNextControlName(string name)
		{
			s_NextControlName = name;
		}

		public static string GetNameOfFocusedControl()
		{
			return s_FocusedName;
		}

		//	INTERNALS (used by GUILayout, GUIUtility and HostInput) --------------------------

		internal static void ResetState()
		{
			s_Skin = null;
			s_Groups.Clear();
			s_NextControlName = null;
			s_FocusedName = string.Empty;
			s_FocusedIndex = -1;
			s_FocusSeenLastPass = false;
			s_FocusSeenThisPass = false;
			Event.s_Current = new Event();
		}

		internal static void BeginPass()
		{
			s_Skin = null;
			matrix = Matrix4x4.identity;
			color = new Color(1f, 1f, 1f, 1f);
			backgroundColor = new Color(1f, 1f, 1f, 1f);
			contentColor = new Color(1f, 1f, 1f, 1f);
			enabled = true;
			depth = 0;
			s_NextControlName = null;
			s_TextFieldIndex = 0;
			s_FocusSeenThisPass = false;
			s_LastRect = new Rect(0f, 0f, 1f, 1f);
			s_Groups.Clear();
			Group root = new Group();
			root.Area = new Rect(0f, 0f, Screen.width, Screen.height);
			s_Groups.Push(root);

			Event e = new Event();
			Vector3 mouse = Input.mousePosition;
			e.m_ScreenMousePosition = new Vector2(mouse.x, Screen.height - mouse.y);
			if (HostInput.s_MouseDown[0] || HostInput.s_MouseDown[1] || HostInput.s_MouseDown[2])
				e.type = EventType.MouseDown;
			else if (HostInput.s_MouseUp[0] || HostInput.s_MouseUp[1] || HostInput.s_MouseUp[2])
				e.type = EventType.MouseUp;
			else if (HostInput.s_Touches.Count > 0 && HostInput.s_Touches[0].phase == TouchPhase.Moved)
				e.type = EventType.MouseDrag;
			else if (HostInput.s_KeysDown.Count > 0)
			{
				e.type = EventType.KeyDown;
				foreach (KeyCode k in HostInput.s_KeysDown)
				{
					e.keyCode = k;
					break;
				}
			}
			else if (HostInput.s_KeysUp.Count > 0)
			{
				e.type = EventType.KeyUp;
				foreach (KeyCode k in HostInput.s_KeysUp)
				{
					e.keyCode = k;
					break;
				}
			}
			else
				e.type = EventType.Repaint;
			Event.s_Current = e;
		}

		internal static void EndPass()
		{
			s_FocusSeenLastPass = s_FocusSeenThisPass;
			s_Groups.Clear();
			Event.s_Current = new Event();
		}

		internal static string TakeControlName()
		{
			string name = s_NextControlName;
			s_NextControlName = null;
			return name ?? string.Empty;
		}

		// True once for the enabled control whose text is the label the host pressed.
		internal static bool TakePress(string text)
		{
			string label = HostInput.s_PressLabel;
			if (label == null || !enabled || text == null)
				return false;
			if (text != label && text.Trim() != label.Trim())
				return false;
			HostInput.s_PressLabel = null;
			return true;
		}

		// The text a text field shows this pass: the host's typed text if it goes to this field, else the current one.
		internal static string TakeTyped(string name, string current, int maxLength)
		{
			int index = s_TextFieldIndex++;
			bool focused = s_FocusedName.Length > 0 ? name == s_FocusedName : index == s_FocusedIndex;
			if (focused)
				s_FocusSeenThisPass = true;
			string typed = HostInput.s_TypeText;
			if (typed == null || !enabled || !(focused || !s_FocusSeenLastPass))
				return current ?? string.Empty;
			HostInput.s_TypeText = null;
			s_FocusedName = name;
			s_FocusedIndex = name.Length > 0 ? -1 : index;
			s_FocusSeenThisPass = true;
			if (maxLength > 0 && typed.Length > maxLength)
				typed = typed.Substring(0, maxLength);
			return typed;
		}

		// A click (tap) inside a text field gives it the keyboard focus, as in Unity.
		internal static void FocusOnClick(string name, Rect r)
		{
			if (Event.s_Current.type != EventType.MouseDown || !enabled || !ToScreen(r).Contains(Event.s_Current.m_ScreenMousePosition))
				return;
			s_FocusedName = name;
			s_FocusedIndex = name.Length > 0 ? -1 : s_TextFieldIndex - 1;
			s_FocusSeenThisPass = true;
		}

		internal static Group CurrentGroup
		{
			get
			{
				if (s_Groups.Count == 0)
				{
					Group root = new Group();
					root.Area = new Rect(0f, 0f, Screen.width, Screen.height);
					s_Groups.Push(root);
				}
				return s_Groups.Peek();
			}
		}

		internal static void PushGroup(Group group)
		{
			s_Groups.Push(group);
		}

		internal static Group PopGroup()
		{
			if (s_Groups.Count <= 1)
				return null;
			return s_Groups.Pop();
		}

		// The free space where the current group would put its next element.
		internal static Rect NextSlot()
		{
			Group g = CurrentGroup;
			if (g.Horizontal)
				return new Rect(g.Area.x + g.Cursor, g.Area.y, Math.Max(0f, g.Area.width - g.Cursor), g.Area.height);
			return new Rect(g.Area.x, g.Area.y + g.Cursor, g.Area.width, Math.Max(0f, g.Area.height - g.Cursor));
		}

		// Takes a rectangle of this size in the current group and makes it the last rect.
		internal static Rect Reserve(float width, float height)
		{
			Rect slot = NextSlot();
			Group g = CurrentGroup;
			Rect r = new Rect(slot.x, slot.y, width, height);
			if (g.Horizontal)
			{
				g.Cursor += width + c_Spacing;
				g.ExtentW = Math.Max(g.ExtentW, g.Cursor - c_Spacing);
				g.ExtentH = Math.Max(g.ExtentH, height);
			}
			else
			{
				g.Cursor += height + c_Spacing;
				g.ExtentH = Math.Max(g.ExtentH, g.Cursor - c_Spacing);
				g.ExtentW = Math.Max(g.ExtentW, width);
			}
			s_LastRect = r;
			return r;
		}

		internal static void Advance(float pixels)
		{
			Group g = CurrentGroup;
			g.Cursor += pixels;
			if (g.Horizontal)
				g.ExtentW = Math.Max(g.ExtentW, g.Cursor);
			else
				g.ExtentH = Math.Max(g.ExtentH, g.Cursor);
		}

		// A rectangle of the current GUI space in screen pixels (origin top-left).
		internal static Rect ToScreen(Rect r)
		{
			Matrix4x4 m = matrix;
			Vector3 a = m.MultiplyPoint(new Vector3(r.x, r.y, 0f));
			Vector3 b = m.MultiplyPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
			float x = Math.Min(a.x, b.x);
			float y = Math.Min(a.y, b.y);
			return new Rect(x, y, Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
		}
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.EKind.Width, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.EKind.Height, height); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(GUILayoutOption.EKind.MinWidth, minWidth); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(GUILayoutOption.EKind.MinHeight, minHeight); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(GUILayoutOption.EKind.MaxWidth, maxWidth); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(GUILayoutOption.EKind.MaxHeight, maxHeight); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.EKind.ExpandWidth, expand ? 1f : 0f); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(GUILayoutOption.EKind.ExpandHeight, expand ? 1f : 0f); }

		public static void Label(string text, params GUILayoutOption[] options)
		{
			Label(text, GUI.skin.label, options);
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			GUI.TakeControlName();
			Rect r = Place(text, style, options);
			HostInput.RecordText("Label", text, GUI.ToScreen(r), GUI.enabled);
		}

		public static void Box(string text, params GUILayoutOption[] options)
		{
			GUI.TakeControlName();
			Rect r = Place(text, GUI.skin.box, options);
			HostInput.RecordText("Box", text, GUI.ToScreen(r), GUI.enabled);
		}

		public static void Box(Texture image, params GUILayoutOption[] options)
		{
			GUI.TakeControlName();
			Place(string.Empty, GUI.skin.box, options);
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			GUI.TakeControlName();
			Rect r = Place(text, GUI.skin.button, options);
			HostInput.RecordText("Button", text, GUI.ToScreen(r), GUI.enabled);
			return GUI.TakePress(text);
		}

		public static bool RepeatButton(string text, params GUILayoutOption[] options)
		{
			GUI.TakeControlName();
			Rect r = Place(text, GUI.skin.button, options);
			HostInput.RecordText("RepeatButton", text, GUI.ToScreen(r), GUI.enabled);
			return GUI.TakePress(text);
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			return TextField(text, -1, options);
		}

		public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
		{
			string name = GUI.TakeControlName();
			string result = GUI.TakeTyped(name, text, maxLength);
			Rect r = Place(result.Length > 0 ? result : " ", GUI.skin.textField, options);
			GUI.FocusOnClick(name, r);
			HostInput.RecordText("TextField", result, GUI.ToScreen(r), GUI.enabled);
			return result;
		}

		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options)
		{
			string name = GUI.TakeControlName();
			string result = GUI.TakeTyped(name, password, -1);
			string shown = new string(maskChar, result.Length);
			Rect r = Place(shown.Length > 0 ? shown : " ", GUI.skin.textField, options);
			HostInput.RecordText("PasswordField", shown, GUI.ToScreen(r), GUI.enabled);
			return result;
		}

		public static void Space(float pixels)
		{
			GUI.Advance(pixels);
		}

		// No stretching here: flexible space takes nothing.
		public static void FlexibleSpace()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
			BeginGroup(true, options);
		}

		public static void EndHorizontal()
		{
			EndGroup();
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
			BeginGroup(false, options);
		}

		public static void EndVertical()
		{
			EndGroup();
		}

		public static void BeginArea(Rect screenRect)
		{
			GUI.Group group = new GUI.Group();
			group.Area = screenRect;
			GUI.PushGroup(group);
		}

		public static void BeginArea(Rect screenRect, GUIStyle style)
		{
			BeginArea(screenRect);
		}

		public static void EndArea()
		{
			GUI.PopGroup();
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			BeginGroup(false, options);
			return scrollPosition;
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
		{
			return BeginScrollView(scrollPosition, options);
		}

		public static void EndScrollView()
		{
			EndGroup();
		}

		private static void BeginGroup(bool horizontal, GUILayoutOption[] options)
		{
			Rect slot = GUI.NextSlot();
			GUI.Group group = new GUI.Group();
			group.Area = slot;
			group.Horizontal = horizontal;
			group.Reserves = true;
			if (options != null)
			{
				foreach (GUILayoutOption o in options)
				{
					if (o.m_Kind == GUILayoutOption.EKind.MaxHeight || o.m_Kind == GUILayoutOption.EKind.Height)
						group.MaxHeight = o.m_Value;
				}
			}
			GUI.PushGroup(group);
		}

		private static void EndGroup()
		{
			GUI.Group group = GUI.PopGroup();
			if (group == null || !group.Reserves)
				return;
			GUI.Reserve(group.ExtentW, Math.Min(group.ExtentH, group.MaxHeight));
		}

		// The rectangle of a control in the current group: its text's size, then the options.
		private static Rect Place(string text, GUIStyle style, GUILayoutOption[] options)
		{
			Rect slot = GUI.NextSlot();
			GUI.Group group = GUI.CurrentGroup;
			float available = group.Horizontal ? slot.width : group.Area.width;
			Vector2 size = (style ?? GUI.skin.label).Measure(text, available);
			float w = size.x;
			float h = size.y;
			if (options != null)
			{
				foreach (GUILayoutOption o in options)
				{
					if (o == null)
						continue;
					switch (o.m_Kind)
					{
						case GUILayoutOption.EKind.ExpandWidth:
							if (o.m_Value > 0f) w = Math.Max(w, slot.width);
							break;
						case GUILayoutOption.EKind.ExpandHeight:
							if (o.m_Value > 0f) h = Math.Max(h, slot.height);
							break;
					}
				}
				foreach (GUILayoutOption o in options)
				{
					if (o == null)
						continue;
					switch (o.m_Kind)
					{
						case GUILayoutOption.EKind.MinWidth: w = Math.Max(w, o.m_Value); break;
						case GUILayoutOption.EKind.MinHeight: h = Math.Max(h, o.m_Value); break;
						case GUILayoutOption.EKind.MaxWidth: w = Math.Min(w, o.m_Value); break;
						case GUILayoutOption.EKind.MaxHeight: h = Math.Min(h, o.m_Value); break;
					}
				}
				foreach (GUILayoutOption o in options)
				{
					if (o == null)
						continue;
					if (o.m_Kind == GUILayoutOption.EKind.Width)
						w = o.m_Value;
					else if (o.m_Kind == GUILayoutOption.EKind.Height)
						h = o.m_Value;
				}
			}
			return GUI.Reserve(w, h);
		}
	}

	public static class GUILayoutUtility
	{
		public static Rect GetLastRect()
		{
			return GUI.s_LastRect;
		}
	}

	public static class GUIUtility
	{
		// From screen GUI pixels (origin top-left) into the current GUI.matrix space.
		public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
		{
			Matrix4x4 m = GUI.matrix;
			Vector3 o = m.MultiplyPoint(new Vector3(0f, 0f, 0f));
			Vector3 ex = m.MultiplyPoint(new Vector3(1f, 0f, 0f));
			Vector3 ey = m.MultiplyPoint(new Vector3(0f, 1f, 0f));
			float ax = ex.x - o.x, ay = ex.y - o.y, bx = ey.x - o.x, by = ey.y - o.y;
			float det = ax * by - bx * ay;
			if (Math.Abs(det) < 1e-8f)
				return screenPoint;
			float dx = screenPoint.x - o.x, dy = screenPoint.y - o.y;
			return new Vector2((dx * by - bx * dy) / det, (ax * dy - dx * ay) / det);
		}
	}
}
