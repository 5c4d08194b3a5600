/*
 * Draws polylines with GL immediate mode after the camera renders. Callers register a point array
 * with CreateLines and keep the returned id to update, hide, show or erase that line. Each static
 * entry point first makes sure the main camera carries this component. Lines are stored as (id,
 * points) pairs in insertion order, and hidden ids sit in a separate list that is checked at draw
 * time. The shared material is built from inline shader source on the first draw and destroyed
 * when the application quits.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
 
using JalbeVio;


[RequireComponent(typeof(Camera))]
public sealed class LineRendererGL : MonoBehaviourPersistantSingleton<LineRendererGL> {
    // Members
    private static readonly int c_LineWidth = 2;

    private static Material s_LineMaterial;
    private bool m_DrawLine = false;
    /// <summary>
    /// Each entry keeps a reference to the caller's array, so changes the caller makes to that
    /// array show up at the next render without calling UpdateLines.
    /// </summary>
    private readonly List<System.Collections.Generic.KeyValuePair<int, Vector3[]>> m_Coord = new List<System.Collections.Generic.KeyValuePair<int, Vector3[]>>();
    /// <summary>
    /// Holds the last id handed out. Ids count up from 0 and start again only after EraseAllLines
    /// sets this back to -1; EraseLines leaves it unchanged.
    /// </summary>
    private int m_CoordId = -1;
    private readonly float m_WidthCoef = c_LineWidth * 0.5f;

    /// <summary>
    /// Hidden ids are matched by id at draw time and can include ids that are not, or are no
    /// longer, in m_Coord.
    /// </summary>
    private readonly System.Collections.Generic.List<int> m_CoordHided = new System.Collections.Generic.List<int>();

    /// <summary>
    /// Creates a line material.
    /// </summary>
    private static void CreateLineMaterial() {
        if (!s_LineMaterial) {
            s_LineMaterial = new Material(@"Shader ""Lines/Colored Blended"" {
                SubShader { Pass {
                   BindChannels { Bind ""Color"",color }
                   Blend SrcAlpha OneMinusSrcAlpha
                   ZWrite Off Cull Off Fog { Mode Off }
                } } }"
            );
            s_LineMaterial.hideFlags = HideFlags.HideAndDontSave;
            s_LineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        }
    }

    private static void CheckInstance() {
        // Camera.main is used, so the component lands on the camera tagged as main.
        if (Camera.main.GetComponent<LineRendererGL>() == null) {
            Camera.main.gameObject.AddComponent<LineRendererGL>();
        }
    }

    /// <summary>
    /// Destroys the line material when the application quits.
    /// </summary>
    void OnApplicationQuit() {
        Object.DestroyImmediate(s_LineMaterial);
    }
 
    /// <summary>
    /// Called to draw after the scene is rendered - where lines are drawn.
    /// </summary>
    void OnPostRender() {
        // Only CreateLines turns drawing on and only EraseAllLines turns it off, so erasing lines
        // one at a time leaves this pass running over an empty list.
        if (!m_DrawLine) {
            return;
        }
        
        CreateLineMaterial();
        // Apply the line material
        GL.PushMatrix();
        s_LineMaterial.SetPass(0);

        GL.Color(new Color(1f, 1f, 1f, 1));
 
        // c_LineWidth is the constant 2, so the quad branch is the one that runs.
        if (c_LineWidth == 1) {
            GL.Begin(GL.LINES);
            for (int i = 0; i < m_Coord.Count; i++) {
                if (m_CoordHided.Contains(m_Coord[i].Key)) {
                    continue;
                }

                if (m_Coord[i].Value == null) {
                    continue;
                }

                // Each pair of neighbouring points makes one segment, so n points give n - 1
                // segments, and an array with fewer than two points draws nothing.
                for (int a = 0; a < m_Coord[i].Value.Length - 1; a++) {
                    GL.Vertex3(m_Coord[i].Value[a].x, m_Coord[i].Value[a].y, m_Coord[i].Value[a].z);
                    GL.Vertex3(m_Coord[i].Value[a + 1].x, m_Coord[i].Value[a + 1].y, m_Coord[i].Value[a + 1].z);
                }
            }
            GL.End();
        }
        else {
            GL.Begin(GL.QUADS);
            for (int i = 0; i < m_Coord.Count; i++) {
                if (m_CoordHided.Contains(m_Coord[i].Key)) {
                    continue;
                }

                if (m_Coord[i].Value == null) {
                    continue;
                }

                for (int a = 0; a < m_Coord[i].Value.Length - 1; a++) {
                    // Builds (y1 - y0, x0 - x1, 0), which is perpendicular to the segment in the
                    // XY plane. Example: from (0,0) to (10,0) it gives (0,-10), normalized to
                    // (0,-1) and scaled by 1, so the quad corners are (0,1), (0,-1), (10,-1) and
                    // (10,1), a band 2 units wide. z is left out of the offset.
                    Vector3 diff = new Vector3(m_Coord[i].Value[a + 1].y, m_Coord[i].Value[a].x, 0) - new Vector3(m_Coord[i].Value[a].y, m_Coord[i].Value[a + 1].x, 0);
                    diff.Normalize();
                    Vector3 multipliedDiff = diff * m_WidthCoef;
                    GL.Vertex(m_Coord[i].Value[a] - multipliedDiff);
                    GL.Vertex(m_Coord[i].Value[a] + multipliedDiff);
                    GL.Vertex(m_Coord[i].Value[a + 1] + multipliedDiff);
                    GL.Vertex(m_Coord[i].Value[a + 1] - multipliedDiff);
                }
            }            
            GL.End();
        }

        GL.PopMatrix();
    }

    /// <summary>
    /// Stores the array, switches drawing on and returns the new id.
    /// </summary>
    public static int CreateLines(Vector3[] coord) {
        CheckInstance();

        var line = MonoBehaviourPersistantSingleton<LineRendererGL>.Instance;
        line.m_DrawLine = true;
        line.m_Coord.Add(new KeyValuePair<int, Vector3[]>(++line.m_CoordId, coord));
        return line.m_CoordId;
    }

    /// <summary>
    /// Replaces only the points. The hidden state is keyed by id and so carries over.
    /// </summary>
    public static void UpdateLines(int id, Vector3[] coord) {
        CheckInstance();
        var line = MonoBehaviourPersistantSingleton<LineRendererGL>.Instance;

        int i = GetListId(id);
        if (i < 0) {
            XKLog.Log("Error", string.Format("UpdateLines: LineGL {0} not found", id.ToString()));
            return;
        }

        line.m_Coord[i] = new KeyValuePair<int, Vector3[]>(line.m_Coord[i].Key, coord);
    }

    public static void EraseAllLines() {
        CheckInstance();
        var line = MonoBehaviourPersistantSingleton<LineRendererGL>.Instance;
        line.m_DrawLine = false;
        line.m_Coord.Clear();
        line.m_CoordHided.Clear();
        line.m_CoordId = -1;
    }

    /// <summary>
    /// Removes the entry by its current index. Its id stays in the hidden list if it was hidden.
    /// </summary>
    public static void EraseLines(int id) {
        CheckInstance();

        int i = GetListId(id);
        if (i < 0) {
            XKLog.Log("Error", string.Format("EraseLines: LineGL {0} not found", id.ToString()));
            return;
        }

        var line = MonoBehaviourPersistantSingleton<LineRendererGL>.Instance;
        line.m_Coord.RemoveAt(i);
    }

    /// <summary>
    /// Accepts any id, including ones that have not been created yet, which then start hidden.
    /// </summary>
    public static void HideLine(int id) {
        CheckInstance();

        var line = MonoBehaviourPersistantSingleton<LineRendererGL>.Instance;
        if (!line.m_CoordHided.Contains(id)) {
            line.m_CoordHided.Add(id);
        }
        else {
            XKLog.Log("Info", string.Format("HideLine: Line {0} is already hided", id.ToString()));
        }
    }

    public static void ShowLine(int id) {
        CheckInstance();

        var line = MonoBehaviourPersistantSingleton<LineRendererGL>.Instance;
        if (line.m_CoordHided.Remove(id)) {
            return;
        }

        XKLog.Log("Info", string.Format("ShowLine: Line {0} is already shown", id.ToString()));
    }

    /// <summary>
    /// Linear search from id to list index, returning -1 when absent. Indices shift after
    /// EraseLines, so callers keep ids rather than indices.
    /// </summary>
    private static int GetListId(int id) {
        CheckInstance();

        var line = MonoBehaviourPersistantSingleton<LineRendererGL>.Instance;
        for (int i = 0; i < line.m_Coord.Count; i++) {
            if (line.m_Coord[i].Key == id) {
                return i;
            }
        }
        return -1;
    }

    // Static function
    public static string LineShownToString() {
        CheckInstance();

        var sb = new StringBuilder("LinesShown:\n");
        var line = MonoBehaviourPersistantSingleton<LineRendererGL>.Instance;
        for (int i = 0; i < line.m_Coord.Count; i++) {
            if (line.m_CoordHided.Contains(line.m_Coord[i].Key)) {
                continue;
            }

            if (line.m_Coord[i].Value == null) {
                continue;
            }

            sb.Append(i);
            sb.Append(" ");
            for (int a = 0; a < line.m_Coord[i].Value.Length; a++) {
                sb.Append(line.m_Coord[i].Value[a]);
                sb.Append(" ## ");
            }
            sb.Append("\n");
        }

        return sb.ToString();
    }
}
