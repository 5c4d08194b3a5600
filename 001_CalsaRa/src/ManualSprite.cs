/*
 * A sprite whose mesh is given by hand: a cut piece of a tk2d sprite (the halves of a sliced
 * enemy). It keeps the sprite it was cut from (collection and id), its colour and scale, and
 * rebuilds its mesh from the given vertices, uvs and indices: vertices times scale, one colour.
 */
using UnityEngine;

public class ManualSprite : MonoBehaviour
{
    #region Members
    [SerializeField]
    private tk2dSpriteCollectionData m_Collection;
    private int m_SpriteId;
    private Color m_Color = Color.white;
    private Vector3 m_Scale = Vector3.one;

    private Vector3[] m_Vertices = new Vector3[0];
    private Vector2[] m_UVs = new Vector2[0];
    private int[] m_Indices = new int[0];
    private Mesh m_Mesh;
    #endregion

    #region Public Methods
    public void SetSprite(int spriteId)
    {
        m_SpriteId = spriteId;
    }

    public void SetSprite(string spriteName)
    {
        if (m_Collection != null)
            m_SpriteId = m_Collection.GetSpriteIdByName(spriteName);
    }

    public void SetMeshDatas(Vector3[] vertices, Vector2[] uvs, int[] indices)
    {
        m_Vertices = vertices != null ? (Vector3[])vertices.Clone() : new Vector3[0];
        m_UVs = uvs != null ? (Vector2[])uvs.Clone() : new Vector2[0];
        m_Indices = indices != null ? (int[])indices.Clone() : new int[0];
        Build();
    }
    #endregion

    #region Properties
    public Color color
    {
        get { return m_Color; }
        set
        {
            m_Color = value;
            Build();
        }
    }

    public Vector3 scale
    {
        get { return m_Scale; }
        set
        {
            m_Scale = value;
            Build();
        }
    }
    #endregion

    #region Helper Methods
    private void Build()
    {
        if (m_Mesh == null)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null)
                filter = gameObject.AddComponent<MeshFilter>();
            if (GetComponent<MeshRenderer>() == null)
                gameObject.AddComponent<MeshRenderer>();
            m_Mesh = new Mesh();
            filter.sharedMesh = m_Mesh;
        }

        Vector3[] vertices = new Vector3[m_Vertices.Length];
        Color[] colors = new Color[m_Vertices.Length];
        for (int i = 0; i < vertices.Length; ++i)
        {
            Vector3 v = m_Vertices[i];
            vertices[i] = new Vector3(v.x * m_Scale.x, v.y * m_Scale.y, v.z * m_Scale.z);
            colors[i] = m_Color;
        }

        m_Mesh.Clear();
        m_Mesh.vertices = vertices;
        m_Mesh.uv = m_UVs;
        m_Mesh.colors = colors;
        m_Mesh.triangles = m_Indices;
        m_Mesh.RecalculateBounds();
    }
    #endregion
}
