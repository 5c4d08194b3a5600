/*
 * Builds the in-game help overlay from a prefab and toggles a touch-driven tutorial mode on the
 * shared TouchManager. The constructor places the prefab under the game state's root. It wires a
 * help button and a hidden mask that holds localized text and a back button, creates the tutorial
 * box touchables, then deactivates everything. Initialize shows the root and registers only the
 * help button. OnTapped, reached from the help or the back button, flips the mode and swaps which
 * touchables are registered, while Shutdown hides the overlay and unregisters them all.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

public sealed class InGameTutorial : XKObject
{
    //
    // Constants
    //

    private const  float  c_HelpButtonThreshold = 60.0f;
    /// <summary>
    /// Fixed screen positions for the tutorial boxes, passed unchanged to the touchables built at
    /// the end of the constructor.
    /// </summary>
    private static readonly Vector3 c_BottomWagonTutoPos = new Vector3(512.0f, 40.0f, 0.0f);
    private static readonly Vector3 c_RightWagonTutoPos  = new Vector3(984.0f, 404.0f, 0.0f);
    private static readonly Vector3 c_EnergyBarsTutoPos  = new Vector3(100.0f, 768.0f, 0.0f);
    private static readonly Vector3 c_MapEatenTutoPos    = new Vector3(924.0f, 733.0f, 0.0f);

    // GameObject Name
    private const string c_HelpButtonName          = "HelpButton";
    private const string c_HelpButtonHighlightName = "HelpButton_H";
    private const string c_BackButtonName          = "BackButton";
    private const string c_MaskName                = "Mask";
    private const string c_MaskHighlightName       = "InGameTutorial002";
    private const string c_TutoTextName            = "Text";

    private const string c_PathToPrefab            = "Prefabs/Tutorial/InGameTutorial";

    /// <summary>
    /// Thickness of the two wagon boxes: the height of the bottom line box and the first size given
    /// to the right-hand column box.
    /// </summary>
    private const float  c_TutoWagonHeight         = 120.0f;
    private const float  c_TutoWagonMargin         = 40.0f;

    //
    // Members
    //

    private readonly InGameState          m_InGameState;
    private readonly GameObject           m_RootGO;
    private readonly TouchManager         m_TouchManager;
    private readonly tk2dBaseSprite       m_HelpButton;
    private readonly GameObject           m_BackButton;
    private readonly GameObject           m_MaskGO;
    private readonly DefaultTouchable[]   m_Touchables;
    private readonly DefaultTouchable     m_BackButtonTouchable;
    private readonly DefaultTouchable     m_HelpButtonTouchable;

    public InGameTutorial(InGameState ingameState)
    {
        m_InGameState = ingameState;
        // The touch manager's IsTutorialMode flag is the one piece of state this class flips in
        // OnTapped and reads back through Activated.
        TouchManager.GetInstance(out m_TouchManager);

        m_RootGO = Singleton<AssetManager>.Instance.InstantiatePrefab(c_PathToPrefab);

        if (m_RootGO.IsValid(c_PathToPrefab))
        {
            Transform parentTrans = ingameState.Root;
            Transform trans       = m_RootGO.transform;
            trans.parent = parentTrans;
            trans.position = Vector3.zero;

            m_HelpButton = trans.FindComponent<tk2dBaseSprite>(c_HelpButtonName);

            if (m_HelpButton.IsValid(c_HelpButtonName))
            {
                Transform helpTrans = m_HelpButton.transform;
                // The help button is briefly parented to the game root, given a world z of 2.1
                // (the mask below uses 2.0), then put back under the tutorial root; position is
                // set in world space, so its x and y stay as they were.
                helpTrans.parent = parentTrans;
                Vector3 helpPos = helpTrans.position;
                helpPos.z = 2.1f;
                helpTrans.position = helpPos;
                helpTrans.parent = trans;

                tk2dBaseSprite highlightHelp = helpTrans.FindComponent<tk2dBaseSprite>(c_HelpButtonHighlightName);

                if (highlightHelp.IsValid(c_HelpButtonHighlightName))
                {
                    highlightHelp.color = Constants.INTERFACE_GLOW_COLOR_BASE;
                }

                // Built at the button's world position after the z change, with a 60-unit
                // threshold, and calls OnTapped.
                m_HelpButtonTouchable = new DefaultTouchable("Help", helpTrans.position, c_HelpButtonThreshold, OnTapped);
            }

            m_MaskGO = trans.FindGameObject(c_MaskName, false);

            if (m_MaskGO.IsValid(c_MaskName))
            {
                Transform maskTrans = m_MaskGO.transform;
                maskTrans.position = new Vector3(0.0f, 0.0f, 2.0f);

                // This is done to avoid issue with localization with non present file
                tk2dTextMesh tutoText = maskTrans.FindComponent<tk2dTextMesh>(c_TutoTextName);

                if (tutoText.IsValid(c_TutoTextName))
                {
                    tutoText.SetupTk2dTextMesh(Localization.GetLocalizedText("ShowTuto"));
                }

                // Backbutton currently disabled
                tk2dTextMesh backButtonText = maskTrans.FindComponent<tk2dTextMesh>(c_BackButtonName);

                if (backButtonText.IsValid(c_BackButtonName))
                {
                    backButtonText.SetupTk2dTextMesh(Localization.GetLocalizedText("Back"));
                    m_BackButton = backButtonText.gameObject;
                    // The back button starts hidden and is shown by OnTapped only while tutorial
                    // mode is on.
                    m_BackButton.SetActive(false);
                    m_BackButtonTouchable = new LineTouchable("Back", backButtonText.transform.position, 150.0f, 100.0f, OnTapped);
                }

                m_MaskGO.SetActive(false);
            }

            // Tutorial boxes from top left
            m_Touchables = new DefaultTouchable[]
            {
                new LineTouchable   ("Tuto_Wagon", c_BottomWagonTutoPos, 800.0f, c_TutoWagonHeight, null),
                new ColumnTouchable ("Tuto_Wagon", c_RightWagonTutoPos,  c_TutoWagonHeight, 600.0f, null),
                new LineTouchable   ("Tuto_EnergyBars", c_EnergyBarsTutoPos, 200.0f, 160.0f, null),
                new DefaultTouchable("Tuto_MapEaten",   c_MapEatenTutoPos, 70.0f, null),
            };

            // Everything stays hidden until Initialize activates the root.
            m_RootGO.SetActive(false);
        }
    }

    //
    // Properties
    //

    public bool Activated
    {
        // Reads the shared flag, so it also reflects changes made elsewhere, such as
        // TutorialManager clearing it when an out-of-game tutorial closes.
        get { return m_TouchManager.IsTutorialMode; }
    }

    //
    // Methods
    //

    public override void Initialize()
    {
        base.Initialize();

        // Skips re-registering the help button when Initialize is called again while the root is
        // already active.
        if (m_RootGO.activeSelf)
        {
            return;
        }

        m_RootGO.SetActive(true);
        m_HelpButtonTouchable.RegisterAsTouchable(true);
    }

    public override void Shutdown()
    {
        base.Shutdown();

        // Returns early when already hidden, so a second Shutdown does no unregistering.
        if (!m_RootGO.activeSelf)
        {
            return;
        }

        m_RootGO.SetActive(false);

        if (m_MaskGO.activeSelf)
        {
            m_MaskGO.SetActive(false);
        }

        // All touchables are unregistered whatever the mode, since either the help button or the
        // back button and boxes may be registered at this point.
        RegisterTouchables(false);
        m_HelpButtonTouchable.RegisterAsTouchable(false);
        m_BackButtonTouchable.RegisterAsTouchable(false);
    }

    public void OnTapped()
    {
        // Value before the toggle. Example: with the mode off, inTutorial is false, so the help
        // button is unregistered, the back button and four boxes are registered, mask and back
        // button are shown, and the mode becomes true; a second tap reverses each step.
        bool inTutorial = m_TouchManager.IsTutorialMode;

        m_HelpButtonTouchable.RegisterAsTouchable(inTutorial);
        m_BackButtonTouchable.RegisterAsTouchable(!inTutorial);

        RegisterTouchables(!inTutorial);

        m_MaskGO.SetActive(!inTutorial);
        m_BackButton.SetActive(!inTutorial);
        m_TouchManager.IsTutorialMode = !inTutorial;
        // Pause is triggered with true both on entering and on leaving the mode.
        m_InGameState.TriggerPause(true);
    }

    //
    // Internals
    //

    private void RegisterTouchables(bool b)
    {
        // The array is built only when the prefab loaded, hence the null check.
        if(m_Touchables != null)
        {
            for (int i = 0; i < m_Touchables.Length; i++)
            {
                m_Touchables[i].RegisterAsTouchable(b);
            }
        }
    }
} // InGameTutorial
