/*
 * Shows a slippy world map with city and home markers, lets the player pick one in a sliding
 * mission window, and then moves to the upgrades tree or the main menu state. The constructor sets
 * up the shared map once and hides it. Enter builds the tile layer, markers, buttons and touch
 * handlers on each visit, and Leave saves the home mission flags and tears them down. Touch
 * callbacks only record the wanted marker or ask the window to close. Update runs the window state
 * machine: it fills the window when it is closed and a different marker is wanted, then slides it
 * in or out. Home mission progress is stored as a "key#day#flag;" string under the "HomeMission"
 * save key.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using JalbeVio;
using CalsaRa;
using JalbeVio.Asset;
using UnitySlippyMap;
using UnitySlippyMap.Input;
using UnitySlippyMap.GUI;

public sealed class EarthMapState : GameState
{
    /// <summary>
    /// Values are written to GameObject.layer, so each one is a Unity layer index; markers go on
    /// the Marker layer.
    /// </summary>
    public enum EMapLayer : byte
    {
        Invalid = 0,
        Marker = 12,
        Button = 13,
        Back = 14,
        Scrollable = 15,
    }

    private const float c_PosZ = 3f;

    /// <summary>
    /// Shared singleton map fetched in the constructor; it outlives each visit and is only active
    /// while this state is entered.
    /// </summary>
    private readonly UnitySlippyMap.Map m_SlippyMap;
    /// <summary>
    /// Ratios of the screen to a 480 by 640 reference, with the axes swapped unless the orientation
    /// is LandscapeLeft; the GUI matrix uses only the X ratio.
    /// </summary>
    private readonly float m_GUIXScale, m_GUIYScale;
    private readonly Rect m_GUIRect;

    private const float c_MinZoom = 3f;
    private const float c_MaxZoom = 16f;
    private const float c_CurrentZoomStart = 3f;
    /// <summary>
    /// Lifecycle of the sliding mission window as driven by Update: Closed to Opening to Opened,
    /// then Closing back to Closed.
    /// </summary>
    public enum EGPSWindowState : byte
    {
        Opening = 0,  
        Opened,       
        Closing,      
        Closed,       
    }

    private const string c_PathToBackButton = "Prefabs/Gameplay/GPS/BackGPSButton";

    private BackButton m_BackButton;

    private static readonly Vector3 c_PosBackButton = new Vector3(-Constants.SCREEN_TK2D_TOTAL_WIDTH_HALF + 512f, 0, c_PosZ);

    private const string c_PathToGPSButton = "Prefabs/Gameplay/GPS/GPSButton";

    /// <summary>
    /// Start point of the window; the open point differs only by c_WindowOffset on X, so opening
    /// slides the window 400 units to the left.
    /// </summary>
    private static readonly Vector3 c_InitialPosWindows = new Vector3(Constants.SCREEN_TK2D_TOTAL_WIDTH_HALF + 512f, 384f, c_PosZ);
    private static readonly Vector3 c_FinalPosWindows = new Vector3(Constants.SCREEN_TK2D_TOTAL_WIDTH_HALF + 512f + c_WindowOffset, 384f, c_PosZ);

    private const float c_WindowOffset = -400f;
    /// <summary>
    /// Progress units per second added to m_Increment; at 10 per second a full slide takes a tenth
    /// of a second.
    /// </summary>
    private const float c_SpeedOpenWindows = 10f;

    private EGPSWindowState m_GpsWindowState;

    private GPSButton m_GpsButton;

    /// <summary>
    /// Passed squared (80 * 80 = 6400) to SingleTouchable.
    /// </summary>
    private const float c_ButtonTouchRadius = 80f;
    private SingleTouchable m_GoTouchable, m_BackTouchable, m_MapTouchable;

    /// <summary>
    /// Slide progress from 0 (closed position) to 1 (open position), used as the Lerp factor.
    /// </summary>
    private float m_Increment;
    
    private const string c_MarkerPrefabPath = "Prefabs/Gameplay/GPS/Marker";
    private const string c_HomeMarkerPrefabPath = "Prefabs/Gameplay/GPS/HomeMarker";
    private const int c_MaxBonusCreditsByLevel = 4;

    /// <summary>
    /// Marker whose data the window currently shows; Update copies m_WantedMarker into it only
    /// while the window is closed.
    /// </summary>
    private IMarkerLC m_MarkerTouched;
    /// <summary>
    /// Latest marker chosen by touch; a difference from m_MarkerTouched is what triggers a close
    /// and reopen.
    /// </summary>
    private IMarkerLC m_WantedMarker;

    /// <summary>
    /// Home markers keyed by their index in the filtered home place list; Leave serializes them
    /// before clearing.
    /// </summary>
    private readonly Dictionary<byte, IMarkerHome> m_HomeMarkers = new Dictionary<byte, IMarkerHome>();

    /// <summary>
    /// Worked example: in LandscapeLeft at 960 by 640, the X scale is 960 / 480 = 2 and the Y scale
    /// is 640 / 640 = 1.
    /// </summary>
    public EarthMapState()
    {
        // GUI STUFF
        m_GUIXScale = ((Screen.orientation == ScreenOrientation.LandscapeLeft) ? Screen.width : Screen.height) / 480f;
        m_GUIYScale = ((Screen.orientation == ScreenOrientation.LandscapeLeft) ? Screen.height : Screen.width) / 640f;
        m_GUIRect = new Rect(16.0f * m_GUIXScale, 4.0f * m_GUIXScale, (Screen.width / m_GUIXScale) - 32f * m_GUIXScale, 32f * m_GUIYScale);

        // Create the map
        m_SlippyMap = UnitySlippyMap.Map.Instance;
        m_SlippyMap.CurrentCamera = MonoBehaviourPersistantSingleton<GameManager>.Instance.GetCamera(GameManager.ECamera.Map);
        m_SlippyMap.MinZoom = c_MinZoom;
        m_SlippyMap.MaxZoom = c_MaxZoom;


        // Zoom On Country
        m_SlippyMap.CurrentZoom = c_CurrentZoomStart;

        // Input Configuration
        m_SlippyMap.InputDelegate += (InputDelegate)UnitySlippyMap.Input.MapInputExtension.BasicTouch;

        m_SlippyMap.UseLocation = false;
        m_SlippyMap.InputsEnabled = true;

        // GUI Controls
        m_SlippyMap.ShowGUIControls = false;
        m_SlippyMap.GUIDelegate += Toolbar;


        // Kept inactive until Enter activates it, and deactivated again in Leave.
        m_SlippyMap.gameObject.SetActive(false);
    }

    public override void Enter()
    {
        base.Enter();

        m_SlippyMap.gameObject.SetActive(true);

        m_Owner.UseRandomLevel = false;

        // A tile layer is created on every Enter; Leave calls Release on the map.
        OSMTileLayer osmLayer = m_SlippyMap.CreateLayer<OSMTileLayer>("OSM");
        osmLayer.BaseURL = "http://tile.stamen.com/toner/";

        // Cities are created before homes. Each city recenters the map, so the last city processed
        // becomes the final center.
        CreateCitiesMarkers();

        // Whether the credit cap is reached decides, together with the saved flags, which home
        // markers start enabled.
        bool bonusReached = m_Owner.ReachMaxCredits();
        Dictionary<byte, Pair<long, bool>> completedHomes = InitializeCompletedHomes();
        CreateHomeMarkers(completedHomes, bonusReached);

        m_GpsButton = AssetManager.Instance.InstantiateResource<GPSButton>(c_PathToGPSButton);
        m_BackButton = AssetManager.Instance.InstantiateResource<BackButton>(c_PathToBackButton);

        Transform gpsTransform = m_GpsButton.transform;
        Transform backTransform = m_BackButton.transform;

        Transform parent = Root;
        gpsTransform.parent = parent;
        backTransform.parent = parent;

        gpsTransform.position = c_InitialPosWindows;
        backTransform.position = c_PosBackButton;

        // The Go touchable is created unregistered here; Update registers it once the window is
        // fully open and unregisters it once it is fully closed.
        m_GoTouchable = new SingleTouchable(m_GpsButton.ButtonGoSprite.transform, c_ButtonTouchRadius * c_ButtonTouchRadius, ButtonGoTouched);
        m_BackTouchable = new SingleTouchable(backTransform, c_ButtonTouchRadius * c_ButtonTouchRadius, BackGPSTouched);
        m_BackTouchable.RegisterAsTouchable(true);
        // The map touchable gets the largest float as its range and the lower priority; touching
        // the map closes the window and clears the selection.
        m_MapTouchable = new SingleTouchable(m_SlippyMap.transform, float.MaxValue, MapTouched);
        MonoBehaviourPersistantSingleton<TouchManager>.Instance.RegisterTouchable(m_MapTouchable, TouchManager.EPriority.Lower);

        // Camera
        m_Owner.ActivateCamera(GameManager.ECamera.Map, true);
        m_Owner.ActivateCamera(GameManager.ECamera.Main, false);

        // The window starts closed with no selection, so nothing opens until a marker touch sets
        // m_WantedMarker.
        m_Increment = 0f;
        m_GpsWindowState = EGPSWindowState.Closed;

        m_WantedMarker = null;
        m_MarkerTouched = null;

        tk2dUIManager.Instance.InputEnabled = true;

        // Sound
        m_Owner.SoundConfig.PlayMusic(SoundConfig.EAmbient.Menu);
    }

    public override void Update()
    {
        base.Update();

        if (m_GpsWindowState == EGPSWindowState.Closed)
        {
            // Only a change of wanted marker fills and opens the window. When the window is not
            // closed, MarkerTouched starts closing it first, and this branch reopens it with the
            // new marker on the first frame it is closed.
            if (m_WantedMarker != m_MarkerTouched)
            {
                m_GpsWindowState = EGPSWindowState.Opening;
                m_MarkerTouched = m_WantedMarker;

                City selectedCity = m_Owner.SelectCity(m_MarkerTouched.Datas.CityId);
                Level missionLevel = selectedCity.GetCurrentLevel();

                // Home markers show the player's level; other markers show the mission's LevelId
                // plus one, so LevelId 4 displays as 5.
                int displayLevelId = (m_MarkerTouched is MarkerHome) ? m_Owner.PlayerLevel : missionLevel.LevelId + 1;
                // Show mission
                m_GpsButton.SetCityName(m_MarkerTouched.Datas.CityName);

                // Converts a fraction to a percent, e.g. 0.75 gives 75, formatted with "F" as a
                // fixed-point string such as "75.00".
                float displayMissionPercent = missionLevel.EatenPercentDefeat * 100;
                string missionText = string.Format(Localization.GetLocalizedText("MissionOrder"), displayLevelId.ToString(), displayMissionPercent.ToString("F"));
                m_GpsButton.SetMission(missionText);

                string creditsMissionText = string.Format(Localization.GetLocalizedText("CreditsMission"), missionLevel.Credits.ToString(), MonoBehaviourPersistantSingleton<GameManager>.Instance.PlayerCoins.ToString());
                m_GpsButton.SetBonus(creditsMissionText);

                // Estimate the ennemies
                LevelRandom randLevel = missionLevel as LevelRandom;
                // The cast gives null when the level is not a LevelRandom, so only random levels
                // estimate their enemies from the player level before the list is shown.
                if (randLevel)
                {
                    randLevel.EstimatePossibleEnnemies(m_Owner.PlayerLevel);
                }

                // Display possible ennemies.
                m_GpsButton.SetEnemies(missionLevel.PossibleEnemies);

                // Replay animations
                m_GpsButton.ButtonGoAnimator.Play();
                m_GpsButton.Reset();
            }
        }

        // Update window position
        if (m_GpsWindowState == EGPSWindowState.Opening)
        {
            // Move window to the wanted position
            m_Increment += c_SpeedOpenWindows * Time.deltaTime;

            // Example: with a deltaTime of 0.016, each frame adds 0.16, so the factor passes 1 on
            // the seventh frame. It is then clamped and the window is snapped exactly to the open
            // point.
            if (m_Increment > 1f)
            {
                m_Increment = 1f;
                m_GpsButton.transform.position = c_FinalPosWindows;

                m_GpsWindowState = EGPSWindowState.Opened;
                // Go becomes touchable only once the window is fully open.
                m_GoTouchable.RegisterAsTouchable(true);
            }
            else
            {
                m_GpsButton.transform.position = Vector3.Lerp(c_InitialPosWindows, c_FinalPosWindows, m_Increment);
            }
        }
        else if (m_GpsWindowState == EGPSWindowState.Closing)
        {
            // Move window to the closed position
            m_Increment -= c_SpeedOpenWindows * Time.deltaTime;

            // Closing starts from the current m_Increment, so an opening that was interrupted
            // slides back from where it stopped.
            if (m_Increment < 0f)
            {
                m_Increment = 0f;
                m_GpsButton.transform.position = c_InitialPosWindows;

                m_GpsWindowState = EGPSWindowState.Closed;
                // Once fully closed, the window is reset through OnClose and Go is unregistered;
                // on the next Update the top branch can reopen it for a new marker.
                m_GpsButton.OnClose();
                m_GoTouchable.RegisterAsTouchable(false);
            }
            else
            {
                m_GpsButton.transform.position = Vector3.Lerp(c_InitialPosWindows, c_FinalPosWindows, m_Increment);
            }
        }
    }

    public override void OnEscape()
    {
        GoToMainMenu();
    }

    public override void Leave()
    {
        base.Leave();

        // Saved before the dictionary is cleared below, because saving reads the live home
        // markers.
        SaveCompletedHomes(m_HomeMarkers);

        m_SlippyMap.Release();
        m_SlippyMap.gameObject.SetActive(false);
        m_HomeMarkers.Clear();

        // All three touchables are unregistered before the button objects they refer to are
        // destroyed.
        m_GoTouchable.RegisterAsTouchable(false);
        m_BackTouchable.RegisterAsTouchable(false);
        m_MapTouchable.RegisterAsTouchable(false);
        GameObject.DestroyImmediate(m_GpsButton.gameObject);
        GameObject.DestroyImmediate(m_BackButton.gameObject);

        // Camera
        m_Owner.ActivateCamera(GameManager.ECamera.Map, false);
        m_Owner.ActivateCamera(GameManager.ECamera.Main, true);

        tk2dUIManager.Instance.InputEnabled = false;
    }

    /// <summary>
    /// Disabled markers are ignored. A new marker only records the wish: if the window is open or
    /// moving, it starts closing, and Update reopens it once it is closed. Touching the shown
    /// marker again changes nothing.
    /// </summary>
    public void MarkerTouched(IMarkerLC marker)
    {
        if (!marker.IsEnabled)
        {
            return;
        }

        m_WantedMarker = marker;

        if (m_WantedMarker != m_MarkerTouched)
        {
            if (m_GpsWindowState != EGPSWindowState.Closed)
            {
                m_GpsWindowState = EGPSWindowState.Closing;
            }
        }
    }

    /// <summary>
    /// Reachable while the Go touchable is registered, from fully open until fully closed, and
    /// relies on m_MarkerTouched being set.
    /// </summary>
    public void ButtonGoTouched()
    {
        m_MarkerTouched.OnGoBtnPressed();

        if (m_Owner.KindGps == GameManager.EKindGPS.GivenGPSPosition)
        {
            InGameState inGameState = m_Owner.GetState<InGameState>();
            // Used only in GivenGPSPosition mode. The two elements are passed in reverse order;
            // CreateSocialMarker stores marker coordinates longitude first.
            double[] gps = m_MarkerTouched.Datas.GPS;
            inGameState.MapInGame.SetGPSDatas(gps[1], gps[0], m_MarkerTouched.Datas.Zoom);
        }
        AskForNewState<UpgradesTreeState>();
    }

    public void BackGPSTouched()
    {
        GoToMainMenu();
    }

    /// <summary>
    /// Any map touch clears both markers, so touching the same marker afterwards counts as a new
    /// choice.
    /// </summary>
    public void MapTouched()
    {
        if (m_GpsWindowState != EGPSWindowState.Closed)
        {
            m_GpsWindowState = EGPSWindowState.Closing;
        }

        m_MarkerTouched = null;
        m_WantedMarker = null;
    }

    public void OnWinMission()
    {
        m_MarkerTouched.OnWinMission();
    }

    /// <summary>
    /// Rewrites every saved home entry as enabled while keeping its day. With nothing saved, the
    /// null result is stored as an empty string.
    /// </summary>
    public void ResetAllBonusMissions()
    {
        Dictionary<byte, Pair<long, bool>> socialMissions = InitializeCompletedHomes();
        Dictionary<byte, IMarkerHome> socialMissionsPrepared = ResetBonusMissions(socialMissions);
        SaveCompletedHomes(socialMissionsPrepared);
    }

    /// <summary>
    /// Rebuilds the saved entries as FakeMarkerHome values and saves them; it expects
    /// m_MarkerTouched to be a MarkerPlayerHome.
    /// </summary>
    public void ApplyAndSaveHomePlayerBonusMissions()
    {
        Dictionary<byte, Pair<long, bool>> socialMissions = InitializeCompletedHomes();
        Dictionary<byte, IMarkerHome> socialMissionsPrepared = ApplyAndPrepareBonusMissions<MarkerPlayerHome, byte>(socialMissions);
        SaveCompletedHomes(socialMissionsPrepared);
    }

    private void GoToMainMenu()
    {
        AskForNewState<MainMenuState>();
    }

    /// <summary>
    /// Draws "+" and "-" zoom buttons in the top strip. It returns true when a button fires or when
    /// the current mouse event lies inside either button's rect. RepeatButton returns true on each
    /// GUI pass while held, so holding a button zooms repeatedly by 2.
    /// </summary>
    private bool Toolbar(UnitySlippyMap.Map map)
    {
        // Both axes use the X scale, so the buttons keep their aspect ratio.
        GUI.matrix = Matrix4x4.Scale(new Vector3(m_GUIXScale, m_GUIXScale, 1f));

        GUILayout.BeginArea(m_GUIRect);
        GUILayout.BeginHorizontal();

        bool hasTouchedGui = false;

        if (GUILayout.RepeatButton("+", GUILayout.ExpandHeight(true)))
        {
            map.Zoom(2f);
            hasTouchedGui = true;
        }

        // Seems like there is an issue with Event.current calls when using custom GUILayout setup.
        if (Event.current.type == EventType.MouseDrag || Event.current.type == EventType.MouseUp || Event.current.type == EventType.MouseDown)
        {
            // GetLastRect gives the button just laid out, so presses, drags and releases over "+"
            // count as GUI input even when RepeatButton reports false.
            if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
            {
                hasTouchedGui = true;
            }
        }

        if (Event.current.type == EventType.MouseDrag || Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseUp)
        {
            if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
            {
                hasTouchedGui = true;
            }
        }

        if (GUILayout.RepeatButton("-", GUILayout.ExpandHeight(true)))
        {
            map.Zoom(-2f);
            hasTouchedGui = true;
        }

        // Seems like there is an issue with Event.current calls when using custom GUILayout setup.
        if (Event.current.type == EventType.MouseDrag || Event.current.type == EventType.MouseUp || Event.current.type == EventType.MouseDown)
        {
            if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
            {
                hasTouchedGui = true;
            }
        }

        if (Event.current.type == EventType.MouseDrag || Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseUp)
        {
            if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
            {
                hasTouchedGui = true;
            }
        }

        GUILayout.EndHorizontal();
        GUILayout.EndArea();

        return hasTouchedGui;
    }

    /// <summary>
    /// Skips the "_Player" entry and, unless the debug flags are set, shows only the city of the
    /// current level.
    /// </summary>
    private void CreateCitiesMarkers()
    {
        foreach (City city in m_Owner.Cities)
        {
            string cityId = city.MarkerDatas.CityId;
            if (cityId.Equals("_Player"))
            {
                continue;
            }

            if (!m_Owner.IsBool(GameManager.EBools.IsDebug | GameManager.EBools.DebugShowAllCities) && !m_Owner.IsCurrentLevelCity(cityId))
            {
                continue;
            }

            // Compute city datas
            SMarkerInfos markerDatas = city.MarkerDatas;

            // Create marker
            GameObject markerObj = AssetManager.Instance.InstantiatePrefab(c_MarkerPrefabPath);
            markerObj.layer = (int)EMapLayer.Marker;
            // Created from the city's GPS data and the marker prefab, then given its marker data
            // and enabled.
            MarkerLC marker = m_SlippyMap.CreateMarker<MarkerCity>(markerDatas.CityId, markerDatas.GPS, markerObj);
            marker.Datas = markerDatas;
            marker.IsEnabled = true;

            // Center map on it
            m_SlippyMap.CenterWGS84 = marker.CoordinatesWGS84;
        }
    }

    /// <summary>
    /// Returns null for a missing home place. Otherwise it places a marker of type M at the place's
    /// coordinates and sets its last game day and enabled flag from the saved entry for key. The
    /// marker is enabled when all levels are finished; otherwise only while the cap is not reached
    /// and, if an entry exists, its flag is true. Example: cap not reached, entry (12, false),
    /// levels unfinished gives a disabled marker with day 12.
    /// </summary>
    private M CreateSocialMarker<K, M>(HomePlace homePlace, string markerPrefabPath,
        IDictionary<K, Pair<long, bool>> savedMissions, K key, string markerNameFormat, bool reachMaxBonusCredits) where M : MarkerHome
    {
        if (homePlace == null)
        {
            XKLog.Log("Error", "EarthMapState :: CreateSocialMarker -> home place invalid");
            return null;
        }

        // Compute datas
        string name = string.Format(markerNameFormat, homePlace.Name);
        double latitude = homePlace.Latitude;
        double longitude = homePlace.Longitude;

        // Create marker
        GameObject markerObj = AssetManager.Instance.InstantiatePrefab(markerPrefabPath);
        markerObj.layer = (int)EMapLayer.Marker;
        // Coordinates are given longitude first.
        M newMarker = m_SlippyMap.CreateMarker<M>(name, new double[] { longitude, latitude }, markerObj);

        // Init datas
        newMarker.Datas = new SMarkerInfos(name, name, latitude, longitude, 16);

        if (savedMissions != null && savedMissions.ContainsKey(key))
        {
            Pair<long, bool> dayBonusInfos = savedMissions[key];
            newMarker.LastGameDay = dayBonusInfos.A;
            newMarker.IsEnabled = m_Owner.HasFinishedAllLevels || (!reachMaxBonusCredits && dayBonusInfos.B);
        }
        else
        {
            newMarker.LastGameDay = 0L;
            newMarker.IsEnabled = m_Owner.HasFinishedAllLevels || (!reachMaxBonusCredits);
        }
        return newMarker;
    }

    /// <summary>
    /// Keys are each home's index in the filtered list, so saved entries match by position; a null
    /// place yields no marker and its index is skipped.
    /// </summary>
    private void CreateHomeMarkers(IDictionary<byte, Pair<long, bool>> savedMissions, bool reachMaxBonusCredits)
    {
        List<HomePlace> homePlaces = GetHomePlaces();
        if (homePlaces == null)
        {
            return;
        }

        for (byte homeId = 0; homeId < homePlaces.Count; homeId++)
        {
            MarkerPlayerHome marker = CreateSocialMarker<byte, MarkerPlayerHome>(homePlaces[homeId],
                c_HomeMarkerPrefabPath, savedMissions, homeId, "{0}", reachMaxBonusCredits);

            if (marker == null)
            {
                continue;
            }

            marker.Key = homeId;
            m_HomeMarkers.Add(homeId, marker);
        }
    }

    /// <summary>
    /// Copies the global list so that removing unlocated places leaves HomePlace.AllHomePlaces
    /// intact. In simulated social mode, the first entry is replaced with a place at hard-coded
    /// coordinates. Walking backwards keeps the remaining indexes valid during RemoveAt.
    /// </summary>
    private List<HomePlace> GetHomePlaces()
    {
        m_Owner.CreateDefaultHomePlace();
        List<HomePlace> allHomePlaces = new List<HomePlace>(HomePlace.AllHomePlaces);

        if (m_Owner.SocialSimulated)
        {
            allHomePlaces[0] = new HomePlace("Valras plage", 43.242110, 3.282450);
        }

        for (int homeId = allHomePlaces.Count - 1; homeId >= 0; homeId--)
        {
            if (!allHomePlaces[homeId].Located)
            {
                allHomePlaces.RemoveAt(homeId);
            }
        }

        return allHomePlaces;
    }

    /// <summary>
    /// Null in, null out; each saved key becomes an enabled FakeMarkerHome that keeps its saved
    /// day.
    /// </summary>
    private static Dictionary<K, IMarkerHome> ResetBonusMissions<K>(Dictionary<K, Pair<long, bool>> savedMissions)
    {
        if (savedMissions == null)
        {
            return null;
        }

        Dictionary<K, IMarkerHome> socialMissionsResult = new Dictionary<K, IMarkerHome>();
        foreach (KeyValuePair<K, Pair<long, bool>> pair in savedMissions)
        {
            Pair<long, bool> dayBonusInfos = pair.Value;
            socialMissionsResult.Add(pair.Key, new FakeMarkerHome(dayBonusInfos.A, true));
        }

        return socialMissionsResult;
    }

    /// <summary>
    /// Returns null when nothing is saved or when the touched marker's key has no saved entry. The
    /// cast throws if m_MarkerTouched is not an M.
    /// </summary>
    private Dictionary<K, IMarkerHome> ApplyAndPrepareBonusMissions<M, K>(Dictionary<K, Pair<long, bool>> savedMissions) where M : IMarkerKey<K>
    {
        if (savedMissions == null)
        {
            return null;
        }

        M marker = (M)m_MarkerTouched;
        K socialId = marker.Key;
        if (!savedMissions.ContainsKey(socialId))
        {
            return null;
        }

        Pair<long, bool> dayBonusInfos = savedMissions[socialId];
        dayBonusInfos.A = marker.LastGameDay;
        dayBonusInfos.B = marker.IsEnabled;

        Dictionary<K, IMarkerHome> socialMissionsResult = new Dictionary<K, IMarkerHome>();
        foreach (KeyValuePair<K, Pair<long, bool>> pair in savedMissions)
        {
            dayBonusInfos = pair.Value;
            socialMissionsResult.Add(pair.Key, new FakeMarkerHome(dayBonusInfos.A, dayBonusInfos.B));
        }

        return socialMissionsResult;
    }

    /// <summary>
    /// Parses "key#day#flag" entries split on ';'. Example: "0#17#1;2#0#0;" gives key 0 with (17,
    /// true) and key 2 with (0, false). The empty piece after the final ';' is skipped silently,
    /// and other pieces with fewer than three fields are logged and skipped. Null or empty input
    /// returns null, non-numeric fields make Parse throw, and a repeated key makes Add throw.
    /// </summary>
    private static Dictionary<K, Pair<long, bool>> InitializeCompletedSocial<K>(string saveValue)
    {
        Dictionary<K, Pair<long, bool>> socialMissions = null;
        if (!string.IsNullOrEmpty(saveValue))
        {
            string[] missions = saveValue.Split(';');
            int nbSocial = missions.Length;

            if (nbSocial > 0)
            {
                socialMissions = new Dictionary<K, Pair<long, bool>>(nbSocial);
                for (int missionId = 0; missionId < nbSocial; missionId++)
                {
                    string missionStr = missions[missionId];
                    string[] info = missionStr.Split('#');
                    if (info.Length < 3)
                    {
                        if (!string.IsNullOrEmpty(missionStr))
                        {
                            // do not notify empty string
                            XKLog.Log("Error", string.Format("EarthMapState :: InitializeCompletedSocial -> Some datas are missing or the format is not correct for the savedMission {0}", missionStr));
                        }
                        continue;
                    }

                    // Convert.ChangeType needs K to be convertible from string, as byte is.
                    K socialId = (K)Convert.ChangeType(info[0], typeof(K));
                    long day = long.Parse(info[1]);
                    bool enable = int.Parse(info[2]) != 0;
                    socialMissions.Add(socialId, new Pair<long, bool>(day, enable));
                }
            }
        }
        return socialMissions;
    }

    /// <summary>
    /// Writes each entry as its key, last game day and 1 or 0 for enabled, joined by '#' and ended
    /// by ';', which is the format InitializeCompletedSocial reads back. Null or empty input gives
    /// an empty string.
    /// </summary>
    private static string SaveCompletedSocial<K, M>(Dictionary<K, M> friendsMissions) where M : IMarkerHome
    {
        StringBuilder newSaveMissions = new StringBuilder();
        if (friendsMissions != null && friendsMissions.Count > 0)
        {
            foreach (KeyValuePair<K, M> missionData in friendsMissions)
            {
                M socialMission = missionData.Value;

                newSaveMissions.Append(missionData.Key);
                newSaveMissions.Append('#');
                newSaveMissions.Append(socialMission.LastGameDay);
                newSaveMissions.Append('#');
                newSaveMissions.Append((socialMission.IsEnabled) ? 1 : 0);
                newSaveMissions.Append(';');
            }
        }
        return newSaveMissions.ToString();
    }

    private static Dictionary<byte, Pair<long, bool>> InitializeCompletedHomes()
    {
        return InitializeCompletedMissions<byte>("HomeMission");
    }

    private static void SaveCompletedHomes(Dictionary<byte, IMarkerHome> homeMissions)
    {
        SaveCompletedMissions(homeMissions, "HomeMission");
    }

    /// <summary>
    /// The stored value is cast to string, so under saveKey it must be a string or null.
    /// </summary>
    private static Dictionary<K, Pair<long, bool>> InitializeCompletedMissions<K>(string saveKey)
    {
        string saveValue = (string)SaveManager.Instance.GetValue(saveKey);
        return InitializeCompletedSocial<K>(saveValue);
    }

    private static void SaveCompletedMissions<K>(Dictionary<K, IMarkerHome> homeMissions, string saveKey)
    {
        string saveHomeMissions = SaveCompletedSocial(homeMissions);
        SaveManager.Instance.SetValue(saveKey, saveHomeMissions);
    }
}
