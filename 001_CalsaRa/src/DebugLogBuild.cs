/*
 * Shows logged text in an on-screen scrollable box while the game runs. The static Log call
 * creates a GameObject carrying this component the first time it is needed. Messages gather in
 * shared static text, and OnGUI draws that text with a Clear button. Destroying the object resets
 * the flag and clears the text.
 */
using UnityEngine;

public sealed class DebugLogBuild : MonoBehaviour
{
    private static bool s_IsStarted = false;
    private static string s_DebugText = string.Empty;

    private Rect m_Rect;
    private Vector2 m_Scroll;

    public static void Log(string str)
    {
        DebugLogBuild.CheckGameObj();
        // New messages are prepended, so the latest one appears at the top, separated from older
        // ones by a blank line.
        DebugLogBuild.s_DebugText = str + "\n\n" + DebugLogBuild.s_DebugText;
    }

    private static void Clear()
    {
        DebugLogBuild.s_DebugText = string.Empty;
    }

    private static void CheckGameObj()
    {
        if(!DebugLogBuild.s_IsStarted)
        {
            GameObject go = new GameObject("DebugLogAndroid");
            go.AddComponent<DebugLogBuild>();
            DebugLogBuild.s_IsStarted = true;
        }
    }

    private void Start()
    {
        this.m_Rect = new Rect(5,5,Screen.width*0.4f,Screen.height*0.5f);
        DebugLogBuild.s_IsStarted = true;
    }

    private void OnDestroy()
    {
        DebugLogBuild.s_IsStarted = false;
        DebugLogBuild.Clear();
    }

    void OnGUI()
    {
        // While the text is empty nothing is drawn, not even the Clear button.
        if(string.IsNullOrEmpty(DebugLogBuild.s_DebugText)) return;

        GUI.depth = -1;
        GUILayout.BeginArea(this.m_Rect,GUI.skin.box);

        if(GUILayout.Button("Clear"))
        {
            DebugLogBuild.Clear();
        }

        this.m_Scroll = GUILayout.BeginScrollView(this.m_Scroll);
        GUILayout.Label(DebugLogBuild.s_DebugText);
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }
}
