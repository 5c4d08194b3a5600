// Stand-in for Unity's engine: IMGUI styles and skins (kept values; nothing is drawn, sizes are estimated from the text).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyleState
	{
		public Color textColor { get; set; }
		public Texture2D background { get; set; }

		public GUIStyleState()
		{
			textColor = new Color(0f, 0f, 0f, 1f);
		}

		internal GUIStyleState Copy()
		{
			GUIStyleState copy = new GUIStyleState();
			copy.textColor = textColor;
			copy.background = background;
			return copy;
		}
	}

	public class GUIStyle
	{
		private const int c_DefaultFontSize = 13;

		public string name { get; set; }
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public GUIStyleState normal { get; set; }

		// Pixels around the text (left+right, top+bottom), as a default skin's padding and border would add.
		internal float m_PadX;
		internal float m_PadY;

		public GUIStyle()
		{
			name = string.Empty;
			normal = new GUIStyleState();
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			fontSize = other.fontSize;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			normal = other.normal.Copy();
			m_PadX = other.m_PadX;
			m_PadY = other.m_PadY;
		}

		internal GUIStyle(string styleName, float padX, float padY, TextAnchor anchor) : this()
		{
			name = styleName;
			m_PadX = padX;
			m_PadY = padY;
			alignment = anchor;
		}

		// Approximate size of a text in this style: a fixed advance per character and a line height from the font size.
		internal Vector2 Measure(string text, float maxWidth)
		{
			float size = fontSize > 0 ? fontSize : c_DefaultFontSize;
			float charWidth = size * 0.6f;
			float lineHeight = size * 1.4f;
			int lines = 0;
			float width = 0f;
			string[] parts = (text ?? string.Empty).Split('\n');
			for (int i = 0; i < parts.Length; i++)
			{
				float w = parts[i].Length * charWidth;
				int count = 1;
				if (wordWrap && maxWidth > m_PadX + charWidth && w > maxWidth - m_PadX)
				{
					count = (int)Math.Ceiling(w / (maxWidth - m_PadX));
					w = maxWidth - m_PadX;
				}
				lines += count;
				width = Math.Max(width, w);
			}
			return new Vector2(width + m_PadX, lines * lineHeight + m_PadY);
		}
	}

	// A set of styles. It may come from Resources as a blank placeholder: the parameterless constructor gives the default styles.
	public class GUISkin : Object
	{
		private readonly Dictionary<string, GUIStyle> m_Styles = new Dictionary<string, GUIStyle>();

		public GUIStyle box { get; set; }
		public GUIStyle label { get; set; }
		public GUIStyle button { get; set; }
		public GUIStyle textField { get; set; }
		public GUIStyle window { get; set; }

		public GUISkin()
		{
			box = new GUIStyle("box", 12f, 8f, TextAnchor.UpperCenter);
			label = new GUIStyle("label", 8f, 6f, TextAnchor.UpperLeft);
			label.wordWrap = true;
			button = new GUIStyle("button", 12f, 8f, TextAnchor.MiddleCenter);
			textField = new GUIStyle("textfield", 8f, 8f, TextAnchor.UpperLeft);
			window = new GUIStyle("window", 16f, 26f, TextAnchor.UpperCenter);
		}

		// The named style; a skin without it (a placeholder) gets a plain style of that name, kept for later calls.
		public GUIStyle GetStyle(string styleName)
		{
			switch (styleName != null ? styleName.ToLowerInvariant() : string.Empty)
			{
				case "box": return box;
				case "label": return label;
				case "button": return button;
				case "textfield": return textField;
				case "window": return window;
			}
			GUIStyle style;
			if (!m_Styles.TryGetValue(styleName ?? string.Empty, out style))
			{
				style = new GUIStyle(styleName ?? string.Empty, 8f, 6f, TextAnchor.UpperLeft);
				m_Styles[styleName ?? string.Empty] = style;
			}
			return style;
		}
	}
}
