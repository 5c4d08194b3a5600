/*
 * Builds the credits text from a JSON resource each time the menu opens, shows it in a scroll view
 * under a localized title, and scrolls it down at a steady speed unless the player is scrolling by
 * touch. OnActivation joins the Header strings, each Body entry's Name and Values, and the Footer
 * strings into one block with blank-line separators. ShutdownGUI empties that text so the next
 * activation rebuilds it. LoadFile reads the resource and returns null when it is missing or
 * empty. When parsing fails it logs the error position and snippet.
 */
using System.Collections;
using System.Text;

using UnityEngine;

using JalbeVio;
using JalbeVio.Data;

//================================================================================
//
//
//--------------------------------------------------------------------------------
/// <summary>
/// GUI for Credits display
/// </summary>
//--------------------------------------------------------------------------------
public sealed class CreditsGUI : ScrollingMenuGUI
{
    //================================================================================
    //
    // CONSTANTS, STATIC & READONLY
    //
    //--------------------------------------------------------------------------------
    private const string c_FenmetraCreditsFile = "Localization/Credits";

    /// <summary>
    /// Scroll speed in scroll-position units per second; at 60 frames per second that is about
    /// 0.167 per frame.
    /// </summary>
    private const float c_Speed = 10f;

    //================================================================================
    //
    // FIELDS & PROPERTIES
    //
    //--------------------------------------------------------------------------------
    private string m_Title;
    /// <summary>
    /// Empty rather than null so DrawGUI has a label before the first activation.
    /// </summary>
    private string m_Content = string.Empty;

    //================================================================================
    //
    //  MONOBEHAVIOUR
    //
    //--------------------------------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
        m_Title = Localization.GetLocalizedText("Credits");
    }

    //--------------------------------------------------------------------------------
    protected override void LateUpdate()
    {
        base.LateUpdate();

        // Auto-scrolling stops while the player drags, so the two never fight over the position.
        if (m_TouchScrolling)
        {
            return;
        }

        m_ScrollPos.y += c_Speed * Time.deltaTime;
    }

    //--------------------------------------------------------------------------------
    protected override void DrawGUI()
    {
        GUIStaticHelper.Title(m_Title, false);
        BeginScrollView();

        GUILayout.Label(m_Content);

        EndScrollView();
    }

    //--------------------------------------------------------------------------------
    protected override void OnActivation()
    {
        base.OnActivation();

        // Load file
        Hashtable items = LoadFile(c_FenmetraCreditsFile);

        // If the loaded table isn't accepted, the previous content, empty after ShutdownGUI, stays
        // on screen.
        if (!items.IsValid(c_FenmetraCreditsFile))
        {
            return;
        }

        StringBuilder builder = new StringBuilder();

        // Expected layout: Header and Footer are arrays of strings, and Body is an array of
        // tables, each with a Name string and a Values string array.
        ArrayList arlist = (ArrayList)items["Header"];

        for (int i = 0; i < arlist.Count; ++i)
        {
            builder.AppendLine((string)arlist[i]);
        }

        // Two blank lines separate the header from the first body entry.
        builder.AppendLine().AppendLine();

        arlist = (ArrayList)items["Body"];

        for (int i = 0; i < arlist.Count; ++i)
        {
            Hashtable table = (Hashtable)arlist[i];

            builder.AppendLine((string)table["Name"]);

            ArrayList values = (ArrayList)table["Values"];

            for (int j = 0; j < values.Count; ++j)
            {
                builder.AppendLine((string)values[j]);
            }

            // A blank line follows each entry, and one more is added after the last before the
            // footer.
            builder.AppendLine();
        }

        builder.AppendLine();

        arlist = (ArrayList)items["Footer"];

        for (int i = 0; i < arlist.Count; ++i)
        {
            builder.AppendLine((string)arlist[i]);
        }

        m_Content = builder.ToString();
    }

    //--------------------------------------------------------------------------------
    protected override void ShutdownGUI()
    {
        base.ShutdownGUI();
        // Clearing here makes the next OnActivation rebuild the text from the file.
        m_Content = string.Empty;
    }

    //--------------------------------------------------------------------------------
    private Hashtable LoadFile(string file)
    {
        //= load file from resources.
        TextAsset textAsset = Singleton<JalbeVio.Asset.AssetManager>.Instance.LoadResource<TextAsset>(@file);

        // does the file exist?
        if ((null == textAsset) || string.IsNullOrEmpty(textAsset.text))
        {
            XKLog.Log("Warning", "Empty credits file");
            return null;
        }

        // parse the thing!
        // the hashtable contains a lot of hashtables
        // the arraylist contains a list of hashtables and
        // all that contain a list of strings.
        Hashtable hash = CollectionSerializer.HashtableFromJson(textAsset.text);

        // On a parse failure the error is logged but the table from HashtableFromJson is still
        // returned, and the caller's IsValid check decides.
        if (!MiniJson.LastDecodeSuccessful())
        {
            XKLog.Log("Error", "CreditsGUI :: LoadFile -> Parsing failed at " + MiniJson.GetLastErrorIndex() + ":\n" +
                MiniJson.GetLastErrorSnippet());
        }

        return hash;
    }
}
