// Stand-in for Unity's engine: renderers, meshes, materials, shaders and the debug drawers. There is no renderer here:
// these keep their values (a mesh its arrays and bounds, a material its properties) and drawing calls do nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material m_SharedMaterial;
		private Material m_Material;

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Material != null ? m_Material : m_SharedMaterial; }
			set { m_SharedMaterial = value; m_Material = null; }
		}

		// The renderer's own copy of its material, made on first use as in Unity.
		public Material material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material();
					m_Material.name = (m_SharedMaterial != null ? m_SharedMaterial.name : "Default-Material") + " (Instance)";
				}
				return m_Material;
			}
			set { m_SharedMaterial = value; m_Material = null; }
		}

		// World bounds: the mesh of the object's MeshFilter (or skinned mesh) through the transform, else a point at the position.
		public Bounds bounds
		{
			get
			{
				Mesh mesh = RenderedMesh;
				Transform t = transform;
				if (mesh == null)
					return new Bounds(t.position, new Vector3(0f, 0f, 0f));
				Bounds local = mesh.bounds;
				Vector3 c = local.center, e = local.extents;
				float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
				float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3(c.x + ((i & 1) != 0 ? e.x : -e.x), c.y + ((i & 2) != 0 ? e.y : -e.y), c.z + ((i & 4) != 0 ? e.z : -e.z));
					Vector3 w = t.TransformPoint(corner);
					minX = Math.Min(minX, w.x); minY = Math.Min(minY, w.y); minZ = Math.Min(minZ, w.z);
					maxX = Math.Max(maxX, w.x); maxY = Math.Max(maxY, w.y); maxZ = Math.Max(maxZ, w.z);
				}
				return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f), new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
			}
		}

		internal virtual Mesh RenderedMesh
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null ? filter.sharedMesh : null;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		internal override Mesh RenderedMesh { get { return sharedMesh; } }
	}

	public class MeshFilter : Component
	{
		private Mesh m_SharedMesh;
		private bool m_Owned;

		public Mesh sharedMesh
		{
			get { return m_SharedMesh; }
			set { m_SharedMesh = value; m_Owned = false; }
		}

		// The filter's own copy of its mesh, made on first use as in Unity (a new mesh if it had none).
		public Mesh mesh
		{
			get
			{
				if (!m_Owned || m_SharedMesh == null)
				{
					Mesh copy = m_SharedMesh != null ? m_SharedMesh.Copy() : new Mesh();
					if (m_SharedMesh != null)
						copy.name = m_SharedMesh.name + " Instance";
					m_SharedMesh = copy;
					m_Owned = true;
				}
				return m_SharedMesh;
			}
			set { m_SharedMesh = value; m_Owned = true; }
		}
	}

	public class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Vector2[] m_UV = new Vector2[0];
		private Vector2[] m_UV2 = new Vector2[0];
		private readonly Dictionary<int, Vector2[]> m_OtherUVs = new Dictionary<int, Vector2[]>();
		private Color[] m_Colors = new Color[0];
		private int[] m_Triangles = new int[0];

		public Bounds bounds { get; set; }

		// Arrays are copied in and out, as in Unity.
		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
		public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
		public Vector2[] uv2 { get { return (Vector2[])m_UV2.Clone(); } set { m_UV2 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; } }
		public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; } }

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			Vector2[] array = uvs != null ? uvs.ToArray() : new Vector2[0];
			if (channel == 0)
				m_UV = array;
			else if (channel == 1)
				m_UV2 = array;
			else
				m_OtherUVs[channel] = array;
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_UV = new Vector2[0];
			m_UV2 = new Vector2[0];
			m_OtherUVs.Clear();
			m_Colors = new Color[0];
			m_Triangles = new int[0];
			bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f));
				return;
			}
			Vector3 v0 = m_Vertices[0];
			float minX = v0.x, minY = v0.y, minZ = v0.z, maxX = v0.x, maxY = v0.y, maxZ = v0.z;
			foreach (Vector3 v in m_Vertices)
			{
				minX = Math.Min(minX, v.x); minY = Math.Min(minY, v.y); minZ = Math.Min(minZ, v.z);
				maxX = Math.Max(maxX, v.x); maxY = Math.Max(maxY, v.y); maxZ = Math.Max(maxZ, v.z);
			}
			bounds = new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f), new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
		}

		// Vertex normals: the sum of the faces' normals around each vertex, normalized.
		public void RecalculateNormals()
		{
			float[] n = new float[m_Vertices.Length * 3];
			for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
			{
				int a = m_Triangles[t], b = m_Triangles[t + 1], c = m_Triangles[t + 2];
				if (a < 0 || b < 0 || c < 0 || a >= m_Vertices.Length || b >= m_Vertices.Length || c >= m_Vertices.Length)
					continue;
				Vector3 va = m_Vertices[a], vb = m_Vertices[b], vc = m_Vertices[c];
				float ux = vb.x - va.x, uy = vb.y - va.y, uz = vb.z - va.z;
				float wx = vc.x - va.x, wy = vc.y - va.y, wz = vc.z - va.z;
				float nx = uy * wz - uz * wy, ny = uz * wx - ux * wz, nz = ux * wy - uy * wx;
				foreach (int i in new int[] { a, b, c })
				{
					n[i * 3] += nx; n[i * 3 + 1] += ny; n[i * 3 + 2] += nz;
				}
			}
			m_Normals = new Vector3[m_Vertices.Length];
			for (int i = 0; i < m_Normals.Length; i++)
			{
				float len = (float)Math.Sqrt(n[i * 3] * n[i * 3] + n[i * 3 + 1] * n[i * 3 + 1] + n[i * 3 + 2] * n[i * 3 + 2]);
				m_Normals[i] = len > 1e-12f ? new Vector3(n[i * 3] / len, n[i * 3 + 1] / len, n[i * 3 + 2] / len) : new Vector3(0f, 0f, 0f);
			}
		}

		internal Mesh Copy()
		{
			Mesh copy = new Mesh();
			copy.name = name;
			copy.m_Vertices = (Vector3[])m_Vertices.Clone();
			copy.m_Normals = (Vector3[])m_Normals.Clone();
			copy.m_UV = (Vector2[])m_UV.Clone();
			copy.m_UV2 = (Vector2[])m_UV2.Clone();
			foreach (KeyValuePair<int, Vector2[]> kv in m_OtherUVs)
				copy.m_OtherUVs[kv.Key] = (Vector2[])kv.Value.Clone();
			copy.m_Colors = (Color[])m_Colors.Clone();
			copy.m_Triangles = (int[])m_Triangles.Clone();
			copy.bounds = bounds;
			return copy;
		}
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Texture> s_GlobalTextures = new Dictionary<string, Texture>();

		// No shader is compiled here: a shader of that name.
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}

		public static void SetGlobalTexture(string name, Texture value)
		{
			s_GlobalTextures[name] = value;
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		private readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		private readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();

		public Shader shader { get; set; }

		public int renderQueue { get; set; } = 2000;

		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : string.Empty;
		}

		// Unity's old form taking a shader's source: the shader is named after the source's first quoted name.
		public Material(string contents)
		{
			string shaderName = string.Empty;
			if (contents != null)
			{
				int a = contents.IndexOf('"');
				int b = a >= 0 ? contents.IndexOf('"', a + 1) : -1;
				if (b > a)
					shaderName = contents.Substring(a + 1, b - a - 1);
			}
			shader = new Shader();
			shader.name = shaderName;
			name = shaderName;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			foreach (KeyValuePair<string, Color> kv in source.m_Colors) m_Colors[kv.Key] = kv.Value;
			foreach (KeyValuePair<string, float> kv in source.m_Floats) m_Floats[kv.Key] = kv.Value;
			foreach (KeyValuePair<string, Texture> kv in source.m_Textures) m_Textures[kv.Key] = kv.Value;
			foreach (KeyValuePair<string, Vector2> kv in source.m_Offsets) m_Offsets[kv.Key] = kv.Value;
			foreach (KeyValuePair<string, Vector2> kv in source.m_Scales) m_Scales[kv.Key] = kv.Value;
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		public void SetColor(string name, Color value) { m_Colors[name] = value; }

		public Color GetColor(string name)
		{
			Color value;
			return m_Colors.TryGetValue(name, out value) ? value : new Color(1f, 1f, 1f, 1f);
		}

		public void SetFloat(string name, float value) { m_Floats[name] = value; }

		public void SetTexture(string name, Texture value) { m_Textures[name] = value; }

		public Texture GetTexture(string name)
		{
			Texture value;
			return m_Textures.TryGetValue(name, out value) ? value : null;
		}

		public void SetTextureOffset(string name, Vector2 value) { m_Offsets[name] = value; }

		public Vector2 GetTextureOffset(string name)
		{
			Vector2 value;
			return m_Offsets.TryGetValue(name, out value) ? value : new Vector2(0f, 0f);
		}

		// Nothing is drawn: the pass is always ready.
		public bool SetPass(int pass)
		{
			return true;
		}
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;
	}

	// Editor gizmos: never drawn here.
	public static class Gizmos
	{
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	// Immediate low-level drawing: nothing is drawn here.
	public static class GL
	{
		public const int LINES = 1;
		public const int QUADS = 7;

		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void Color(Color c) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
	}
}
