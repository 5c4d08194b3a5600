/*
 * Main menu state: when its GUI prefab loads it attaches it under the state's Root and wires the
 * story, upgrades, connect and options buttons to requests for other menu states. It also wires
 * the quit sprite, tints its highlight child, and pushes the background back in depth. Entering
 * the state starts the menu music; Escape or the quit button ends the application.
 */
using UnityEngine;
using JalbeVio;

public sealed class MainMenuState : GameMenuState
{
    private const string c_DebugName = "Debug Text";
    private const string c_WorldMapName = "WorldMap";
    private const string c_UpgradesName = "Upgrades";
    private const string c_ConnectName = "Connect";
    private const string c_OptionsName = "Options";
    private const string c_BackgroundName = "Background";
    private const string c_QuitName = "Quit";
    private const string c_QuitHighlightName = "QuitH";

    /// <summary>
    /// Shared touch threshold for the four text buttons; the quit sprite uses the smaller
    /// c_QuitThreshold for both of its threshold arguments.
    /// </summary>
    private const float c_ButtonThreshold = 600.0f;
	private const float c_QuitThreshold = 150.0f;

	public MainMenuState()
	{
	}

	public override void Enter()
	{
		base.Enter();

        m_Owner.SoundConfig.PlayMusic(SoundConfig.EAmbient.Menu);
	}

	public override void OnEscape()
	{
		Application.Quit();
	}

    protected override void OnGuiLoaded(GameObject root)
    {
        base.OnGuiLoaded(root);
        // Reparenting under Root keeps the loaded GUI with this state's other objects.
        root.transform.parent = Root;

        CreateMenuElement(root, c_WorldMapName, OnStoryBtnPressed, c_ButtonThreshold);
        CreateMenuElement(root, c_UpgradesName, OnUpgradesBtnPressed, c_ButtonThreshold);
        CreateMenuElement(root, c_ConnectName, OnConnectBtnPressed, c_ButtonThreshold);
        CreateMenuElement(root, c_OptionsName, OnOptionsBtnPressed, c_ButtonThreshold);
        // The quit setup below runs only if a child named "Quit" is found, so a prefab without it
        // just has no quit button.
        var quit = Finder.FindTransform(root.transform, c_QuitName, false);
        if (quit.IsValid(c_QuitName))
        {
            SetupMenuElementSprite(quit, OnQuitBtnPressed, quit.position, c_QuitThreshold, c_QuitThreshold);

            // The highlight sprite is looked up under the quit transform rather than the whole
            // root.
            var quitH = Finder.FindComponent<tk2dBaseSprite>(quit, c_QuitHighlightName);
            if (quitH.IsValid(c_QuitHighlightName))
            {
                quitH.color = Constants.INTERFACE_GLOW_COLOR_BASE;
            }
        }

        var background = Finder.FindGameObject(root, c_BackgroundName);
        if (background.IsValid(c_BackgroundName))
        {
            // A z of 2 matches EZOrder.Background, placing the background behind the menu
            // elements.
            background.transform.position = new Vector3(0.0f, 0.0f, 2.0f);
        }
    }

    #region fonction communes switch ecran
    /// <summary>
    /// Sets the owner's city-change and random-level flags before requesting InGameState, so that
    /// state is asked for with both already set, along with a localized wait message.
    /// </summary>
    private void GoToInGamePlayerMap()
    {
        m_Owner.HasChangeCity = true;
        m_Owner.UseRandomLevel = true;
        AskForNewState<InGameState>(Localization.GetLocalizedText("PleaseWait"), true);
    }

    private void OnStoryBtnPressed()
    {
        AskForNewState<EarthMapState>();
    }

    private void OnUpgradesBtnPressed()
    {
        AskForNewState<UpgradesTreeState>();
    }

    private void OnConnectBtnPressed()
    {
        AskForNewState<ConnectMenuState>();
    }

    private void OnOptionsBtnPressed()
    {
        AskForNewState<OptionsMenuState>();
    }

    private void OnQuitBtnPressed()
    {
        Application.Quit();
    }
    #endregion

    /// <summary>
    /// Depth layers for this menu: lower values are nearer; Background equals the z used for the
    /// background object.
    /// </summary>
    public enum EZOrder : byte
    {
        Invalid = 0,
        Near = 1,
        Background = 2,
        Far = 3,
    }
}
