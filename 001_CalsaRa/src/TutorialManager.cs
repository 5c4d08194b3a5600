/*
 * Shows a tutorial prefab chosen by name and hides it again when its back button is tapped.
 * DisplayTutorialFor instantiates the prefab and wraps its back button text in a menu element that
 * calls HideTuto. It also registers the manager as a background touchable centred on the screen
 * middle, with empty callbacks. HideTuto undoes both registrations, clears tutorial mode for
 * tutorials shown outside the game, destroys the prefab and unloads unused assets.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

public sealed class TutorialManager : ManagerBase<TutorialManager>, ITouchable
{
    public const string   TUTORIAL_NAME_KEY = "Tuto_";
    private const string  c_PathToPrefabs     = "Prefabs/Tutorial/{0}";
    private const string  c_BackButtonName    = "BackButton";
    private const float   c_TouchThreshold    = 100.0f;
    private const float   c_TouchThresholdSqr = c_TouchThreshold * c_TouchThreshold;

    /// <summary>
    /// TouchedThreshold returns this squared length for the background touchable.
    /// </summary>
    private static readonly float   c_BackgroundTouchThresholdSqr = Constants.SCREEN_TOP_RIGHT.sqrMagnitude;
    private static readonly Vector3 c_TutoPos = new Vector3(0.0f, 0.0f, 2.0f);

    private GameObject                    m_Tuto;
    private MenuElement<VisualMenuElementText> m_TutoBackButton;
    private byte                          m_IsInGame;

    //
    // Ctor
    //

    private TutorialManager()
    {
    }

    //
    // Instance Creation
    //

    public static XKObject CreateInstance()
    {
        // Returns the instance already held in the singleton table; otherwise, when no creator is
        // registered for this type, it logs a warning and registers itself before constructing a
        // new manager.
        if (SingletonConstructor.ContainsInstance(typeof(TutorialManager)))
        {
            return SingletonConstructor.GetInstanceTable(typeof(TutorialManager));
        }
        else if (!SingletonConstructor.ContainsConstructor(typeof(TutorialManager)))
        {
            XKLog.Log("Warning", "TutorialManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
            SingletonConstructor.PushCreatorTable(typeof(TutorialManager), CreateInstance);
        }

        return new TutorialManager();
    }

    //
    // Accessors
    //

    public bool TutoDisplayed { get { return m_Tuto != null;} }

    //
    // Methods
    //

    public bool DisplayTutorialFor(string name, bool inGame)
    {
        // Outside the game, tutorials are skipped in debug mode; in game this check never blocks
        // them.
        if (!inGame && 
            MonoBehaviourPersistantSingleton<GameManager>.Instance.IsDebug)
        {
            return false;
        }

        // A name such as Tuto_Wagon passes and becomes the path Prefabs/Tutorial/Tuto_Wagon below.
        if (!name.StartsWith(TUTORIAL_NAME_KEY))
        {
            return false;
        }

        string path = string.Format(c_PathToPrefabs, name);
        m_Tuto = Singleton<AssetManager>.Instance.InstantiatePrefab(path);
        m_Tuto.transform.position = c_TutoPos;

        tk2dTextMesh backButtonTextMesh = m_Tuto.FindComponent<tk2dTextMesh>(c_BackButtonName);

        if (backButtonTextMesh.IsValid(c_BackButtonName))
        {
            m_TutoBackButton = new MenuElement<VisualMenuElementText>(HideTuto, new VisualMenuElementText(backButtonTextMesh), c_TouchThreshold);
            // Tapping this element calls HideTuto, the only path in this class that closes the
            // tutorial.
            m_TutoBackButton.RegisterTouchable(TouchManager.EPriority.TutorialButton);
        }

        MonoBehaviourPersistantSingleton<TouchManager>.Instance.RegisterTouchable(this, TouchManager.EPriority.TutorialBackground);
        // Stored as 1 or 0 and read only by HideTuto.
        m_IsInGame = inGame ? (byte)1 : (byte)0;

        return true;
    }

    private void HideTuto()
    {
        MonoBehaviourPersistantSingleton<TouchManager>.Instance.UnregisterTouchable(this);

        // Only out-of-game tutorials clear the shared tutorial mode; in game that flag is left to
        // InGameTutorial.OnTapped.
        if (m_IsInGame == 0)
        {
            MonoBehaviourPersistantSingleton<TouchManager>.Instance.IsTutorialMode = false;
        }

        m_TutoBackButton.UnregisterTouchable();
        m_TutoBackButton = null; // Ref on tk2d component

        GameObject.Destroy(m_Tuto);
        // Clearing the reference makes TutoDisplayed read false.
        m_Tuto = null;
        Resources.UnloadUnusedAssets();
    }

    #region ITouchable Implementation

    public Vector3  TouchableCenter { get { return Constants.SCREEN_MIDDLE; } }
    public Vector3  TouchPos { get; set;  }
    public Vector3  Velocity { get; set;  }
    public string   TouchableName { get { return "TutorialManager"; }  }
    public float    TouchedThreshold  { get { return c_BackgroundTouchThresholdSqr; } }
    public bool     IsTouched    { get; set; }
    public bool     HasTouchMoved { get; set; }
    public int      FingerId       { get; set; }
    public int      Priority       { get; set; }
    public bool     IsTouchable    { get; set; }
    public bool     IsSleeping     { get; set; }
    public bool     BeganTouchOutsideEnabled { get { return true; } }

    public void OnBeganTouch()  {   }
    public void OnReleaseTouch()  {   }
    /// <summary>
    /// The background handlers do nothing; the manager registers only to take touches behind the
    /// back button.
    /// </summary>
    public void OnTapped()  {   }

    public bool IsMine(ITouchable touchable)
    {
        // True only when the argument is this same manager; any other ITouchable casts to null and
        // compares false.
        return (touchable as TutorialManager) == this;
    }

    #endregion ITouchable Implementation

} // TutorialManager
