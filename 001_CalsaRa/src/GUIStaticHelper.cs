/*
 * Provides static wrappers over Unity's GUILayout that give labels, buttons, boxes and text fields
 * a common minimum size of 50 high and 100 wide. Title and Subtitle centre an uppercased label
 * between flexible spaces, and Title adds a 50-pixel gap after it. ChangeLevelZone draws a
 * minus/plus row and returns the adjusted level without bounds. The two ref-based field methods
 * draw, on iPhone, an invisible button that opens the native keyboard. A field id and a shared
 * selected id decide which field receives the keyboard text; other platforms draw the ordinary
 * GUILayout field.
 */
using UnityEngine;

using JalbeVio;

//================================================================================
//
//
//--------------------------------------------------------------------------------
/// <summary>
/// Static GUI helper class for defining a standardized size for GUI elements
/// </summary>
//--------------------------------------------------------------------------------
public static class GUIStaticHelper
{
    //================================================================================
    //
    // CONSTANTS, STATIC & READONLY
    //
    //--------------------------------------------------------------------------------
    public const float c_ButtonWidth = 100;
    public const float c_ButtonHeight = 50;

    //================================================================================
    //
    // UTILS
    //
    //--------------------------------------------------------------------------------
    public static void Title(string title, bool decoration)
    {
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        if (decoration)
        {
            // Decoration wraps the uppercased text, so "Upgrades" shows as "### UPGRADES ###".
            Label(string.Format("### {0} ###", title.ToUpper()));
        }
        else
        {
            Label(title.ToUpper());
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        // The gap after a title is one button height.
        GUILayout.Space(c_ButtonHeight);
    }

    //--------------------------------------------------------------------------------
    public static void Subtitle(string title, bool decoration)
    {
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        if (decoration)
        {
            Label(string.Format("== {0} ==", title.ToUpper()));
        }
        else
        {
            Label(title.ToUpper());
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    //--------------------------------------------------------------------------------
    public static void SmallTitle(string title, bool decoration)
    {
        // Not wrapped in a horizontal group with flexible space, so unlike Title and Subtitle it
        // isn't centred.
        if (decoration)
        {
            Label(string.Format("- {0} -", title.ToUpper()));
        }
        else
        {
            Label(title.ToUpper());
        }
    }

    //--------------------------------------------------------------------------------
    public static void Label(string label)
    {
        GUILayout.Label(label, GUILayout.MinHeight(c_ButtonHeight));
    }

    //--------------------------------------------------------------------------------
    public static bool Button(string label)
    {
        return GUILayout.Button(label, GUILayout.MinHeight(c_ButtonHeight), GUILayout.MinWidth(c_ButtonWidth));
    }

    //--------------------------------------------------------------------------------
    public static void Box(string label)
    {
        GUILayout.Box(label, GUILayout.MinHeight(c_ButtonHeight), GUILayout.MinWidth(c_ButtonWidth));
    }

    //--------------------------------------------------------------------------------
    public static void Box(Texture2D texture)
    {
        // Texture boxes are fixed at 50x50, with both minimum and maximum set to the button
        // height.
        GUILayout.Box(texture, GUILayout.MinHeight(c_ButtonHeight), GUILayout.MaxHeight(c_ButtonHeight),
            GUILayout.MinWidth(c_ButtonHeight), GUILayout.MaxWidth(c_ButtonHeight));
    }

    //--------------------------------------------------------------------------------
    public static string TextField(string label)
    {
        // Stretches to the available width at a fixed 50 height.
        return GUILayout.TextField(label, GUILayout.ExpandWidth(true), GUILayout.Height(c_ButtonHeight));
    }

    //--------------------------------------------------------------------------------
    public static int ChangeLevelZone(string label, int level)
    {
        GUILayout.BeginHorizontal();
        Label(label);
        GUILayout.FlexibleSpace();

        if (Button("-"))
        {
            // Each click moves the level by exactly one, with no limits; callers clamp the result.
            --level;
        }

        GUILayout.Space(10);
        Label(level.ToString());
        GUILayout.Space(10);

        if (Button("+"))
        {
            ++level;
        }
        GUILayout.EndHorizontal();

        return level;
    }

    //--------------------------------------------------------------------------------
    public static bool TextField(ref string txt, short fieldId, ref short fieldSelected,
                                   ref TouchScreenKeyboard keyboard, params GUILayoutOption[] options)
    {
        // True only on the frame the native keyboard is opened.
        bool opened = false;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Color contentBefore = GUI.contentColor;
            // Fully transparent colours hide the button so that only the label drawn over it
            // shows.
            GUI.contentColor = new Color(0, 0, 0, 0);
            Color backgroundBefore = GUI.backgroundColor;
            GUI.backgroundColor = new Color(0, 0, 0, 0);
            if (GUILayout.Button(string.Empty, options))
            {
                keyboard = TouchScreenKeyboard.Open(txt, TouchScreenKeyboardType.Default, false, false, false);
                // Records which field owns the keyboard, so other fields sharing fieldSelected
                // stop mirroring its text.
                fieldSelected = fieldId;
                opened = true;
            }
            if (keyboard != null && fieldSelected == fieldId)
            {
                // While this field owns the keyboard, txt follows the keyboard text on every GUI
                // pass.
                txt = keyboard.text;
            }
            GUI.contentColor = contentBefore;
            GUI.backgroundColor = backgroundBefore;

            // The last rect is the hidden button's, so the text appears exactly where the player
            // taps.
            Rect touchRect = GUILayoutUtility.GetLastRect();
            GUI.Label(touchRect, txt);
        }
        else
        {
            txt = GUILayout.TextField(txt, options);
        }

        return opened;
    }

    //--------------------------------------------------------------------------------
    public static bool PasswordField(ref string txt, short fieldId, ref short fieldSelected,
                                     ref TouchScreenKeyboard keyboard, params GUILayoutOption[] options)
    {
        bool opened = false;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Color contentBefore = GUI.contentColor;
            GUI.contentColor = new Color(0, 0, 0, 0);
            Color backgroundBefore = GUI.backgroundColor;
            GUI.backgroundColor = new Color(0, 0, 0, 0);
            if (GUILayout.Button(string.Empty, options))
            {
                // Same as TextField except the final Open argument, which asks for a secure
                // keyboard.
                keyboard = TouchScreenKeyboard.Open(txt, TouchScreenKeyboardType.Default, false, false, true);
                fieldSelected = fieldId;
                opened = true;
            }
            if (keyboard != null && fieldSelected == fieldId)
            {
                txt = keyboard.text;
            }
            GUI.contentColor = contentBefore;
            GUI.backgroundColor = backgroundBefore;

            Rect touchRect = GUILayoutUtility.GetLastRect();
            // Shows one asterisk per character, so the length is visible but not the text.
            GUI.Label(touchRect, new string('*', txt.Length));
        }
        else
        {
            txt = GUILayout.PasswordField(txt, '*', options);
        }

        return opened;
    }
}
