/*
 * Sets up and drives a Unity game. Awake builds the application state machine; any instance after
 * the first destroys itself and calls OnReloadScene on the surviving one. Start initializes the
 * state machine, applies language and missing-text settings, builds the manager list through
 * CreateManagers and then calls StartApplication. Each Update, FixedUpdate and LateUpdate ticks
 * the registered managers in registration order before the state machine. In the editor, inspector
 * changes to language, missing text, sound and the connector are re-applied every frame. Static
 * properties reach settings through MonoBehaviourPersistantSingleton<Main>.Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using JalbeVio.Asset;
using JalbeVio.Context;
using JalbeVio.Net;
using JalbeVio.Pause;
using JalbeVio.Sound;

namespace JalbeVio.GameGeneric
{
    public abstract class Main : MonoBehaviourManagerBase<Main>
    {
        #region Inspector

        /// <summary>
        /// Subclasses set up their cameras here; it is called only from InitializeCameraManager,
        /// and only when the camera manager is valid.
        /// </summary>
        protected abstract void InitializeCameras();

        public enum EOrientationFakerBase
        {
            Portrait,
            Landscape,
            Count,
        }

        /// <summary>
        /// Count is the off value: any other choice adds a DeviceOrientationFaker in the editor
        /// when Uninput is used.
        /// </summary>
        [SerializeField] protected EOrientationFakerBase m_FakeDeviceOrientation = EOrientationFakerBase.Count;
        [Header("Debug")]
        [SerializeField] protected bool m_UseObjectCounter = false;

        [Header("Uninput")]
        [SerializeField] protected bool m_UseUninput = false;
        [SerializeField] protected bool m_UseUnityRemote = false;

        [Header("Network")]
        [SerializeField] protected bool m_ShowConnector = false;
        /// <summary>
        /// Holds the last connector state passed to the network manager; comparing against it each
        /// editor frame means ShowConnector is called only when the inspector toggle changes.
        /// </summary>
        private bool m_ShowingConnector = false;
        [SerializeField] private bool m_EnableForceNetworkReachability = false;
        /// <summary>
        /// IsInternetReachable uses this in place of the real reachability only while the enable
        /// flag is set.
        /// </summary>
        [SerializeField] private UnityEngine.NetworkReachability m_ForceNetworkReachability = UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork;
        [SerializeField] protected ENetworkType m_NetworkType = ENetworkType.None;
        [SerializeField] protected string m_DomainUrl = "";
        public enum ENetworkType { None, Unity, Nuggeta, Steam, PhotonBoltUDP, PhotonBoltSteam }

        [Header("Platform")]
        [SerializeField] private bool m_EnableForcePlatform = false;
        [SerializeField] private UnityEngine.RuntimePlatform m_ForcePlatform = UnityEngine.RuntimePlatform.WindowsEditor;

        [SerializeField] private Localization.EMissingTextBehaviour m_MissingText;
        /// <summary>
        /// Starts at Count so the first MissingText call applies the inspector value, unless that
        /// value is itself Count.
        /// </summary>
        private Localization.EMissingTextBehaviour m_MissingTextMem = Localization.EMissingTextBehaviour.Count;
        [Header("Localization")]
        [SerializeField] private UnityEngine.SystemLanguage m_ForceLanguage = UnityEngine.SystemLanguage.Unknown;
        /// <summary>
        /// Starts at Unknown, so a forced language of Unknown never triggers a load.
        /// </summary>
        private UnityEngine.SystemLanguage m_ForcedLanguage = UnityEngine.SystemLanguage.Unknown;

        [Header("Sounds")]
        [SerializeField] protected bool m_PlaySounds = true;
        /// <summary>
        /// Starts true, so an m_PlaySounds of false mutes the master volume on the first editor
        /// Update.
        /// </summary>
        private bool m_CurrentSoundsState = true;
        [SerializeField] protected bool m_CheckSoundSpam = true;

        [Header("Demo")]
        [SerializeField] protected bool m_Demo = false;

        [Header("Dev")]
        [SerializeField] protected bool m_DevBuild = false;

        [SerializeField] protected bool m_UseOnGUI = true;

        /// <summary>
        /// Serves both as the PlayerPrefs key holding the next screenshot index and as the file
        /// name prefix.
        /// </summary>
        [SerializeField] private string m_ScreenshotKey = nameof(Main);
        [SerializeField] private KeyCode m_TakeScreenKey = KeyCode.F12;
        private const string c_ScreenshotFormat = "{0}_{1:00}_{2:00}_{3}_{4:000}.png";

        /// <summary>
        /// These are handled in Awake before the duplicate check, so a duplicate instance also
        /// deactivates its entries before destroying itself.
        /// </summary>
        [SerializeField] private List<GameObject> m_ToDeactiveAtStart = new List<GameObject>();

        #endregion

        protected AssetManager m_AssetManager = null;
        protected DownloadManager m_DownloadManager = null;
        protected ConfigManager m_ConfigManager = null;
        protected SaveManager m_SaveManager = null;
        protected SessionManager m_SessionManager = null;
        protected CameraManager m_CameraManager = null;
        protected Uninput m_Uninput = null;
        protected NetworkManager m_NetworkManager = null;
        protected PhysicManager m_PhysicManager = null;
        protected PauseManager m_PauseManager = null;
        protected NotifierManager m_NotifierManager = null;
        protected SoundManager m_SoundManager = null;
        protected MusicManager m_MusicManager = null;
        protected ContextManager m_ContextManager = null;
        protected RequestManager m_RequestManager = null;

        /// <summary>
        /// Stays null until Start runs InitializeManagers; the per-frame loops check for that.
        /// </summary>
        protected IManager[] m_Managers = null;
        protected int m_ManagersCount = 0;

        /// <summary>
        /// Next number for screenshot file names; it is loaded in Awake and saved after each
        /// capture.
        /// </summary>
        private int m_ScreenshotIdx;

        protected JalbeVio.AdvancedFSM.FSM m_Application = null;

        /// <summary>
        /// Static, so it stays set across scene loads and marks that a Main has already passed
        /// Awake.
        /// </summary>
        private static bool s_Inited = false;

        public JalbeVio.AdvancedFSM.FSM ApplicationFsm { get { return m_Application; } }

        protected sealed override void Awake()
        {
            // Runs before base.Awake and OnAwake, so an override of CreateApplicationFSM cannot
            // rely on state those set up.
            m_Application = CreateApplicationFSM("Application");

            Misc.UseUnityRemote = m_UseUnityRemote;

            DeactivateObjects();

            // A second Main, such as one in a reloaded scene, removes its own GameObject
            // immediately and hands over to the surviving instance; base.Awake, OnAwake and the
            // logger setup never run for it.
            if (s_Inited == true)
            {
                Object.DestroyImmediate(gameObject);
                MonoBehaviourPersistantSingleton<Main>.Instance.OnReloadScene();
                return;
            }
            else
                s_Inited = true;

            ObjectCounter.Active = m_UseObjectCounter;

            base.Awake();

            // Resumes numbering from the saved index and falls back to the field's current value,
            // 0, when nothing is stored.
            m_ScreenshotIdx = PlayerPrefs.GetInt(m_ScreenshotKey, m_ScreenshotIdx);
            OnAwake();

            InitializeLogger();
        }

        protected override void Start()
        {
            base.Start();

            m_Application.Name = "Application";
            m_Application.Initialize();

            // Both run before InitializeManagers; in the editor, UpdatePublicData repeats them
            // every frame.
            ForceLanguage();
            MissingText();

            InitializeManagers();

            StartApplication();
        }

        protected override void Update()
        {
            base.Update();

            // Editor-only syncing runs first, so the sound manager's volume and spam flag are set
            // before managers tick this frame.
            UpdatePublicData();

            UpdateScreenshot();

            if (m_DevBuild)
                UpdateDevShortcuts();

            if (m_Managers != null)
            {
                // Uses the count recorded with the array; managers run in the order CreateManagers
                // registered them, ahead of the state machine.
                for (int i = 0; i < m_ManagersCount; ++i)
                    m_Managers[i].Update();
            }

            if (m_Application.XKActive)
                m_Application.Update();

            if (Application.isEditor)
            {
                // Checked only with Uninput on, because m_NetworkManager is created only on that
                // path in CreateManagers.
                if (m_UseUninput && m_ShowConnector != m_ShowingConnector)
                {
                    m_NetworkManager.ShowConnector(m_ShowConnector, false);
                    m_ShowingConnector = m_ShowConnector;
                }
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (m_Managers != null)
            {
                for (int i = 0; i < m_ManagersCount; ++i)
                    m_Managers[i].FixedUpdate();
            }

            if (m_Application.XKActive)
                m_Application.FixedUpdate();
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (m_Managers != null)
            {
                for (int i = 0; i < m_ManagersCount; ++i)
                    m_Managers[i].LateUpdate();
            }

            if (m_Application.XKActive)
                m_Application.LateUpdate();
        }

        protected virtual void OnGUI()
        {
            // Draws the state machine first and then every manager; m_UseOnGUI skips only the
            // state machine.
            if (m_UseOnGUI)
                m_Application.OnGUI();
            if (m_Managers != null)
            {
                for (int i = 0; i < m_Managers.Length; ++i)
                    m_Managers[i].OnGUI();
            }
        }

        protected virtual void OnDrawGizmos()
        {
            // Unity can draw gizmos before Awake or Start has run, so both references are checked
            // for null.
            if (m_Application != null)
                m_Application.OnDrawGizmos();
            if (m_Managers != null)
            {
                for (int i = 0; i < m_Managers.Length; ++i)
                    m_Managers[i].OnDrawGizmos();
            }
        }

        public static void ClearManagers()
        {
            // Calls Clear on each registered manager of the surviving instance; the array must
            // already have been built by Start.
            foreach (var manager in MonoBehaviourPersistantSingleton<Main>.Instance.m_Managers)
                manager.Clear();
        }

        #region Callbacks static data

        public delegate void OnApplicationQuitDlg();
        public delegate void OnApplicationPauseDlg(bool b);
        public delegate void OnApplicationFocusDlg(bool b);

        private static OnApplicationQuitDlg s_OnApplicationQuit = null;
        private static OnApplicationPauseDlg s_OnApplicationPause = null;
        private static OnApplicationFocusDlg s_OnApplicationFocus = null;

        /// <summary>
        /// Each slot holds one delegate and assignment replaces it; using += through the property
        /// combines handlers instead.
        /// </summary>
        public static OnApplicationQuitDlg OnApplicationQuitCB
        {
            get { return s_OnApplicationQuit; }
            set { s_OnApplicationQuit = value; }
        }
        public static OnApplicationPauseDlg OnApplicationPauseCB
        {
            get { return s_OnApplicationPause; }
            set { s_OnApplicationPause = value; }
        }
        public static OnApplicationFocusDlg OnApplicationFocusCB
        {
            get { return s_OnApplicationFocus; }
            set { s_OnApplicationFocus = value; }
        }

        #endregion

        /// <summary>
        /// Forwards Unity's quit, pause and focus messages to the static slots, and does nothing
        /// when a slot is empty.
        /// </summary>
        protected virtual void OnApplicationQuit()
        {
            if (s_OnApplicationQuit != null)
                s_OnApplicationQuit();
        }

        protected virtual void OnApplicationPause(bool b)
        {
            if (s_OnApplicationPause != null)
                s_OnApplicationPause(b);
        }

        protected virtual void OnApplicationFocus(bool b)
        {
            if (s_OnApplicationFocus != null)
                s_OnApplicationFocus(b);
        }

        protected virtual void OnAwake()
        {
        }

        protected virtual void OnReloadScene()
        {
        }

        public static bool Demo
        {
            get { return MonoBehaviourPersistantSingleton<Main>.Instance.m_Demo; }
            set { MonoBehaviourPersistantSingleton<Main>.Instance.m_Demo = value; }
        }
        public static bool DevBuild { get { return MonoBehaviourPersistantSingleton<Main>.Instance.m_DevBuild; } }
        public static SystemLanguage ForcedLanguage { get { return MonoBehaviourPersistantSingleton<Main>.Instance.m_ForcedLanguage; } }
        /// <summary>
        /// Returns 1.0 on every platform.
        /// </summary>
        public static float SafeZone
        {
            get
            {
                RuntimePlatform platform = Platform;
                return 1.0f;
            }
        }

        public static RuntimePlatform Platform
        {
            get
            {
                // The forced platform applies only while an instance exists and its enable flag is
                // set; otherwise Unity's own platform is returned.
                if (MonoBehaviourPersistantSingleton<Main>.Instance != null && MonoBehaviourPersistantSingleton<Main>.Instance.m_EnableForcePlatform == true)
                    return MonoBehaviourPersistantSingleton<Main>.Instance.m_ForcePlatform;
                return Application.platform;
            }
        }

        public string BundleVersion { get { return Application.version; } }

        public static bool IsInternetReachable(bool limitToWifi)
        {
            NetworkReachability nr = Application.internetReachability;
            if (MonoBehaviourPersistantSingleton<Main>.Instance != null && MonoBehaviourPersistantSingleton<Main>.Instance.m_EnableForceNetworkReachability == true)
                nr = MonoBehaviourPersistantSingleton<Main>.Instance.m_ForceNetworkReachability;

            // LAN reachability counts in both modes, while carrier data counts only when
            // limitToWifi is false. Example: carrier data gives false with limitToWifi true and
            // true with it false; NotReachable gives false either way.
            bool result = nr == NetworkReachability.ReachableViaLocalAreaNetwork;
            if (result == false && limitToWifi == false)
                result = nr == NetworkReachability.ReachableViaCarrierDataNetwork;
            return result;
        }

        public static JalbeVio.AdvancedFSM.FSM Fsm { get { return MonoBehaviourPersistantSingleton<Main>.Instance.m_Application; } }

        /// <summary>
        /// Returns None instead of failing when no instance exists.
        /// </summary>
        public static ENetworkType NetworkType { get { return MonoBehaviourPersistantSingleton<Main>.Instance == null ? Main.ENetworkType.None : MonoBehaviourPersistantSingleton<Main>.Instance.m_NetworkType; } }

        #region Initialize managers

        /// <summary>
        /// The asset and config managers are fetched and set up but are not added to mgrLst, so
        /// Main does not tick them each frame.
        /// </summary>
        protected void InitializeAssetManager(List<IManager> mgrLst)
        {
            Singleton<AssetManager>.GetInstance(out m_AssetManager);
            if (m_AssetManager.IsValid("AssetManager") == true)
                InitializeAssetManagerFolders();
        }

        protected void InitializeConfigManager(List<IManager> mgrLst)
        {
            Singleton<ConfigManager>.GetInstance(out m_ConfigManager);
            if (m_ConfigManager.IsValid("ConfigManager") == true)
                RegisterConfigFiles();
        }

        protected void InitializeSaveManager(List<IManager> mgrLst)
        {
            Singleton<SaveManager>.GetInstance(out m_SaveManager);
            // The save pattern is registered before the main save is created, and the handler is
            // subscribed before FireOnLoadMainSave, so it is attached when the first load is
            // signalled.
            if (m_SaveManager.IsValid("SaveManager") == true)
            {
                InitializeSavePattern();
                m_SaveManager.CreateMainSave();

                // Like every initializer here, a null list still initializes the manager but
                // leaves it unregistered.
                if (mgrLst != null)
                    mgrLst.Add(m_SaveManager);

                SaveManager.OnMainSaveLoaded += OnLoadMainSave;
                FireOnLoadMainSave();
            }
        }

        protected void InitializeSessionManager(List<IManager> mgrLst)
        {
            Singleton<SessionManager>.GetInstance(out m_SessionManager);
            if (m_SessionManager.IsValid("SessionManager") == true)
            {
                if (mgrLst != null)
                    mgrLst.Add(m_SessionManager);
            }
        }

        protected void InitializePhysicManager(List<IManager> mgrLst)
        {
            Singleton<PhysicManager>.GetInstance(out m_PhysicManager);
            if (m_PhysicManager.IsValid("PhysicManager") == true)
            {
                if (mgrLst != null)
                    mgrLst.Add(m_PhysicManager);
            }
        }

        protected void InitializePauseManager(List<IManager> mgrLst)
        {
            Singleton<PauseManager>.GetInstance(out m_PauseManager);
            if (m_PauseManager.IsValid("PauseManager") == true)
            {
                if (mgrLst != null)
                    mgrLst.Add(m_PauseManager);
            }
        }

        protected void InitializeCoroutineManager(List<IManager> mgrLst)
        {
            CoroutineManager coroutineManager = null;
            Singleton<CoroutineManager>.GetInstance(out coroutineManager);
            if (coroutineManager.IsValid("CoroutineManager") == true)
            {
                if (mgrLst != null)
                    mgrLst.Add(coroutineManager);
            }
        }

        protected void InitializeSoundManager(List<IManager> mgrLst)
        {
            Singleton<SoundManager>.GetInstance(out m_SoundManager);
            if (m_SoundManager.IsValid("SoundManager") == true)
            {
                if (mgrLst != null)
                    mgrLst.Add(m_SoundManager);
            }
        }

        protected void InitializeMusicManager(List<IManager> mgrLst)
        {
            Singleton<MusicManager>.GetInstance(out m_MusicManager);
            if (m_MusicManager.IsValid("MusicManager") == true)
            {
                if (mgrLst != null)
                    mgrLst.Add(m_MusicManager);
            }
        }

        protected void InitializeNotifierManager(List<IManager> mgrLst)
        {
            Singleton<NotifierManager>.GetInstance(out m_NotifierManager);
            if (m_NotifierManager.IsValid("NotifierManager") == true)
            {
                if (mgrLst != null)
                    mgrLst.Add(m_NotifierManager);
            }
        }

        protected void InitializeCameraManager(List<IManager> mgrLst)
        {
            Singleton<CameraManager>.GetInstance(out m_CameraManager);
            if (m_CameraManager.IsValid("CameraManager") == true)
            {
                InitializeCameras();
                if (mgrLst != null)
                    mgrLst.Add(m_CameraManager);
            }
        }

        protected void InitializeContextManager(List<IManager> mgrLst)
        {
            Singleton<ContextManager>.GetInstance(out m_ContextManager);
            if (m_ContextManager.IsValid("ContextManager") == true)
            {
                if (mgrLst != null)
                    mgrLst.Add(m_ContextManager);
            }
        }

        protected void InitializeDownloadManager(List<IManager> mgrLst)
        {
            Singleton<DownloadManager>.GetInstance(out m_DownloadManager);
            if (m_DownloadManager.IsValid("DownloadManager") == true)
            {
                if (mgrLst != null)
                    mgrLst.Add(m_DownloadManager);
                // An empty inspector URL keeps whatever domain the download manager already has.
                if (string.IsNullOrEmpty(m_DomainUrl) == false)
                    m_DownloadManager.DomainUrl = m_DomainUrl;
            }
        }

        protected void InitializeRequestManager(List<IManager> mgrLst)
        {
            Singleton<RequestManager>.GetInstance(out m_RequestManager);
            if (m_RequestManager.IsValid("RequestManager") == true)
            {
                if (mgrLst != null)
                    mgrLst.Add(m_RequestManager);
            }
        }

        protected virtual void InitializeUninput(List<IManager> mgrLst)
        {
            Singleton<Uninput>.GetInstance(out m_Uninput);
            if (m_Uninput.IsValid("Uninput") == true)
            {
                if (mgrLst != null)
                    mgrLst.Add(m_Uninput);

                // Orientation faking happens only in the editor, and Count leaves it off.
                if (Application.isEditor && m_FakeDeviceOrientation != EOrientationFakerBase.Count)
                    m_Uninput.AddXKComponent<DeviceOrientationFaker>(true).DefaultIsLandscape = (m_FakeDeviceOrientation == EOrientationFakerBase.Landscape);
            }
        }

        protected virtual void InitializeNetworkManager(List<IManager> mgrLst)
        {
            Singleton<JalbeVio.Net.NetworkManager>.GetInstance(out m_NetworkManager);
            if (m_NetworkManager.IsValid("NetworkManager") == true)
            {
                // The Contains check keeps the network manager from being registered twice, which
                // would tick it twice per frame.
                if (mgrLst != null && mgrLst.Contains(m_NetworkManager) == false)
                    mgrLst.Add(m_NetworkManager);
            }
        }

        #endregion

        protected virtual void FireOnLoadMainSave()
        {
            m_SaveManager.FireMainSaveLoaded();
        }

        protected virtual void OnLoadMainSave()
        {
        }

        private void DeactivateObjects()
        {
            for (int i = 0; i < m_ToDeactiveAtStart.Count; ++i)
            {
                if (m_ToDeactiveAtStart[i] != null)
                    m_ToDeactiveAtStart[i].SetActive(false);
            }
        }

        private void InitializeManagers()
        {
            List<IManager> mgrLst = new List<IManager>();
            CreateManagers(mgrLst);
            // m_Managers is a copy of the list, and m_ManagersCount records its length for the
            // frame loops.
            m_Managers = mgrLst.ToArray();
            m_ManagersCount = mgrLst.Count;
        }

        private void UpdatePublicData()
        {
            if (Application.isEditor)
            {
                ForceLanguage();
                MissingText();
                // Reacts only to a change of the toggle: turning sound back on restores the saved
                // MasterVolume, and turning it off sets the master volume to 0.
                if (m_CurrentSoundsState != m_PlaySounds)
                {
                    m_CurrentSoundsState = m_PlaySounds;
                    if (m_PlaySounds == true)
                    {
                        SaveFile sf = m_SaveManager.GetSaveFile(m_SaveManager.MainSaveName);
                        // The unboxing cast requires the stored value to be a float, as the 1.0f
                        // default from InitializeSavePattern is.
                        m_SoundManager.MasterVolume = (float)sf.GetValue("MasterVolume");
                    }
                    else
                        m_SoundManager.MasterVolume = 0.0f;
                }
                m_SoundManager.CheckSpam = m_CheckSoundSpam;
            }
        }

        private void ForceLanguage()
        {
            // Loads only when the inspector value differs from the last one applied, so the
            // per-frame editor call does not reload the language every frame.
            if (m_ForceLanguage != m_ForcedLanguage)
            {
                Localization.LoadLanguage(m_ForceLanguage);
                m_ForcedLanguage = m_ForceLanguage;
            }
        }

        private void MissingText()
        {
            if (m_MissingText != m_MissingTextMem)
            {
                Localization.MissingCase = m_MissingText;
                m_MissingTextMem = m_MissingText;
            }
        }

        #region Screenshot

        private void UpdateScreenshot()
        {
            // Setting the key to KeyCode.None disables the shortcut.
            if (m_TakeScreenKey != KeyCode.None && Input.GetKeyDown(m_TakeScreenKey))
                TakeScreenshot();
        }

        public static string CaptureScreenshot()
        {
            // Returns the generated file name; Unity's ScreenCapture does the capture itself.
            return MonoBehaviourPersistantSingleton<Main>.Instance.TakeScreenshot();
        }

        private string TakeScreenshot()
        {
            System.DateTime n = System.DateTime.Now;
            // An empty key falls back to the product name as the prefix.
            var prefix = string.IsNullOrEmpty(m_ScreenshotKey) ? Application.productName : m_ScreenshotKey;
            // With prefix Main and index 5, a capture on month 3, day 7 is named
            // <year>_03_07_Main_005.png; an index above 999 just grows wider.
            string p = string.Format(c_ScreenshotFormat, n.Year, n.Month, n.Day, prefix
                , m_ScreenshotIdx++);
            ScreenCapture.CaptureScreenshot(p);

            // The incremented index is saved at once, so numbering continues from there in the
            // next run.
            PlayerPrefs.SetInt(m_ScreenshotKey, m_ScreenshotIdx);

            return p;
        }

        #endregion

        /// <summary>
        /// Called from Awake for every instance, including one about to be destroyed as a
        /// duplicate.
        /// </summary>
        protected virtual JalbeVio.AdvancedFSM.FSM CreateApplicationFSM(object reference)
        {
            return new JalbeVio.AdvancedFSM.FSM(reference);
        }

        protected virtual void SetApplicationDefaultApplicationOptions()
        {
            m_Application.SetDefaultOption(JalbeVio.AdvancedFSM.FSM.EQueue.Push);
            m_Application.SetDefaultOption(JalbeVio.AdvancedFSM.FSM.EStack.Clear);
            m_Application.SetDefaultOption(JalbeVio.AdvancedFSM.FSM.EExit.DoNothing);
        }

        /// <summary>
        /// Publishes the Demo flag to the state machine's shared values; an override that does not
        /// call base leaves it unwritten.
        /// </summary>
        protected virtual void StartApplication()
        {
            JalbeVio.AdvancedFSM.FSMState.WriteValue("Demo", m_Demo);
        }

        protected virtual void InitializeLogger()
        {
            XKLog.EnableLogType("Error", true);
            XKLog.EnableLogType("Warning", true);
            XKLog.EnableLogType("Debug", true);
            XKLog.EnableLogType("Game", true);
            XKLog.EnableLogType("Save", true);
        }

        /// <summary>
        /// Registration order here becomes the per-frame update order. Uninput and NetworkManager
        /// are created only when m_UseUninput is set, and the connector sync in Update relies on
        /// that.
        /// </summary>
        protected virtual void CreateManagers(List<IManager> mgrLst)
        {
            InitializeAssetManager(mgrLst);
            InitializeConfigManager(mgrLst);
            InitializeSessionManager(mgrLst);
            InitializeSaveManager(mgrLst);
            InitializePhysicManager(mgrLst);
            InitializePauseManager(mgrLst);
            InitializeCoroutineManager(mgrLst);
            InitializeNotifierManager(mgrLst);
            InitializeSoundManager(mgrLst);
            InitializeMusicManager(mgrLst);
            InitializeCameraManager(mgrLst);
            InitializeContextManager(mgrLst);
            InitializeDownloadManager(mgrLst);
            InitializeRequestManager(mgrLst);
            if (m_UseUninput == true)
            {
                InitializeUninput(mgrLst);
                InitializeNetworkManager(mgrLst);
            }
        }

        protected virtual void InitializeAssetManagerFolders()
        {
        }

        protected virtual void InitializeSavePattern()
        {
            // These defaults also supply the MasterVolume value that UpdatePublicData reads back
            // when sound is switched on again.
            m_SaveManager.AddPatternEntry("MasterVolume", 1.0f);
            m_SaveManager.AddPatternEntry("MusicVolume", 0.5f);
            m_SaveManager.AddPatternEntry("FxVolume", 0.5f);
        }

        protected virtual void RegisterConfigFiles()
        {
        }

        protected virtual void UpdateDevShortcuts()
        {
            // Holding H and pressing G toggles the mask: if the 2D culling mask was changed it is
            // reverted, otherwise it is set to 0. This runs only when m_DevBuild is set.
            if (Input.GetKey(KeyCode.H) && Input.GetKeyDown(KeyCode.G) && m_CameraManager.IsValid("CameraManager") == true)
            {
                if (m_CameraManager.ShouldRevertCullingMask2D() == true)
                    m_CameraManager.RevertCullingMask2D();
                else
                    m_CameraManager.ChangeCullingMask2D(0);
            }
        }
    }
}
