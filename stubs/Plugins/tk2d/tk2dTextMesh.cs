// Stand-in for 2D Toolkit's text mesh (tk2dTextMesh): keeps its text and settings; Commit lays out a plain box of fixed-size glyphs (nothing is drawn).
using UnityEngine;

/// <summary>
/// A tk2d text. The font is missing art: on Commit the mesh becomes one quad the size the text would take with
/// glyphs c_GlyphWidth wide and c_LineHeight high (times scale), placed by the anchor, so that its bounds can be measured.
/// Serialized fields a prefab may set: _text, _color, _scale, _anchor, _maxChars, _formatting, _wordWrapWidth, _inlineStyling.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
	public const float c_GlyphWidth = 16f;
	public const float c_LineHeight = 32f;

	[SerializeField] private string _text = string.Empty;
	[SerializeField] private Color _color = Color.white;
	[SerializeField] private Vector3 _scale = Vector3.one;
	[SerializeField] private TextAnchor _anchor = TextAnchor.LowerLeft;
	[SerializeField] private int _maxChars = 16;
	[SerializeField] private bool _formatting = false;
	[SerializeField] private int _wordWrapWidth = 0;
	[SerializeField] private bool _inlineStyling = false;

	private Mesh m_Mesh;

	protected void Awake()
	{
		m_Mesh = tk2dStandInGeometry.EnsureMesh(gameObject);
		Commit();
	}

	public string text
	{
		get { return _text; }
		set { _text = value ?? string.Empty; }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; }
	}

	public TextAnchor anchor
	{
		get { return _anchor; }
		set { _anchor = value; }
	}

	public int maxChars
	{
		get { return _maxChars; }
		set { _maxChars = value; }
	}

	public bool formatting
	{
		get { return _formatting; }
		set { _formatting = value; }
	}

	public int wordWrapWidth
	{
		get { return _wordWrapWidth; }
		set { _wordWrapWidth = value; }
	}

	public bool inlineStyling
	{
		get { return _inlineStyling; }
		set { _inlineStyling = value; }
	}

	/// <summary>
	/// Applies the changes: the shown text is the text cut to maxChars, wrapped at wordWrapWidth when formatting is on.
	/// </summary>
	public void Commit()
	{
		if(m_Mesh == null)
			return;

		string shown = _text.Length > _maxChars ? _text.Substring(0, Mathf.Max(0, _maxChars)) : _text;
		int maxPerLine = _formatting && _wordWrapWidth > 0 ? Mathf.Max(1, (int)(_wordWrapWidth / c_GlyphWidth)) : int.MaxValue;
		int lines = 0;
		int longest = 0;
		foreach(string line in shown.Split('\n'))
		{
			int length = line.Length;
			if(length > maxPerLine)
			{
				lines += (length + maxPerLine - 1) / maxPerLine;
				length = maxPerLine;
			}
			else
			{
				lines += 1;
			}
			longest = Mathf.Max(longest, length);
		}

		float width = longest * c_GlyphWidth * _scale.x;
		float height = lines * c_LineHeight * _scale.y;
		// TextAnchor is ordered upper, middle, lower rows of left, center, right.
		int column = (int)_anchor % 3;
		int row = (int)_anchor / 3;
		float left = -width * 0.5f * column;
		float top = height * 0.5f * row;
		tk2dStandInGeometry.SetQuad(m_Mesh, new Vector3(left, top - height, 0f), new Vector3(left + width, top, 0f), null);
	}
}
