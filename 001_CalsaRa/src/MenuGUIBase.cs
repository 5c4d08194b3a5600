using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

//----------------------------------------------------------------------------
// MenuGUIBase
//----------------------------------------------------------------------------

public abstract class MenuGUIBase : XKBehaviour
{
    //
    // Enums
    //

    [System.Flags]
    public enum EBools : byte
    {
        None            = (byte)0,              // 0000 0000      0
        Shutdown        = (byte)(1 << 0),       // 0000 0001      1
        IsShutdownFrame = (byte)(1 << 1),       // 0000 0010      2
        ActivityShown   = (byte)(1 << 2),       // 0000 0100      4
        Count           = 5
    }

    //
    // Constants
    //
    protected static readonly float c_BorderX = 50.0f;
    protected static readonly float c_BorderY = 20.0f;
    private static readonly  float c_HScale   = Screen.height / 768.0f;
    private static readonly  float c_WStart   = (Screen.width - 1024.0f * c_HScale) * 0.5f;

    // Since the GUI is 1024*768
    // We use a scaleMatrix to adapt it to various Ratio, tablets
    // generally have a 768px height device
    private static readonly Vector3 c_GuiScale = new Vector3(c_HScale, c_HScale, 1.0f);
    private static readonly Vector3 c_GuiPos   = new Vector3(c_WStart, 0.0f, 0.0f);

    // Path to GUI Skin
    private const string c_PathToSkin = "Skins/OptionsPopupSkin";

    // Since popup may use the same resolution set every font size to 20
    private const int c_FontSize = 20;

    private static readonly float c_Width = 1024.0f - tk2dExtension.Tk2dToScreenUnitX(c_BorderX);

    private static GUISkin s_Skin;

    private static GUIStyle s_AreaStyle;
    private static GUIStyle s_LabelFieldStyle;

    // Store trailing top space to avoid recalculating it multiple times per frame
    private float m_TopSpace;

    //
    // Fields
    //
    protected Rect   m_PopupArea;
    protected string m_Message;
    private string   m_Close;
    protected byte   m_BoolsMask;

    //
    // Event
    //
    public System.Action OnCloseGUIEvent { get; set; }


    //
    // MonoBehaviour functions
    //

    protected override void Awake()
    {
        base.Awake();

        // Get various popup properties
        float height = 768.0f - tk2dExtension.Tk2dToScreenUnitY(AreaHeight);
        m_TopSpace  = 768.0f - height;
        Rect areaRect = new Rect((1024.0f - c_Width) * 0.5f, 0.0f, c_Width, height);
        m_PopupArea       = areaRect;

        // GUI should be hidden at awake
        ActivateGUI(false);

        // Since LoadDictionnary is done in Awake from Singleton groupe, the text may not be ready at instatiation
        // Set it to empty now
        m_Message = string.Empty;
        m_Close   = Localization.GetLocalizedText(CloseButtonText);

        // Only Load the skin the first time we instantiate a MenuBase object
        if (s_Skin == null)
        {
            s_Skin = Singleton<AssetManager>.Instance.LoadResource<GUISkin>(c_PathToSkin);

            if (s_Skin.IsValid(c_PathToSkin))
            {
                s_AreaStyle        = s_Skin.GetStyle("BoxBG");
                s_LabelFieldStyle  = s_Skin.GetStyle("FieldLabel");

                //
                // As this skin will be common for all MenuGUI, setup font size
                //

                s_Skin.label.fontSize      = c_FontSize;
                s_Skin.label.alignment     = TextAnchor.MiddleCenter;
                s_Skin.label.wordWrap      = false;

                s_Skin.box.fontSize        = c_FontSize;
                s_Skin.box.alignment       = TextAnchor.MiddleCenter;

                s_Skin.textField.fontSize  = c_FontSize;
                s_Skin.textField.alignment = TextAnchor.MiddleLeft;

                s_Skin.button.fontSize     = c_FontSize;
                s_Skin.button.alignment    = TextAnchor.MiddleCenter;
                s_Skin.button.wordWrap     = true;

                s_LabelFieldStyle.fontSize  = c_FontSize;
                s_LabelFieldStyle.alignment = TextAnchor.MiddleRight;
            }
        }
    }

    protected override void Update()
    {
        base.Update();

        if (IsBool(EBools.Shutdown))
        {
            if (IsBool(EBools.IsShutdownFrame))
            {
                ActivateGUI(false);

                if (OnCloseGUIEvent != null)
                {
                    OnCloseGUIEvent();
                }
            }
            else
            {
                SetBool(EBools.IsShutdownFrame, true);
            }
        }
    }

    //
    // Gui Rendering
    //
    private void OnGUI()
    {
        // Setup the gui skin
        GUI.skin   = s_Skin;
        GUI.matrix = Matrix4x4.TRS(c_GuiPos, Quaternion.identity, c_GuiScale);

        // Draw background image BoxContainer
        GUILayout.BeginArea(m_PopupArea, s_AreaStyle);
        GUILayout.BeginVertical();

        // Stop interraction with gui while waiting for popup closure
        GUI.enabled = !IsBool(EBools.ActivityShown);

        GUILayout.FlexibleSpace();

        GUILayout.Space(m_TopSpace);

        DrawGUI();

        // Message
        GUIStaticHelper.Label(m_Message);

        // Back button
        GUI.enabled = GUI.enabled && CloseButtonEnabled;

        if (Button(m_Close))
        {
            ShutdownGUI();
        }

        GUILayout.FlexibleSpace();
        GUI.enabled = true;
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    //
    // Virtual functions
    //

    // Onclick or any other event that triggers this popup
    protected abstract void OnActivation();

    // Bundle of "GUILayout.Box", "GUILayout.Button", "GUILayout.Label" that will be displayed in the popup
    protected abstract void DrawGUI();


    protected virtual float  AreaHeight      { get { return c_BorderY; } }
    protected virtual string CloseButtonText { get { return "Back"; }    }
    protected virtual bool   CloseButtonEnabled { get { return true; } }

    // Default behavior
    public void ActivateGUI(bool b = true)
    {
        if (gameObject.activeSelf == b)
        {
            return;
        }

        gameObject.SetActive(b);

        if (b)
        {
            SetBool(EBools.Shutdown, false);
            OnActivation();
        }
    }

    protected virtual void ShutdownGUI()
    {
        SetBool(EBools.Shutdown, true);
        SetBool(EBools.IsShutdownFrame, false);
    }

    //
    // Bools
    //

    protected bool IsBool(EBools b)
    {
        return (m_BoolsMask & (byte)b) == (byte)b;
    }

    protected void SetBool(EBools b, bool value)
    {
        if (value)
        {
            m_BoolsMask |= (byte)b;
        }
        else
        {
            m_BoolsMask &= (byte)~(byte)b;
        }
    }

    //
    // Helpers
    //

    protected void StartActivity()
    {
        SetBool(EBools.ActivityShown, true);
        Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
        Handheld.StartActivityIndicator();
    }

    protected void StopActivity()
    {
        SetBool(EBools.ActivityShown, false);
        Handheld.StopActivityIndicator();
    }

    //
    // Wrappers
    //

    protected void Box(string label)
    {
        GUIStaticHelper.Box(label);
    }

    protected bool Button(string label)
    {
        return GUIStaticHelper.Button(label);
    }

    protected bool FieldButton(string label, float scaleHeight = 1)
    {
        return GUILayout.Button(label, GUILayout.Width(200), GUILayout.Height(scaleHeight * 50)); // Sprite scale are size in pixel, not tk2d world unit
    }

    protected static void FieldLabel(string label)
    {
        GUILayout.Label(label, s_LabelFieldStyle, GUILayout.Width(300), GUILayout.Height(50));
    }

    protected static int ChangeLevelZone(string label, int lvl)    
    {
        return GUIStaticHelper.ChangeLevelZone(label, lvl);
    }

    protected bool ToggleBox(string label, bool value)    
    {
        bool toggle = value;

        GUILayout.BeginHorizontal();
        {
            GUIStaticHelper.Label(label);
            GUILayout.FlexibleSpace();
            string check = toggle ? "X" : string.Empty;

            if (GUIStaticHelper.Button(check))
            {
                toggle = !toggle;
            }
        }
        GUILayout.EndHorizontal();

        return toggle;
    }
} // MenuGUIBase
