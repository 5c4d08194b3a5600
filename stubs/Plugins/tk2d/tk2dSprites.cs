// Stand-in for 2D Toolkit's sprites (tk2dBaseSprite and kin, sprite collections, batcher): they keep their data; the art is missing, so collections hold blank named sprites and nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the plain quad meshes that stand for the sprites' geometry (so that bounds and vertices can be read back).
/// Vertex order is tk2d's: 0 lower left, 1 lower right, 2 upper left, 3 upper right.
/// </summary>
internal static class tk2dStandInGeometry
{
	/// <summary>
	/// Size in units of a blank sprite, since the art that would give the real size is missing.
	/// </summary>
	public const float c_BlankSpriteSize = 64f;

	private static readonly int[] s_QuadTriangles = new int[] { 0, 3, 1, 2, 3, 0 };

	public static Vector3[] Quad(float left, float bottom, float right, float top)
	{
		return new Vector3[]
		{
			new Vector3(left, bottom, 0f),
			new Vector3(right, bottom, 0f),
			new Vector3(left, top, 0f),
			new Vector3(right, top, 0f)
		};
	}

	public static Vector2[] FullUVs()
	{
		return new Vector2[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
	}

	/// <summary>
	/// Ensures the object has a MeshFilter with a mesh of its own and a MeshRenderer, as a tk2d renderable does; returns the mesh.
	/// </summary>
	public static Mesh EnsureMesh(GameObject go)
	{
		MeshFilter filter = go.GetComponent<MeshFilter>();
		if(filter == null)
			filter = go.AddComponent<MeshFilter>();
		if(go.GetComponent<MeshRenderer>() == null)
			go.AddComponent<MeshRenderer>();
		Mesh mesh = new Mesh();
		filter.sharedMesh = mesh;
		return mesh;
	}

	public static void SetQuad(Mesh mesh, Vector3 min, Vector3 max, Vector2[] uvs)
	{
		if(mesh == null)
			return;
		mesh.vertices = Quad(min.x, min.y, max.x, max.y);
		mesh.uv = uvs != null && uvs.Length == 4 ? uvs : FullUVs();
		mesh.triangles = (int[])s_QuadTriangles.Clone();
		mesh.RecalculateBounds();
	}

	public static Vector3 Scale(Vector3 a, Vector3 b)
	{
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	public static Vector3 Abs(Vector3 a)
	{
		return new Vector3(Mathf.Abs(a.x), Mathf.Abs(a.y), Mathf.Abs(a.z));
	}
}

/// <summary>
/// One sprite of a collection: its name and its geometry. A blank one is a centred square of tk2dStandInGeometry.c_BlankSpriteSize.
/// </summary>
[Serializable]
public class tk2dSpriteDefinition
{
	public enum FlipMode
	{
		None,
		Tk2d,
		TPackerCW
	}

	public string name = string.Empty;
	/// <summary> [0] centre, [1] size of the trimmed sprite. </summary>
	public Vector3[] boundsData;
	/// <summary> [0] centre, [1] size of the sprite before trimming. </summary>
	public Vector3[] untrimmedBoundsData;
	/// <summary> The quad's 4 corners, in tk2d's vertex order. </summary>
	public Vector3[] positions;
	public Vector2[] uvs;
	public FlipMode flipped = FlipMode.None;

	internal static tk2dSpriteDefinition Blank(string name)
	{
		float half = tk2dStandInGeometry.c_BlankSpriteSize * 0.5f;
		return Make(name, -half, -half, half, half, tk2dStandInGeometry.FullUVs());
	}

	internal static tk2dSpriteDefinition Make(string name, float left, float bottom, float right, float top, Vector2[] uvs)
	{
		tk2dSpriteDefinition def = new tk2dSpriteDefinition();
		def.name = name ?? string.Empty;
		Vector3 center = new Vector3((left + right) * 0.5f, (bottom + top) * 0.5f, 0f);
		Vector3 size = new Vector3(right - left, top - bottom, 0f);
		def.boundsData = new Vector3[] { center, size };
		def.untrimmedBoundsData = new Vector3[] { center, size };
		def.positions = tk2dStandInGeometry.Quad(left, bottom, right, top);
		def.uvs = uvs;
		return def;
	}
}

/// <summary>
/// A sprite collection. Its art is missing: it holds blank sprites by name. Asking for a name it does not hold
/// adds a blank sprite of that name, so every name gets a stable id and stays known.
/// </summary>
public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
	public Material material;

	private static tk2dSpriteCollectionData s_Placeholder;

	/// <summary>
	/// The collection used by sprites that were given none: one shared placeholder, so that ids mean the same name everywhere.
	/// </summary>
	internal static tk2dSpriteCollectionData Placeholder
	{
		get
		{
			if(s_Placeholder == null)
			{
				GameObject go = new GameObject("tk2dPlaceholderCollection");
				UnityEngine.Object.DontDestroyOnLoad(go);
				s_Placeholder = go.AddComponent<tk2dSpriteCollectionData>();
			}
			return s_Placeholder;
		}
	}

	public int Count
	{
		get { return spriteDefinitions == null ? 0 : spriteDefinitions.Length; }
	}

	public int GetSpriteIdByName(string name)
	{
		if(name == null)
			name = string.Empty;
		if(spriteDefinitions == null)
			spriteDefinitions = new tk2dSpriteDefinition[0];
		for(int i = 0; i < spriteDefinitions.Length; ++i)
		{
			if(spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
				return i;
		}
		tk2dSpriteDefinition[] defs = new tk2dSpriteDefinition[spriteDefinitions.Length + 1];
		Array.Copy(spriteDefinitions, defs, spriteDefinitions.Length);
		defs[spriteDefinitions.Length] = tk2dSpriteDefinition.Blank(name);
		spriteDefinitions = defs;
		return spriteDefinitions.Length - 1;
	}

	/// <summary>
	/// The textures are missing art, never loaded: there is nothing to unload.
	/// </summary>
	public void UnloadTextures()
	{
	}

	internal tk2dSpriteDefinition Definition(int spriteId)
	{
		if(spriteDefinitions != null && spriteId >= 0 && spriteId < spriteDefinitions.Length && spriteDefinitions[spriteId] != null)
			return spriteDefinitions[spriteId];
		if(spriteId == 0)
		{
			// A sprite never given a name shows the collection's first sprite: make it exist.
			GetSpriteIdByName(string.Empty);
			return spriteDefinitions[0];
		}
		return tk2dSpriteDefinition.Blank(string.Empty);
	}
}

/// <summary>
/// The size settings of a generated collection. Here one pixel of the texture is one unit.
/// </summary>
public class tk2dSpriteCollectionSize
{
}

/// <summary>
/// The base of the tk2d sprites: keeps its collection, sprite id (or the name it was given), colour and scale,
/// and keeps a quad mesh of its current sprite's geometry up to date (nothing is drawn).
/// Serialized fields a prefab may set: collection, _spriteId, _spriteName (resolved by name in the collection), _color, _scale.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
	[SerializeField] private tk2dSpriteCollectionData collection;
	[SerializeField] private int _spriteId;
	[SerializeField] private string _spriteName;
	[SerializeField] private Color _color = Color.white;
	[SerializeField] private Vector3 _scale = Vector3.one;

	private Mesh m_Mesh;

	public static T AddComponent<T>(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId) where T : tk2dBaseSprite
	{
		T sprite = go.AddComponent<T>();
		sprite.collection = spriteCollection;
		sprite._spriteName = null;
		sprite._spriteId = spriteId;
		sprite.UpdateGeometry();
		return sprite;
	}

	protected void Awake()
	{
		m_Mesh = tk2dStandInGeometry.EnsureMesh(gameObject);
		UpdateGeometry();
	}

	public tk2dSpriteCollectionData Collection
	{
		get
		{
			if(collection == null)
				collection = tk2dSpriteCollectionData.Placeholder;
			return collection;
		}
	}

	public int spriteId
	{
		get
		{
			ResolveName();
			return _spriteId;
		}
	}

	public tk2dSpriteDefinition CurrentSprite
	{
		get { return Collection.Definition(spriteId); }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set
		{
			_scale = value;
			UpdateGeometry();
		}
	}

	public void SetSprite(int newSpriteId)
	{
		_spriteName = null;
		_spriteId = newSpriteId;
		UpdateGeometry();
	}

	public void SetSprite(string spriteName)
	{
		_spriteName = null;
		_spriteId = Collection.GetSpriteIdByName(spriteName);
		UpdateGeometry();
	}

	public int GetSpriteIdByName(string name)
	{
		return Collection.GetSpriteIdByName(name);
	}

	/// <summary>
	/// Local bounds of the sprite as shown (trimmed geometry times scale).
	/// </summary>
	public Bounds GetBounds()
	{
		Vector3 min, max;
		GetLocalRect(false, out min, out max);
		return new Bounds((min + max) * 0.5f, tk2dStandInGeometry.Abs(max - min));
	}

	/// <summary>
	/// Local bounds of the sprite before trimming, times scale.
	/// </summary>
	public Bounds GetUntrimmedBounds()
	{
		Vector3 min, max;
		GetLocalRect(true, out min, out max);
		return new Bounds((min + max) * 0.5f, tk2dStandInGeometry.Abs(max - min));
	}

	/// <summary>
	/// Corners of the geometry in local space; a sprite whose size is set by dimensions overrides it.
	/// </summary>
	internal virtual void GetLocalRect(bool untrimmed, out Vector3 min, out Vector3 max)
	{
		tk2dSpriteDefinition def = CurrentSprite;
		Vector3[] data = untrimmed ? def.untrimmedBoundsData : def.boundsData;
		Vector3 center = tk2dStandInGeometry.Scale(data[0], _scale);
		Vector3 half = tk2dStandInGeometry.Scale(data[1], _scale) * 0.5f;
		min = center - half;
		max = center + half;
	}

	protected void UpdateGeometry()
	{
		if(m_Mesh == null)
			return;
		Vector3 min, max;
		GetLocalRect(false, out min, out max);
		tk2dStandInGeometry.SetQuad(m_Mesh, min, max, CurrentSprite.uvs);
	}

	private void ResolveName()
	{
		if(!string.IsNullOrEmpty(_spriteName))
		{
			_spriteId = Collection.GetSpriteIdByName(_spriteName);
			_spriteName = null;
		}
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

/// <summary>
/// A nine-sliced sprite: its size is its dimensions (in units, anchored at its lower left corner), times scale.
/// </summary>
public class tk2dSlicedSprite : tk2dBaseSprite
{
	[SerializeField] private Vector2 _dimensions = new Vector2(50f, 50f);
	public float borderLeft = 0.2f;
	public float borderRight = 0.2f;

	public Vector2 dimensions
	{
		get { return _dimensions; }
		set
		{
			_dimensions = value;
			UpdateGeometry();
		}
	}

	public void Build()
	{
		UpdateGeometry();
	}

	internal override void GetLocalRect(bool untrimmed, out Vector3 min, out Vector3 max)
	{
		min = Vector3.zero;
		max = tk2dStandInGeometry.Scale(new Vector3(_dimensions.x, _dimensions.y, 0f), scale);
	}
}

/// <summary>
/// A tiled sprite: its size is its dimensions (in units, anchored at its lower left corner), times scale.
/// </summary>
public class tk2dTiledSprite : tk2dBaseSprite
{
	[SerializeField] private Vector2 _dimensions = new Vector2(50f, 50f);

	public Vector2 dimensions
	{
		get { return _dimensions; }
		set
		{
			_dimensions = value;
			UpdateGeometry();
		}
	}

	internal override void GetLocalRect(bool untrimmed, out Vector3 min, out Vector3 max)
	{
		min = Vector3.zero;
		max = tk2dStandInGeometry.Scale(new Vector3(_dimensions.x, _dimensions.y, 0f), scale);
	}
}

/// <summary>
/// One sprite of a static batcher: a plain record placed by its relative matrix.
/// </summary>
[Serializable]
public class tk2dBatchedSprite
{
	public string name = string.Empty;
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
	public Color color = Color.white;
	public Vector3 position = Vector3.zero;
	public Quaternion rotation = Quaternion.identity;
	public Matrix4x4 relativeMatrix = Matrix4x4.identity;
	[SerializeField] private Vector2 dimensions = new Vector2(50f, 50f);

	public Vector2 Dimensions
	{
		get { return dimensions; }
		set { dimensions = value; }
	}

	public tk2dSpriteDefinition GetSpriteDefinition()
	{
		tk2dSpriteCollectionData collection = spriteCollection != null ? spriteCollection : tk2dSpriteCollectionData.Placeholder;
		return collection.Definition(spriteId);
	}
}

/// <summary>
/// Batches sprites into one mesh in tk2d. Nothing is drawn here: Build only gives each batched sprite the batcher's collection.
/// </summary>
public class tk2dStaticSpriteBatcher : MonoBehaviour
{
	public tk2dBatchedSprite[] batchedSprites = new tk2dBatchedSprite[0];
	public tk2dSpriteCollectionData spriteCollection;

	public void Build()
	{
		if(batchedSprites == null)
			return;
		for(int i = 0; i < batchedSprites.Length; ++i)
		{
			if(batchedSprites[i] != null && batchedSprites[i].spriteCollection == null)
				batchedSprites[i].spriteCollection = spriteCollection;
		}
	}
}

/// <summary>
/// Global tk2d settings: the platform whose atlases are read ("2x" for the larger ones).
/// </summary>
public static class tk2dSystem
{
	private static string s_CurrentPlatform = string.Empty;

	public static string CurrentPlatform
	{
		get { return s_CurrentPlatform; }
		set { s_CurrentPlatform = value ?? string.Empty; }
	}
}

namespace tk2dRuntime
{
	public static class SpriteCollectionGenerator
	{
		/// <summary>
		/// Makes a collection of one sprite from a texture region, one unit per pixel; anchor is the pixel, from the
		/// region's upper left corner, that lies at the sprite's origin. The sprite is named after the texture.
		/// </summary>
		public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
		{
			if(texture == null)
				return null;
			GameObject go = new GameObject("SpriteCollection");
			tk2dSpriteCollectionData data = go.AddComponent<tk2dSpriteCollectionData>();
			data.material = new Material(Shader.Find("tk2d/BlendVertexColor"));
			data.material.mainTexture = texture;

			float texWidth = texture.width > 0 ? texture.width : 1f;
			float texHeight = texture.height > 0 ? texture.height : 1f;
			float u0 = region.x / texWidth, u1 = (region.x + region.width) / texWidth;
			float v1 = 1f - region.y / texHeight, v0 = 1f - (region.y + region.height) / texHeight;
			Vector2[] uvs = new Vector2[] { new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u0, v1), new Vector2(u1, v1) };

			float left = -anchor.x, right = region.width - anchor.x;
			float top = anchor.y, bottom = anchor.y - region.height;
			data.spriteDefinitions = new tk2dSpriteDefinition[] { tk2dSpriteDefinition.Make(texture.name, left, bottom, right, top, uvs) };
			return data;
		}
	}
}
