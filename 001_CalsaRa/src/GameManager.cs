/*
 * Acts as the game's single controller: Awake sets logging, platform settings, singletons, cameras
 * and a fader-backed state machine, and Initialize then runs a coroutine that builds the systems,
 * popups and factories. That coroutine also parses the city and level XML, registers the save
 * layout, loads saved progress, starts a location lookup and registers every game state, and only
 * then raises IsInitialized. Each frame, Update and LateUpdate drive input, sound, ads and the
 * state machine, and the state machine is held back while pause layer 0 is paused. Coins, level,
 * level id and most counters live as SaveManager keys that the properties read and write. Runtime
 * switches are bits of m_BoolsMask, read and written through IsBool and SetBool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using UnityEngine;

using JalbeVio;
using JalbeVio.Asset;
using JalbeVio.Net;
using JalbeVio.Pause;
using JalbeVio.Sound;
using CalsaRa;



public sealed class GameManager : MonoBehaviourManagerBase<GameManager>, IFSMOwner<GameManager>
{
	#region Constants
	
	private const           int      c_LevelScore          = 200; // Points given at the end of a level
	/// <summary>
	/// Each Level built in RetrieveWorlds receives these two values, and c_LevelCredits also sets
	/// the per-level credit rate in ReachMaxCredits.
	/// </summary>
	public  const           int      c_LevelCredits        = 2;   // Credits given at the end of a level

	private const	        int      c_BonusLevelScore     = 100; // Points given at the end of a bonus level
	public  const			int      c_BonusLevelCredits   = 1;   // Credits given at the end of a bonus level

	private	const			string	 c_CameraMainName			= "Camera_Main";
	private	const			string	 c_CameraMapName			= "Camera_Map";
	private	const			string	 c_CameraGUIName			= "Camera_GUI";
	private	const			string	 c_CameraGrabName			= "Camera_Grab";

	private	const			string	 c_FaderPrefabPath			= "Prefabs/Utilities/Fader";
	private const 			string 	 c_PopupYesNoPrefabPath		= "Prefabs/Interface/PopupYesNo";
	private const 			string 	 c_PopupOkPrefabPath		= "Prefabs/Interface/PopupOk";
	private const 			string 	 c_PopupInfoPrefabPath		= "Prefabs/Interface/PopupInfo";
	
	/// <summary>
	/// Resources path without an extension; RetrieveWorlds loads it as a TextAsset and parses its
	/// text as XML.
	/// </summary>
	private	const			string	 c_PathToWorldsFile			= "Config/WorldSC";

	/// <summary>
	/// Used as the default NuclearBatteriesCount, as the number of
	/// EquipAlreadySaw_/EquipAlreadyUsed_ key pairs, and as the starting capacity of the home place
	/// list.
	/// </summary>
	private	const			int		 c_DefaultBatteriesCount	= 5;

	/// <summary>
	/// Time budget in seconds for CheckTime, roughly one frame at the 60 fps target that Awake
	/// sets.
	/// </summary>
	private const 			float 	 c_FrameMaxDuration			= 0.016f;

	/// <summary>
	/// Assigned to Uninput.ContinuousFingerTolerance when the game initializes.
	/// </summary>
	private const 			float 	 c_FingerToleranceBase 	= 4f;

	#endregion



	#region Members	- Serialized

	[SerializeField] private float m_SplashScreenDuration = 2f;
	[SerializeField] private bool  m_WaitSplashScreenDuration = true;
	[SerializeField] private bool  m_DisplayVersionNumber = true;

	/// <summary>
	/// When false, RetrieveWorlds skips every InterestZone node, so each level receives an empty
	/// interest zone array.
	/// </summary>
	[SerializeField] private bool m_InterestZoneAllowed = true;

	/// <summary>
	/// Passed to every factory constructor, and it also turns warning and info logs off in the
	/// editor.
	/// </summary>
	[SerializeField] private bool m_DeviceSimulated = false;
	/// <summary>
	/// When true, InitializeTk2D switches tk2d to the "2x" platform on tall screens.
	/// </summary>
	[SerializeField] private bool m_AtlasPlatformDependent = false;

	[SerializeField] private bool m_UseXInput = false;
	
	[SerializeField] private bool m_Profiling = false;
	
	/// <summary>
	/// SystemLanguage.Unknown makes InitializeLocalization skip loading a language.
	/// </summary>
	[SerializeField] private SystemLanguage m_Language = SystemLanguage.English;
	
	[SerializeField] private bool m_SocialSimulated = false;

	[SerializeField] private bool m_ConnectionDisabled = false;
	[SerializeField] private bool m_ConnectionSimulated = false;
	
	[SerializeField] private bool m_CheatAvailable = false;

	#endregion



	#region Members	- Others

	// Core
	private GameFSM								m_GameFSM = null;
													
	
	// Singletons
	private Uninput								m_Uninput = null;
	/// <summary>
	/// Backing store for nearly every persisted value; the properties further down are thin
	/// wrappers over its keys.
	/// </summary>
	private SaveManager							m_SaveManager = null;
	private TouchManager						m_TouchManager = null;
	private SoundManager						m_SoundManager = null;
	private PauseManager						m_PauseManager = null;
	private CoroutineManager					m_CoroutineManager;
	private DownloadManager				m_DownloadManager;
	private AnalyticsManager					m_AnalyticsManager;
	private AdsManager							m_AdsManager;
	private IAPManager							m_IAPManager;
	
	// Systems
	private UpgradeSystem						m_UpgradeSystem = null;
	private EvolutionSystem						m_EvolutionSystem = null;
	private LaserSensibilityManager				m_LaserSensibilityManager = null;
	private EnemyStatsManager					m_EnemyStatsManager = null;
	private EquipmentManager					m_EquipmentManager = null;
	private SoundConfig							m_SoundConfig = null;
	private Highlighter							m_Highlighter = null;

	// Factories
	private Transform							m_FactoriesRoot = null;							// Root of the factories stuffs
	private SouthernCrossFactory				m_SouthernCrossFactory = null;
	private WagonFactory						m_WagonsFactory	= null;
	private VortexFactory						m_VortexFactory = null;
	private AIFactory							m_AIFactory = null;
	private SlotFactory							m_SlotFactory = null;
	private ExplosionFactory					m_ExplosionFactory = null;
	private EquipmentFactory					m_EquipmentFactory = null;
	private BehaviourFactory					m_EquipBehFactory = null;
	private DecorFactory						m_DecorFactory = null;
	private FXFactory							m_FXFactory = null;

	// Misc
	private readonly Camera[]					m_Cameras = new Camera[4];						// 0 is main camera, 1 is map camera, 2 is GUI camera, 3 is grab camera

	/// <summary>
	/// Keyed by each World node's id attribute, plus the "_Player" entry that the init coroutine
	/// adds after parsing.
	/// </summary>
	private Dictionary<string, City>			m_Cities = null;								// Every worlds of the game
	private City								m_ActiveCity = null;							// Current world
	/// <summary>
	/// Indexed by level id in the order the Level nodes appear in the XML.
	/// </summary>
	private Level[]								m_Levels;										// Every levels of the game
	/// <summary>
	/// Persisted as "CurrentLevelId"; OnLevelFinished can raise it to m_Levels.Length once the last
	/// level is won.
	/// </summary>
	private byte								m_CurrentLevelId;								// The level the player will battle to
	/// <summary>
	/// Returned by CurrentLevel instead of m_Levels whenever UseRandomLevel is set.
	/// </summary>
	private LevelRandom							m_RandomLevel;

	private PathEnemies							m_PathEnemies;

	private PopupYesNo							m_PopupYesNo = null;
	private PopupOk								m_PopupOk = null;
	private PopupInfo							m_PopupInfo = null;

	/// <summary>
	/// Cached copies of the "PlayerLevel" and "PlayerCoins" save keys; LoadSaves refreshes them and
	/// DeleteCurrentSave resets them.
	/// </summary>
	private byte								m_PlayerLevel;
	private byte								m_PlayerCoins;

	private EKindGPS							m_KindGPS = EKindGPS.DefaultGPSPosition;
	/// <summary>
	/// Starting coordinates, used until OnLocationSuccess overwrites them with a real fix.
	/// </summary>
	private double								m_PlayerLatitude = 45.999638d;
	private double								m_PlayerLongitude = -1.213936d;

	/// <summary>
	/// Realtime timestamp of the last point where CheckTime ran out of budget.
	/// </summary>
	private float								m_Timer;

	// Debug
	private DebugGUI							m_DebugGUI = null;
	/// <summary>
	/// Found by name in Awake; the IsDebug setter shows or hides it in debug builds only.
	/// </summary>
	private GameObject							m_FpsGO;



	// Bools
	private EBools								m_BoolsMask;

	#endregion



	#region Enums

	/// <summary>
	/// Each value is a single bit, so several flags can be set in m_BoolsMask at once.
	/// </summary>
	[Flags]
	public enum EBools : byte
	{
		None				= 0x0,
		IsInitialized		= 0x1,
		IsDebug				= 0x2,
		UseRandomLevel		= 0x4,

		HasChangeCity		= 0x8,
		DebugShowAllCities	= 0x10
	}


	
	public enum ELayer : byte
	{
		GUI = 9
	}


	
	public enum EKindGPS : byte
	{
		DefaultGPSPosition = 0,
		GivenGPSPosition = 1,
		UserGPSPosition = 2
	}


	
	public enum EZOrder : byte
	{
		Near = 0,
		Far = 1
	}
	
	
	public enum EGUIZOrder : byte
	{
		Near,
		Fader,
		Tutorial,
		Interface,
		Far
	}

	/// <summary>
	/// Values double as indices into m_Cameras, and Count (4) matches that array's length.
	/// </summary>
	public enum ECamera : byte
	{
		Main = 0,
		Map,
		GUI,
		Grab,
		Count
	}

	#endregion



	#region Accessors - Systems

	public S						GetState<S>()			where S : BaseState<GameManager>	{ return m_GameFSM.GetState<S>(); }
	public SoundConfig				SoundConfig			{	get { return m_SoundConfig; } }

	public UpgradeSystem			Upgrades			{	get { return m_UpgradeSystem; } }
	public EvolutionSystem			Evolution			{	get { return m_EvolutionSystem; } }
	public LaserSensibilityManager	LaserSensibilityMan	{	get { return m_LaserSensibilityManager; } }
	public EnemyStatsManager		EnemyStats			{	get { return m_EnemyStatsManager; } }
	public EquipmentManager			Equipments			{	get { return m_EquipmentManager; } }

	public SouthernCrossFactory		SouthernCrossFact	{ get { return m_SouthernCrossFactory; } }
	public WagonFactory				WagonFact			{ get { return m_WagonsFactory; } }
	public VortexFactory			VortexFact			{ get { return m_VortexFactory; } }
	public AIFactory				AIFact				{ get { return m_AIFactory; } }
	public SlotFactory				SlotFact			{ get { return m_SlotFactory; } }
	public ExplosionFactory			ExplosionFact		{ get { return m_ExplosionFactory; } }
	public EquipmentFactory			EquipmentFact		{ get { return m_EquipmentFactory; } }
	public BehaviourFactory			EquipBehFact		{ get { return m_EquipBehFactory; } }
	public DecorFactory				DecorFact			{ get { return m_DecorFactory; } }
	public FXFactory				FXFact				{ get { return m_FXFactory; } }

	#endregion



	#region Accessors



	public ICollection<City> Cities
	{
		// Live view of the dictionary values, so it includes the "_Player" city once
		// initialization has added it.
		get { return m_Cities.Values; }
	}
	
	
	
	/// <summary>
	/// With UseRandomLevel set, the random level always wins; otherwise an id past the end is
	/// clamped, so with 10 levels and m_CurrentLevelId 10 the level at index 9 is returned.
	/// </summary>
	public Level CurrentLevel
	{
		get
		{
			if( IsBool( EBools.UseRandomLevel ) )
				return m_RandomLevel;

			if( m_CurrentLevelId < m_Levels.Length )
				return m_Levels[ m_CurrentLevelId ];

			return m_Levels[ m_Levels.Length - 1 ];
		}
	}
	
	

	public bool HasFinishedAllLevels
	{
		// Becomes true once OnLevelFinished has advanced the id past the last index, which is also
		// when CurrentLevel starts clamping.
		get { return m_CurrentLevelId >= m_Levels.Length; }
	}
	
	
	
	public PopupYesNo PopupYN
	{
		get { return m_PopupYesNo; }
	}
	
	

	public PopupOk PopupOK
	{
		get { return m_PopupOk; }
	}
	
	
	
	public PopupInfo PopupI
	{
		get { return m_PopupInfo; }
	}



	public PathEnemies GetPath()
	{
		return m_PathEnemies;
	}
	
	

	public Highlighter GetHighlighter()
	{
		return m_Highlighter;
	}

	public byte PlayerLevel
	{
		get { return m_PlayerLevel; }
		set { m_PlayerLevel = value; }
	}

	
	
	public bool IsInitialized	{ get { return IsBool( EBools.IsInitialized ); } }
	public float SplashScreenDuration { get { return m_SplashScreenDuration; } }
	public bool WaitSplashScreenDuration { get { return m_WaitSplashScreenDuration; } }
	public bool ShouldDisplayVersionNumber { get { return m_DisplayVersionNumber; } }
	
	
	
	public bool		DeviceIsSimulated			{ get { return m_DeviceSimulated; } }

	public bool		UseXInput					{ get { return m_UseXInput; } }

	public bool		Profiling					{ get { return m_Profiling; } }

	public bool		SocialSimulated				{ get { return m_SocialSimulated; } }
	
	public bool		ConnectionDisabled			{ get { return m_ConnectionDisabled; } }
	public bool		ConnectionSimulated			{ get { return m_ConnectionSimulated; } }

	public bool		CheatAvailable				{ get { return m_CheatAvailable; } }



	// Flags
	public bool	HasChangeCity
	{
		get { return IsBool( EBools.HasChangeCity ); }
		set { SetBool( EBools.HasChangeCity, value ); }
	}



	public bool UseRandomLevel
	{
		get { return IsBool( EBools.UseRandomLevel ); }
		set { SetBool( EBools.UseRandomLevel, value ); }
	}



	public EKindGPS KindGps
	{
		get { return m_KindGPS; }
		set { m_KindGPS = value; }
	}
	


	// Methods	- Debug
	public void ActivateDebugGUI( bool b )
	{
		// m_DebugGUI is only created inside the init coroutine, so this needs initialization to
		// have run.
		m_DebugGUI.Activate( b );
	}



	public Camera GetCamera( ECamera cam )
	{
		// A slot stays null when FindCamera could not find or validate that camera.
		return m_Cameras[(int)cam];
	}

	
	
	public bool IsCurrentLevelCity( string cityId )
	{
		// Uses CurrentLevel, so past the last level this compares against the final level's city.
		return CurrentLevel.LevelCity.MarkerDatas.CityId.Equals( cityId );
	}
	

	public int LevelsCount	{ get { return m_Levels.Length; } }

	public int EnemyMax
	{
		get
		{
			// Largest EnemyCount over all levels; counts 3, 7 and 5 give 7, and no levels gives 0.
			int max = 0;
			for( int i = 0; i < m_Levels.Length; i++ )
			{
				int c = m_Levels[i].EnemyCount;
				if( max < c )
					max = c;
			}
			return max;
		}
	}
	
	

	public City ActiveCity { get { return m_ActiveCity; } }
	public double PlayerLatitude { get { return m_PlayerLatitude; } }
	public double PlayerLongitude { get { return m_PlayerLongitude; } }

	
	
	
	// Are
	public bool		IsBool						( EBools b )	{ return ( m_BoolsMask & b ) == b; }
	public bool		IsDebug						{ get { return IsBool( EBools.IsDebug ); } set {
																				// Setting the current value again does nothing, so
																				// the reload below runs only on a real change from
																				// debug to normal.
																				if( IsBool( EBools.IsDebug ) == value )
																					return;
																				
																				SetBool( EBools.IsDebug, value );
																				// The debug state is mirrored into
																				// SaveManager.DoNotSave.
																				m_SaveManager.DoNotSave = value;

																				// FPS (only for debug build)
																				if( Debug.isDebugBuild && m_FpsGO != null )
																					m_FpsGO.SetActive( value );

																				// Here we are leaving debug, clean up all debug settings
																				if( !value )
																				{
																					// The main save is read back from its file (nothing was
																					// written meanwhile), then LoadSaves reads coins, player
																					// level and level id from it and reloads home places
																					// and upgrades, which replaces values such as a
																					// cheat level id; the equipment manager is then
																					// reset.
																					m_SaveManager.GetSaveFile( m_SaveManager.MainSaveName ).LoadSave();
																					LoadSaves();
																					m_EquipmentManager.Reset();
																				}
																			} }
	public bool		DebugShowAllCities			{ get { return IsBool( EBools.DebugShowAllCities ); } set { SetBool( EBools.DebugShowAllCities, value ); } }

	#endregion
	
	
	
	#region Methods



	/// <summary>
	/// Sets or clears only the given bits; for example, clearing IsDebug on a mask of 0x7 leaves
	/// 0x5.
	/// </summary>
	private void SetBool( EBools refEnum, bool b )
	{
		if( b )
			m_BoolsMask |= refEnum;
		else
			m_BoolsMask &= ~refEnum;
	}
	
	
	/// <summary>
	/// Order matters here: creator tables and ad/IAP controllers are registered before the
	/// singletons are fetched, cameras are looked up before they are toggled, and the state machine
	/// exists only if the fader prefab loads.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();



		// ------ Construction table ------
		SingletonConstructor.PushCreatorTable( typeof(TutorialManager),		TutorialManager.CreateInstance );
		SingletonConstructor.PushCreatorTable( typeof(IAPManager),			IAPManager.CreateInstance );
		SingletonConstructor.PushCreatorTable( typeof(AnalyticsManager),	AnalyticsManager.CreateInstance );
		SingletonConstructor.PushCreatorTable( typeof(AdsManager),			AdsManager.CreateInstance );



		// Init
		m_PlayerLevel = 1;
		m_PlayerCoins = 0;

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.targetFrameRate = 60;
		// Background running is enabled only in the editor; device builds stop updating when they
		// lose focus.
		Application.runInBackground = Application.isEditor;
		
		XKLog.SetProjectName( "Laser Cross" );
		// True in the editor unless profiling or device simulation is on, and true in debug device
		// builds; release device builds log only errors, exceptions and the Google tag.
		bool logWarningsAndInfos = ( ( Application.isEditor && !m_Profiling && !m_DeviceSimulated ) || ( !Application.isEditor && Debug.isDebugBuild ) );
		XKLog.EnableLogType( "Error", true );
		XKLog.EnableLogType( "Errors", true );
		XKLog.EnableLogType( "Exception", true );
		XKLog.EnableLogType( "Exceptions", true );
		XKLog.EnableLogType( "Warning", logWarningsAndInfos );
		XKLog.EnableLogType( "Warnings", logWarningsAndInfos );
		XKLog.EnableLogType( "Info", logWarningsAndInfos );
		XKLog.EnableLogType( "Infos", logWarningsAndInfos );
		XKLog.EnableLogType( "Sound", false );
		XKLog.EnableLogType( "Net", false );
		XKLog.EnableLogType( "Factory", false );
		XKLog.EnableLogType( "State", false );
		XKLog.EnableLogType( "Modifier", false );
		XKLog.EnableLogType( "Memory", false );
		XKLog.EnableLogType( "Save", false );
		XKLog.EnableLogType( "Object", false );
		XKLog.EnableLogType( "Google", true );
		XKLog.EnableLogType( AdsManager.Tag, logWarningsAndInfos );
		XKLog.EnableLogType( IAPManager.Tag, logWarningsAndInfos );


		// Assigned before Singleton<AdsManager> and Singleton<IAPManager> are fetched below.
		AdsManager.s_Controller = new AdsController();
		IAPManager.s_Controller = new IAPController();


		NetworkManager.CreateNetworkController = null;

		// Singletons instanciation
        Singleton< Uninput >.GetInstance( out m_Uninput );
        Singleton< SaveManager >.GetInstance( out m_SaveManager );
		MonoBehaviourPersistantSingleton< TouchManager >.GetInstance( out m_TouchManager );
		Singleton< PauseManager >.GetInstance( out m_PauseManager );
		Singleton< SoundManager >.GetInstance( out m_SoundManager );
		Singleton< CoroutineManager >.GetInstance( out m_CoroutineManager );
		Singleton< DownloadManager >.GetInstance( out m_DownloadManager );
		Singleton< AnalyticsManager >.GetInstance( out m_AnalyticsManager );
		CalsaRa.Analytics.CalsaRaAnalytics.Initialize();
		Singleton< AdsManager >.GetInstance( out m_AdsManager );
		Singleton< IAPManager >.GetInstance( out m_IAPManager );
		m_SoundConfig = new SoundConfig();
		m_Highlighter = new Highlighter();
		
		
		// Debug
		m_FpsGO = GameObject.Find( "FPS");	



		// Initialization
		
		InitializeLocalization();		
		InitializeTk2D();
		FindCamera( ECamera.Main, c_CameraMainName );
		FindCamera( ECamera.Map, c_CameraMapName );
		FindCamera( ECamera.GUI, c_CameraGUIName );
		FindCamera( ECamera.Grab, c_CameraGrabName );
		// Start-up camera layout: the main and GUI cameras are on, the map and grab cameras are
		// off until a state enables them.
		ActivateCamera( ECamera.Main, true );
		ActivateCamera( ECamera.Map, false );
		ActivateCamera( ECamera.GUI, true );
		ActivateCamera( ECamera.Grab, false );


		// Global - Faders
		GameObject faderGO = Singleton<AssetManager>.Instance.InstantiatePrefab( c_FaderPrefabPath, this.transform );
		Fader loadingFader = faderGO.GetComponent< Fader >();
		if( loadingFader.IsValid() )
		{
			m_GameFSM = new GameFSM( this, loadingFader );
		}


		XKLog.Log("Error", 		CalsaRa.Svn.SvnVersion.c_Revision );
	}
	
	
	
	/// <summary>
	/// Input, sound, sound config and ads update before the pause check, so they keep running while
	/// pause layer 0 is paused.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		
		m_Uninput.Update();
		m_SoundManager.Update();
		m_SoundConfig.Update();
		m_AdsManager.Update();
		
		// Escape is skipped during a state change; CurrentState is cast to GameState, so every
		// registered state must derive from it.
		if( Input.GetKeyDown( KeyCode.Escape ) && !m_GameFSM.ChangingState )
			((GameState)m_GameFSM.CurrentState).OnEscape();

		// Pause
		if( m_PauseManager.IsLayerPaused( PauseManager.ELayer._0 ) )
			return;

		m_Highlighter.Update();

		
		// Highlighter and state machine updates stop while pause layer 0 is paused.
		m_GameFSM.UpdateFSM();
	}
	
	
	
	protected override void LateUpdate()
	{
		base.LateUpdate();

		if( m_PauseManager.IsLayerPaused( PauseManager.ELayer._0 ) )
			return;
		
		m_GameFSM.LateUpdateFSM();
	}
	
	
	
	
	// Methods	- MonoBehaviour
	private void OnApplicationQuit()
	{
		// Flushes saves to storage when the application quits.
		m_SaveManager.WriteSaves();
	}
	
	
	
	private void OnApplicationPause( bool paused )
	{
		// m_GameFSM is null when the fader failed in Awake, so pause events are dropped in that
		// case.
		if( m_GameFSM != null )
			m_GameFSM.OnPause( paused );
	}
	
	
	
	public SimpleFSM<GameManager> GetFSM()
	{
		return m_GameFSM;
	}
	
	

	public void Initialize()
	{
		// Everything built by InitializeGameCoroutine is unusable until IsInitialized turns true,
		// a few frames after this call.
		StartCoroutine( InitializeGameCoroutine() );
	}
	
	
	
	public void ActivateCamera( ECamera cam, bool b )
	{
		m_Cameras[(int)cam].gameObject.SetActive( b );
	}
	
	
	
	public City SelectCity( string cityId )
	{
		// Reselecting the active city returns it without calling Initialize again; only a change
		// of city reinitializes.
		if( m_ActiveCity == null || !m_ActiveCity.MarkerDatas.CityId.Equals( cityId ) )
		{
			if( !m_Cities.ContainsKey( cityId ) )
			{
				XKLog.Log( "Warning", string.Format("Cannot Select the world of name '{0}' - selecting world by default", cityId ) );
				// Unknown ids fall back to the "_Player" city that the init coroutine adds, so
				// this needs initialization to have completed.
				cityId = "_Player";
			}
			m_ActiveCity = m_Cities[ cityId ];
			m_ActiveCity.Initialize();
		}
		
		return m_ActiveCity;
	}

	
	
	/// <summary>
	/// Returns true only when the saved level id was advanced; a random level never advances it and
	/// just flags a city change.
	/// </summary>
	public bool OnLevelFinished()
	{
		bool result = false;
		
		if( UseRandomLevel )
		{
			HasChangeCity = true;
		}
		else
		{
			City city = CurrentLevel.LevelCity;
			int nbLevels = m_Levels.Length;
			
			// The bonus mission counter is cleared on every normal level finish.
			BonusMissionCount = 0;

			// The player level goes up and is saved only when the city reports that it saved the
			// level.
			if( city.SaveCurrentLevel() )
				m_SaveManager.SetValue( "PlayerLevel", ( ++m_PlayerLevel ) );

			byte savedLevelId = (byte)m_SaveManager.GetValue( "CurrentLevelId" );
			// Advances only if the current id has caught up with the saved one: with saved 4 and
			// current 4 the id becomes 5, while a current id moved back below the saved one (for
			// example by CheatSetNextLevelId) leaves both unchanged.
			if( savedLevelId <= m_CurrentLevelId && m_CurrentLevelId < nbLevels )
			{
				string cityId = city.MarkerDatas.CityId;
				
				// Go for next world
				m_SaveManager.SetValue( "CurrentLevelId", ( ++m_CurrentLevelId ) );
				result = true;
	
				// If next level is not in the same world, then change world !
				if( !IsCurrentLevelCity( cityId ) )
					HasChangeCity = true;
			}
		}		
		
		return result;
	}
	
	
	
	/// <summary>
	/// Resets saves and active city.
	/// </summary>
	public void DeleteCurrentSave()
	{
		// Saves are reset and written first, then upgrades and the active city are rebuilt, and
		// finally the cached counters are set to the same defaults as the save patterns.
		m_SaveManager.ResetAllSaves();
		m_SaveManager.WriteSaves();

		m_UpgradeSystem.OnSaveDeleted();

		if( m_ActiveCity != null )
			m_ActiveCity.Initialize();

		m_PlayerCoins = 0;
		m_PlayerLevel = 1;
		m_CurrentLevelId = 0;
	}
	
	
	
	public void CheatSetNextLevelId( int nextLevelId )
	{
		if( !IsBool( EBools.IsDebug ) )
		{
			XKLog.Log( "Warning", "You attempt to modify the nextLevel id, but you are not in cheat mode" );
			return;
		}
		
		// The int is cast to byte without a range check, so 300 becomes 44 and values past the
		// level count are clamped by CurrentLevel.
		m_CurrentLevelId = (byte)nextLevelId;
	}

		

	/// <summary>
	/// Adds a single "Home" entry at the player's current coordinates, and only when no home place
	/// exists, so a saved list is never replaced.
	/// </summary>
	public void CreateDefaultHomePlace()
	{	
		List< HomePlace > homePlaces = HomePlace.AllHomePlaces;

		if( homePlaces == null )
		{
			homePlaces = new List< HomePlace >( GameManager.c_DefaultBatteriesCount );

			HomePlace.AllHomePlaces = homePlaces;
		}

		if( homePlaces.Count == 0 )
		{
			// Runs once, so only the i == 0 "Home" name is ever built.
			for( int i = 0; i < 1; ++i )
			{
				string name = ( i == 0 ) ? JalbeVio.Localization.GetLocalizedText( "Home" ) : string.Format( JalbeVio.Localization.GetLocalizedText( "HomePlace" ), (i + 1).ToString() );
				HomePlace homePlace = new HomePlace( name, PlayerLatitude, PlayerLongitude );
				
				homePlaces.Add( homePlace );
			}

			HomePlace.Save();
		}
	}

	
	/// <summary>
	/// Compares the credits obtainable so far with 5 per level: with saved id 3, 1 friend mission
	/// and 2 ads, 3*2+1+2 = 9 is below 5*(3+1) = 20, so this returns false.
	/// </summary>
	public bool ReachMaxCredits()
	{
		byte currentLevelId = (byte)m_SaveManager.GetValue("CurrentLevelId");
		int totalObtainableCredits = currentLevelId * c_LevelCredits + TotalSuccessFriendMission + TotalWatchAdd;
		return totalObtainableCredits >= 5 * (currentLevelId + 1);
	}

	
	
	/// <summary>
	/// Only runs on Android: on SDK 19 or higher it combines the layout, hide-navigation,
	/// fullscreen and immersive-sticky flags and passes them to setSystemUiVisibility on the
	/// activity's content view; any exception is only logged.
	/// </summary>
	private void EnsureAndroidFullscreen()
	{
		if( Application.platform != RuntimePlatform.Android )
			return;
		
		try
		{
			int sdkVersion = new AndroidJavaClass( "android.os.Build$VERSION" ).GetStatic< int >( "SDK_INT" );
			
			if( sdkVersion >= 19 )
			{
				AndroidJavaClass wndClass = new AndroidJavaClass( "android.view.View" );
				
				AndroidJavaClass unityPlayerClass = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
				AndroidJavaObject unityActivity = unityPlayerClass.GetStatic< AndroidJavaObject >( "currentActivity" );
				unityActivity.Call< AndroidJavaObject >( "findViewById",
				                                        new AndroidJavaClass( "android.R$id" ).GetStatic< int >( "content" ) ).Call
					( "setSystemUiVisibility",
					 wndClass.GetStatic< int >( "SYSTEM_UI_FLAG_LAYOUT_STABLE" )
					 | wndClass.GetStatic< int >( "SYSTEM_UI_FLAG_LAYOUT_HIDE_NAVIGATION" )
					 | wndClass.GetStatic< int >( "SYSTEM_UI_FLAG_LAYOUT_FULLSCREEN" )
					 | wndClass.GetStatic< int >( "SYSTEM_UI_FLAG_HIDE_NAVIGATION" )
					 | wndClass.GetStatic< int >( "SYSTEM_UI_FLAG_FULLSCREEN" )
					 | wndClass.GetStatic< int >( "SYSTEM_UI_FLAG_IMMERSIVE_STICKY" ) );
			}
		}
		catch( Exception e )
		{
			Debug.LogException( e );
		}
	}
	
	
	
	#region Initializers

	/// <summary>
	/// Steps are ordered: worlds are parsed before the save patterns, since those list one key per
	/// city and per level, and the upgrade system exists before LoadSaves calls it; the equipment
	/// manager follows, the states come last, and IsInitialized is set only at the end.
	/// </summary>
	private IEnumerator InitializeGameCoroutine()
	{
		// Waits a frame : Singletons must have been completly created, This avoids some errors when displaying some debug informations
		yield return null;
		// Two frames pass before any setup happens.
		yield return null;


		Uninput.ActivateFeature( Uninput.EFeatureType.Device, false );
		Uninput.ActivateFeature( Uninput.EFeatureType.ContinuousFinger, false );
		Uninput.ActivateFeature( Uninput.EFeatureType.MultiFingerGesture, false );
		Uninput.ContinuousFingerTolerance = c_FingerToleranceBase;
		
		m_UpgradeSystem = new UpgradeSystem();
		m_EvolutionSystem = new EvolutionSystem( this, m_UpgradeSystem );
		m_LaserSensibilityManager = new LaserSensibilityManager();
		m_EnemyStatsManager = new EnemyStatsManager();
		
		
		// Popups
		GameObject go = Singleton<AssetManager>.Instance.InstantiatePrefab( c_PopupYesNoPrefabPath, this.transform );
		if( go.IsValid( c_PopupYesNoPrefabPath ) )
		{
			m_PopupYesNo = go.GetComponent< PopupYesNo >();
		}

		go = Singleton<AssetManager>.Instance.InstantiatePrefab( c_PopupOkPrefabPath, this.transform );
		if( go.IsValid( c_PopupOkPrefabPath ) )
		{
			m_PopupOk = go.GetComponent< PopupOk >();
		}
		
		go = Singleton<AssetManager>.Instance.InstantiatePrefab( c_PopupInfoPrefabPath, this.transform );
		if( go.IsValid( c_PopupInfoPrefabPath ) )
		{
			m_PopupInfo = go.GetComponent< PopupInfo >();
		}

		// Factories instantiaton
		yield return StartCoroutine( InitializeFactories() );
		
		
		// Retrieve data from xml files
		RetrieveWorlds();
		// Added after the XML worlds so SelectCity always has a fallback; an XML world with the id
		// "_Player" would make this Add throw on the duplicate key.
		City playerCity = new City( "_Player", 0, 0, 16 );
		m_Cities.Add( "_Player", playerCity );
		m_RandomLevel = new LevelRandom( playerCity, c_BonusLevelScore, c_BonusLevelCredits );


		// Saves
		InitializeSaveManager();
		SoundConfig.InitSoundManager( m_SoundManager );


		// Enemies
		m_PathEnemies = new PathEnemies();


		// Debug - Creates debug monobehaviour
		go = new GameObject( "Debug GUI" );
		go.transform.parent = this.transform;
		m_DebugGUI = go.AddComponent< DebugGUI >();
		go.SetActive( false );


		// Inits the game saves 
		LoadSaves();


		// Upgrades
		m_EquipmentManager = new EquipmentManager();


		// Initialize GSP direction system
		Singleton< CoroutineManager >.Instance.StartCoroutine(
			LocationTool.GetLocationCoroutine( OnLocationSuccess, null ), false );



		// FSM if the last thing we need
		yield return StartCoroutine( InitializeFSM() );
		// Set only after every state is registered, so IsInitialized implies a complete state
		// machine.
		SetBool( EBools.IsInitialized, true );
	}
	
	
	
	/// <summary>
	/// Returns true while less than c_FrameMaxDuration has passed since the last checkpoint; with
	/// m_Timer 10.000, a time of 10.010 gives true, while 10.020 gives false and moves m_Timer to
	/// 10.020.
	/// </summary>
	private bool CheckTime()
	{
		float newTime = Time.realtimeSinceStartup;
		
		bool result = ( ( newTime - m_Timer ) < c_FrameMaxDuration );
		
		if( !result )
			m_Timer = newTime;
		
		return result;
	}



	// Inits factories
	private IEnumerator InitializeFactories()
	{
		// Each factory is followed by a budget check, and the coroutine yields a frame only when
		// CheckTime reports the budget spent, so several factories can be built in one frame.
		if( !CheckTime() )
			yield return null;
		
		// 1st step
		m_SlotFactory = new SlotFactory( CreateRootForFactory( "Slots" ), m_DeviceSimulated );
		if( !CheckTime() )
			yield return null;
		
		m_EquipmentFactory = new EquipmentFactory( CreateRootForFactory( "Equipments" ), m_DeviceSimulated );
		if( !CheckTime() )
			yield return null;
		m_EquipBehFactory = new BehaviourFactory( CreateRootForFactory( "EquipBehaviours" ), m_DeviceSimulated );
		if( !CheckTime() )
			yield return null;
		m_FXFactory = new FXFactory( CreateRootForFactory( "FX" ), m_DeviceSimulated );
		if( !CheckTime() )
			yield return null;
		m_VortexFactory = new VortexFactory( CreateRootForFactory( "Vortexes" ), m_DeviceSimulated );
		if( !CheckTime() )
			yield return null;
		m_AIFactory = new AIFactory( CreateRootForFactory( "AIs" ), m_DeviceSimulated );
		if( !CheckTime() )
			yield return null;
		m_ExplosionFactory = new ExplosionFactory( CreateRootForFactory( "Explosions" ), m_DeviceSimulated );
		if( !CheckTime() )
			yield return null;
		m_SouthernCrossFactory = new SouthernCrossFactory( CreateRootForFactory( "SouthernCross" ), m_DeviceSimulated );
		if( !CheckTime() )
			yield return null;
		m_WagonsFactory = new WagonFactory( CreateRootForFactory( "Wagons" ), m_DeviceSimulated );
		if( !CheckTime() )
			yield return null;
		m_DecorFactory = new DecorFactory( CreateRootForFactory( "Decor" ), m_DeviceSimulated );
		if( !CheckTime() )
			yield return null;
	}



	// FSM
	private IEnumerator InitializeFSM()
	{
		if( !CheckTime() )
			yield return null;
		
		// Main menu
		m_GameFSM.InitializeFSM( new MainMenuState() );
		if( !CheckTime() )
			yield return null;
		
		// Interface univers (earth map)
		m_GameFSM.InitializeFSM( new EarthMapState() );
		if( !CheckTime() )
			yield return null;

		// El jueguito
		m_GameFSM.InitializeFSM( new InGameState() );
		if( !CheckTime() )
			yield return null;

		// El popup y las animaciones de win
		m_GameFSM.InitializeFSM( new EndLevelWinState() );
		if( !CheckTime() )
			yield return null;

		// El popup y las animaciones de Fail
		m_GameFSM.InitializeFSM( new EndLevelFailState() );
		if( !CheckTime() )
			yield return null;
			
		// Upgrade tree
		m_GameFSM.InitializeFSM( new UpgradesTreeState() );
		if( !CheckTime() )
			yield return null;
		
		// Connection
		m_GameFSM.InitializeFSM( new ConnectMenuState() );
		if( !CheckTime() )
			yield return null;

		// Options
		m_GameFSM.InitializeFSM( new OptionsMenuState() );
		if( !CheckTime() )
			yield return null;

		// Ad
		m_GameFSM.InitializeFSM( new AdState() );
		if( !CheckTime() )
			yield return null;
		
		// Shop
		m_GameFSM.InitializeFSM( new ShopState() );

	}
	
	
	
	private void InitializeLocalization()
	{
		if( m_Language != SystemLanguage.Unknown )
		{
			Localization.LoadLanguage( m_Language );
		}		
	}
	
	
	
	private void InitializeTk2D()
	{
		// Reads resized atlas fit for larger screen sizes (array is in ascending order)
		// If the screen height is greater that 768 (iPad screen height)
		if( m_AtlasPlatformDependent && Screen.height > 768.001f)
		{
			tk2dSystem.CurrentPlatform = "2x";
		}
	}



	private Transform CreateRootForFactory( string factoryName )
	{
		// All factories share the same root
		if( m_FactoriesRoot == null )
		{
			m_FactoriesRoot = new GameObject( "Factories" ).transform;
			m_FactoriesRoot.parent = this.transform;
		}
		return m_FactoriesRoot;
	}
	
	
	
	/// <summary>
	/// Builds m_Cities from the World nodes, then one Level per Level node, whose Sequence children
	/// become spawner data and whose InterestZone children become zone data; if the asset fails
	/// validation, neither collection is created.
	/// </summary>
	private void RetrieveWorlds()
	{
		// These lists collect one level's data and are cleared after the level copies them with
		// ToArray, so they can be reused for the next level.
		List< Sequence > sequences = new List< Sequence >();
		Spawner.SSpawnerDatas spawnerData;
			spawnerData = new Spawner.SSpawnerDatas();
		List< InterestZone.InterestZoneDatas > izDatas = new List< InterestZone.InterestZoneDatas >();
		InterestZone.InterestZoneDatas izData = new InterestZone.InterestZoneDatas();
		int levelId = 0;
		
		TextAsset textAsset = (TextAsset)Resources.Load( c_PathToWorldsFile );
		if( textAsset.IsValid( c_PathToWorldsFile ) )
		{
			string saveText = textAsset.ToString();
			
			XmlDocument doc = new XmlDocument();
			doc.LoadXml( saveText );
			XmlNode rootNode = doc.DocumentElement;

			XmlNodeList nodes = rootNode.SelectNodes( "/LevelDesign/WorldsInfos/World" );
			int nbWorlds = nodes.Count;
			m_Cities = new Dictionary< string, City >( nbWorlds );
			
			XmlNode node;
			string id;
			int sequenceId = -1;
			int currentFP = 0;
			
			// Cities
			for( int i = 0 ; i < nodes.Count ; i++ )
			{
				node = nodes[ i ];
				// Every listed attribute is required: a missing one gives a null attribute, and
				// reading its Value throws.
				id = node.Attributes["id"].Value;

				double latitude = double.Parse( node.Attributes["latitude"].Value, CultureInfo.InvariantCulture );
				double longitude = double.Parse( node.Attributes["longitude"].Value, CultureInfo.InvariantCulture );
				byte zoom = byte.Parse( node.Attributes["zoom"].Value );

				// A repeated world id makes Dictionary.Add throw.
				m_Cities.Add( id, new City(id, latitude, longitude, zoom) );
			}

			
			// Levels
			nodes = rootNode.SelectNodes( "/LevelDesign/Levels/Level" );
			m_Levels = new Level[ nodes.Count ];
			for( int i = 0 ; i < nodes.Count ; i++ )
			{
				node = nodes[ i ];
				
				id = node.Attributes[ "city" ].Value;
				
				// A level naming an unknown city is logged and skipped, and levelId does not
				// advance, so the next kept level takes that index.
				if( !m_Cities.ContainsKey( id ) )
				{
					XKLog.Log( "Error", string.Format("GameManager :: RetrieveWorlds -> City not found {0}", id) );
					continue;
				}
				
				City city = m_Cities[ id ];
				float timeBtwSequences = float.Parse( node.Attributes["timeBtwSequences"].Value, CultureInfo.InvariantCulture );
				float eatenPercentDefeat = float.Parse( node.Attributes["eatenPercentDefeat"].Value, CultureInfo.InvariantCulture );
				float healthBasePerSquare = float.Parse( node.Attributes["healthBasePerSquare"].Value, CultureInfo.InvariantCulture );

				Level level = new Level( levelId, city, timeBtwSequences, eatenPercentDefeat, healthBasePerSquare, c_LevelScore, c_LevelCredits );

				// Only Sequence and InterestZone children are read; any other child node is
				// ignored.
				XmlNodeList spawners = node.ChildNodes;
				for( int j = 0; j < spawners.Count; j++ )
				{
					XmlNode spawner = spawners[ j ];
					if( spawner.Name.Equals( "Sequence" ) )
					{
						short endThreshold = short.Parse( spawner.Attributes["endThreshold"].Value );
	
						Sequence sequence = new Sequence( endThreshold );
	
						XmlNodeList spawns = spawner.ChildNodes;
						Spawner.SSpawnerDatas[] spawnerDatas = new Spawner.SSpawnerDatas[ spawns.Count ];
						
						for( int k = 0; k < spawns.Count; k++ )
						{
							XmlNode spawn = spawns[ k ];
							float delayAfterSeq = float.Parse( spawn.Attributes["delayAfterSeq"].Value, CultureInfo.InvariantCulture );
							byte fp = byte.Parse( spawn.Attributes["fp"].Value );
							float delayBtwSpawns = float.Parse( spawn.Attributes["delayBtwSpawns"].Value, CultureInfo.InvariantCulture );
							int spawnerType = int.Parse( spawn.Attributes["spawnerType"].Value );
							float posX = float.Parse( spawn.Attributes["posX"].Value, CultureInfo.InvariantCulture );
							float posY = float.Parse( spawn.Attributes["posY"].Value, CultureInfo.InvariantCulture );
							// A comma-separated list whose entries look like Name[3]:2, where the
							// bracketed count and the colon modifier are both optional.
							string[] enemiesDatas = spawn.Attributes["minEnemiesCount"].Value.Split(',');
							Spawner.SSwarmDatas[] enemiesSwarmData = new Spawner.SSwarmDatas[ enemiesDatas.Length ];
							for( int l = 0 ; l < enemiesDatas.Length ; ++l )
							{
								string rawdata = enemiesDatas[ l ];

								// Parse has done here all cause some number of patterns have been defined into the file :
								// [findSpriteType]<findNumberInSwarm>:foundModifier
								byte mod = 0;
								// For Name[3]:2 this gives mod 2 and leaves Name[3]; without a
								// colon, mod stays 0.
								string[] enemyModifier = rawdata.Split(':');
								if( enemyModifier.Length > 1 )
								{
									rawdata = enemyModifier[0];
									mod = byte.Parse( enemyModifier[1] );
								}
								
								// Strips the bracket part from rawdata, so Name[3] leaves Name for
								// the enum parse and yields a count of 3.
								byte swarmCount = RetrieveWantedNumberInSwarmFor( ref rawdata );
								
								AI.ESpriteType enemy = Misc.ParseEnum< AI.ESpriteType >( rawdata );
								enemiesSwarmData[ l ].Set( enemy, swarmCount, mod );
							}
							
							// spawnerData is reused across spawners and refilled in full before
							// each copy into spawnerDatas.
							spawnerData.DelayAfterSeq = delayAfterSeq;
							spawnerData.PowerFactor = fp;
							spawnerData.DelayBetweenSpawns = delayBtwSpawns;
							spawnerData.SpawnerType = (Spawner.ESpawnerType)spawnerType;
							spawnerData.Position = new Vector3( posX, posY, 0f );
							spawnerData.SwarmDatas = enemiesSwarmData;
							
							spawnerDatas[ k ] = spawnerData;
						}
						
						sequence.SpawnersDatas = spawnerDatas;
						sequences.Add( sequence );
					}
					
					// Interest zone
					else if( m_InterestZoneAllowed && spawner.Name.Equals( "InterestZone" ) )
					{
						// The four corner attributes become MinX, MinY, MaxX and MaxY.
						izData = new InterestZone.InterestZoneDatas();
						izData.MinX = short.Parse( spawner.Attributes["izDLX"].Value );
						izData.MinY = short.Parse( spawner.Attributes["izDLY"].Value );
						izData.MaxX = short.Parse( spawner.Attributes["izURX"].Value );
						izData.MaxY = short.Parse( spawner.Attributes["izURY"].Value );
						izData.HealthPerSquare = float.Parse( spawner.Attributes["healthPerSquare"].Value, CultureInfo.InvariantCulture );
						izData.SpriteName = spawner.Attributes["spriteName"].Value;
						
						izDatas.Add( izData );
					}
				}// A level datas
				
				// A level settings
				level.SetSequences( sequences.ToArray() );
				level.SetInterestZones( izDatas.ToArray() );
				//************
				// Set this capacity at the end of the initialization, after FPCount definining (at end of 'SetSequences' execution) 
				int enemyCapacity = level.ComputeEnemyFactoryCapacities();
				//************
				
				sequences.Clear();
				izDatas.Clear();
				
				// levelId counts only the levels actually stored and is the id passed to the next
				// Level constructor.
				m_Levels[ levelId++ ] = level;

			}// Levels' for loop
		}// If file exists
		
		// Releases the XML text asset once parsing is done.
		Resources.UnloadAsset( textAsset );
	}

	
	
	/// <summary>
	/// Returns the bracketed count and trims enemyConfig to the part before '[': Name[3] gives 3
	/// and Name; Name[] or Name[x] give 1 but still trim to Name; text without '[' or with two of
	/// them gives 1 and stays unchanged.
	/// </summary>
	private static byte RetrieveWantedNumberInSwarmFor( ref string enemyConfig )
	{
		byte result = 1;
		
		// Do swarm count as been specified ?
		string[] enemyswarm = enemyConfig.Split( '[' );
		if( enemyswarm.Length == 2 )
		{
			enemyConfig = enemyswarm[0];
			string swarm = enemyswarm[1];

			// Is well parenthized ?
			if( swarm.EndsWith( "]" ) && swarm.Length > 1 )
			{
				swarm = swarm.Substring( 0, swarm.Length-1 );

				if( !byte.TryParse( swarm, out result ) )
				{
					result = 1;
				}
			}
		}
		
		return result;
	}

	
	
	/// <summary>
	/// Leaves the slot unchanged when the root object or its Camera component fails validation.
	/// </summary>
	private void FindCamera( ECamera type, string camName )
	{
		Transform camRoot = Finder.FindRoot( camName );
		if( camRoot.IsValid( camName ) )
		{
			Camera cam = camRoot.GetComponent<Camera>();
			if( cam.IsValid( camName ) )
				m_Cameras[(int)type] = cam;
		}
	}	
	
	
	
	/// <summary>
	/// Declares every save key with its type and default value before CreateMainSave, so any key
	/// read later must be registered here first.
	/// </summary>
	private void InitializeSaveManager()
	{
		m_SaveManager.OutputMode = SaveFile.EOutputMode.Encrypted;
		m_SaveManager.SAVE_REVISION = 1;
		m_SaveManager.AllowModifyExtension = false;
		
		
		// Options
		m_SaveManager.AddPatternEntry ( "SoundEnabled",				(byte)1,						1 );
		
		// Score
		m_SaveManager.AddPatternEntry ( "PlayerCoins",				(byte)0,						1 );

		// Player
		m_SaveManager.AddPatternEntry ( "TotalWatchAd",				(short)0,						0 );
		m_SaveManager.AddPatternEntry ( "TotalSuccessFriend",		(short)0,						0 );
		m_SaveManager.AddPatternEntry ( "PlayerLevel",				(byte)1,						1 );
		m_SaveManager.AddPatternEntry ( "CurrentLevelId",			(byte)0,						0 );
		
		// PowerGauge
		m_SaveManager.AddPatternEntry( "NuclearBatteriesCount",		(byte)c_DefaultBatteriesCount,	1 );
		
		// Cross
		m_SaveManager.AddPatternEntry ( "TotalScore",				0,								0 );
	
		// Equipments
		for( int i = 0; i < c_DefaultBatteriesCount; ++i )
		{
			m_SaveManager.AddPatternEntry ( string.Format( "EquipAlreadySaw_{0}", i.ToString() ),	(byte)0,	0 );
			m_SaveManager.AddPatternEntry ( string.Format( "EquipAlreadyUsed_{0}", i.ToString() ),	(byte)0,	0 );
		}

		m_SaveManager.AddPatternEntry ( "SpamAlreadyUsed",			(byte)0,	0 );
		m_SaveManager.AddPatternEntry ( "BoostAlreadyUsed",			(byte)0,	0 );
		
		
		// Laser
		m_SaveManager.AddPatternEntry
		(
			string.Format( "{0}_{1}", Equipment.EEquipmentType.Laser.ToString(), "0" ),
			(byte)1,
			1
		);
		for( int i = 1; i < 7; i++ )
		{
			m_SaveManager.AddPatternEntry
			(
				string.Format( "{0}_{1}", Equipment.EEquipmentType.Laser.ToString(), i.ToString() ),
				(byte)0,
				1
			);
		}

		
		// Weapons
		string buffer = Equipment.EEquipmentType.Weapon.ToString();
		for( int i = 0; i < 6; i++ )
		{
			m_SaveManager.AddPatternEntry( string.Format( "{0}_{1}", buffer, i.ToString() ),		(byte)0, 1 );
			// Each weapon and field item also gets an ItemStock_ key named after its equipment
			// name.
			m_SaveManager.AddPatternEntry( string.Format( "ItemStock_{0}", Equipment.GetEquipmentName( Equipment.EEquipmentType.Weapon, i ) ),		(byte)0, 1 );
		}
		
		// Field items
		buffer = Equipment.EEquipmentType.FieldItem.ToString();
		for( int i = 0; i < 6; i++ )
		{
			m_SaveManager.AddPatternEntry( string.Format( "{0}_{1}", buffer, i.ToString() ),		(byte)0, 1 );
			m_SaveManager.AddPatternEntry( string.Format( "ItemStock_{0}", Equipment.GetEquipmentName( Equipment.EEquipmentType.FieldItem, i ) ),		(byte)0, 1 );
		}

		// Energies
		buffer = Equipment.EEquipmentType.Energy.ToString();
		for( int i = 0; i < 2; i++ )
		{
			// Energy_0 and Energy_1 both default to 1.
			m_SaveManager.AddPatternEntry( string.Format( "{0}_{1}", buffer, i.ToString() ),		(byte)1, 1 );
		}
		
		// Bestiary
		m_SaveManager.AddPatternEntry( "EnemiesKnown",			(byte)0,	2 );
		m_SaveManager.AddPatternEntry( "CapturedEnemies",		(byte)0,	0 );

		// Map
		foreach( string id in m_Cities.Keys )
			m_SaveManager.AddPatternEntry( string.Format( "City_{0}", id ),	(byte)0,	0 );
		
		// % attempts
		for( int i = 1; i <= m_Levels.Length; i++ )
		{
			m_SaveManager.AddPatternEntry( string.Format( "LevelAttempt{0}", i.ToString() ),	(short)0,	0 );
		}

		// Places
		m_SaveManager.AddPatternEntry( "HomePlaces",		new System.Collections.ArrayList(),		0 );

		// Missions
		m_SaveManager.AddPatternEntry( "HomeMission",		string.Empty,		0 );
		m_SaveManager.AddPatternEntry( "BonusMissions",		(byte)0,			0 );
		
		// Reseting the main save will erase everything else and restore default values
		m_SaveManager.CreateMainSave();
	}


	
	/// <summary>
	/// Refreshes the cached coins, player level and level id from the save, then reloads home
	/// places and upgrades; it runs at start-up and again when debug mode is turned off.
	/// </summary>
	private void LoadSaves()
	{
		m_PlayerCoins = (byte)m_SaveManager.GetValue( "PlayerCoins" );
		m_PlayerLevel = (byte)m_SaveManager.GetValue( "PlayerLevel" );
		m_CurrentLevelId = (byte)m_SaveManager.GetValue( "CurrentLevelId" );
		
		// A saved id that equals m_Levels.Length, as after the last level is finished, passes
		// this check and is kept.
		if( m_CurrentLevelId > m_Levels.Length )
		{
			XKLog.Log( "Error", string.Format("GameManager :: LoadSaves -> The loaded next world id ({0}) is out of range - there are only {1} levels", m_CurrentLevelId.ToString(), m_Levels.Length.ToString() ) );
			m_CurrentLevelId = 0;
		}
		
		HomePlace.Load();
		
		m_UpgradeSystem.LoadSaves();
	}

	#endregion




	#region Sound

	public bool IsSoundEnabled
	{
		// Any nonzero stored byte counts as enabled.
		get { return ( ( byte )m_SaveManager.GetValue( "SoundEnabled" ) ) != 0; }
		set { m_SaveManager.SetValue( "SoundEnabled", ( value ? ((byte)1):((byte)0) ) ); }
	}
	#endregion


	#region Credits

	public byte PlayerCoins
	{
		get { return m_PlayerCoins; }		
		// Only real changes are logged: going from 10 to 7 gives delta -3, so "CoinsUsed" with 3
		// and a Sink resource event; going up logs "CoinsEarned" and a Source event. The new value
		// is then cached and saved.
		set {
				if( m_PlayerCoins == value )
					return;

				int delta = value - m_PlayerCoins;
				var buffer = m_AnalyticsManager.DataBuffer;
				if( delta > 0 )
				{
					buffer.Add( "Coins", delta );
					m_AnalyticsManager.NewEvent( "CoinsEarned", buffer );

					CalsaRa.Analytics.CalsaRaAnalytics.NewResourceEvent( GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", delta, string.Empty, string.Empty );
				}
				else
				{
					buffer.Add( "Coins", -delta );
					m_AnalyticsManager.NewEvent( "CoinsUsed", buffer );

					CalsaRa.Analytics.CalsaRaAnalytics.NewResourceEvent( GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", -delta, string.Empty, string.Empty );
				}
				m_PlayerCoins = value;
				m_SaveManager.SetValue( "PlayerCoins", value );
			}
	}

	#endregion


	#region Power gauge

	public byte NuclearBatteriesCount
	{
		get { return (byte)m_SaveManager.GetValue( "NuclearBatteriesCount" ); }
		set { m_SaveManager.SetValue( "NuclearBatteriesCount", value ); }
	}
	#endregion




	#region Score


	public int Score
	{
		get { return (int)m_SaveManager.GetValue( "TotalScore" ); }
		set { m_SaveManager.SetValue( "TotalScore", value ); }
	}
	#endregion




	#region Credits 
	
	public byte BonusMissionCount
		{
			get { return ( byte ) m_SaveManager.GetValue( "BonusMissions" ); }
			set { m_SaveManager.SetValue( "BonusMissions", value ); }
		}
	#endregion




	#region Enemies
	
	/// <summary>
	/// Sets or clears bit (byte)enemy of the saved mask; an enemy value of 3 sets 0x8. The result
	/// is cast to byte, so only bits 0 to 7 are kept.
	/// </summary>
	public void SetEnemyKnown( AI.ESpriteType enemy, bool v )
	{
		int buffer = KnownEnemies;
		if( v )
			buffer |= ( 1 << (byte)enemy );
		else
			buffer &= ~( 1 << (byte)enemy );
		KnownEnemies = (byte)buffer;
	}
	
	
	
	public bool IsEnemyKnown( AI.ESpriteType enemy )
	{
		return ( ( KnownEnemies & ( 1 << (byte)enemy ) ) != 0 );
	}
		
		
	
	/// <summary>
	/// Backed by "EnemiesKnown", stored as a single byte.
	/// </summary>
	private byte KnownEnemies
	{
		get { return (byte)m_SaveManager.GetValue( "EnemiesKnown" ); }
		set { m_SaveManager.SetValue( "EnemiesKnown", value ); }
	}

	

	public byte CapturedEnemies
	{
		get { return (byte)m_SaveManager.GetValue( "CapturedEnemies" ); }
		set { m_SaveManager.SetValue( "CapturedEnemies", value ); }
	}
	
	#endregion


	#region Ad and friends


	public short TotalWatchAdd
	{
		get { return (short)m_SaveManager.GetValue( "TotalWatchAd" ); }
		set { m_SaveManager.SetValue( "TotalWatchAd", value ); }
	}



	public short TotalSuccessFriendMission
	{
		get { return (short)m_SaveManager.GetValue( "TotalSuccessFriend" ); }
		set { m_SaveManager.SetValue( "TotalSuccessFriend", value ); }
	}

	#endregion

	#region GPS

	/// <summary>
	/// Store the fix first, so that CreateDefaultHomePlace uses the real coordinates; it adds a
	/// home only when none exists yet.
	/// </summary>
	private void OnLocationSuccess( LocationInfo infos )
	{
		// Here we need to set the player latitude and longitude
		// and signal the home place to set it into home place list
		m_PlayerLatitude = infos.latitude;
		m_PlayerLongitude = infos.longitude;
		CreateDefaultHomePlace();
	}

	#endregion
	
	#endregion
}
