#if XKT
using System;
using System.Net.Sockets;

using JalbeVio.Data;
using JalbeVio.Net.Gui;

namespace JalbeVio.Net
{
    public partial class NetworkManager : ManagerBase<NetworkManager>
    {
        #region Class inits
        public const int c_InternalVersion          = 39; //TO UPDATE EVERY TIME C# NETWORK CODE HAVE CHANGED
        private const string c_Tag                  = "Network";

        //~StartC#
        public delegate AsyncNetworkController  AsyncNetworkCtrlCreationDlg(UnityEngine.GameObject go);
        public delegate INetworkable            CreatePlayerCB             (bool isLocalPlayer, bool isServer, PlayerData playerDatas);
        public delegate void                    ErrorEventDlg              (string errorMessage);
        public delegate INetworkBaseGUI         GUICreationDlg             (UnityEngine.GameObject go);

        public delegate bool                    IsVersionCompatibleDlg     (int currentVersion, int targetVersion);
        public delegate NetworkController       NetworkCtrlCreationDlg     (UnityEngine.GameObject go);
        //~EndC#

        public static GUICreationDlg            CreateGUI                  = new GUICreationDlg(DefaultGUICreation);
        public static NetworkCtrlCreationDlg    CreateNetworkController    = new NetworkCtrlCreationDlg(DefaultNetworkCtrlCreation);
        public static AsyncNetworkCtrlCreationDlg CreateAsyncNetworkController = new AsyncNetworkCtrlCreationDlg(DefaultAsyncNetworkCtrlCreation);
        
        public static CreatePlayerCB            CreatePlayer;
        public static IsVersionCompatibleDlg    IsExternalVersionCompatible= new IsVersionCompatibleDlg(DefaultCompatibleVersion);
        public static ErrorEventDlg             NetworkError;
        public static int                       s_ExternalVersion = 0;
        public static bool                      s_CheckForUpdate = true;
        private static string                   s_UniqueGameName = "";
        private static int                      s_DefaultSkillPoint = 0;
        public static float                     s_TimeOutValue = 30f;

        private AsyncNetworkController          m_AsyncNetworkController;
        private NetworkController               m_NetworkController;
        private NetworkControllerBase           m_CurrentNetworkController;
        private INetworkBaseGUI                 m_NetworkConnector;
        #endregion Class inits

        #region Methods
        private NetworkManager()
        {
        }

        public static XKObject CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(NetworkManager)))
                return SingletonConstructor.GetInstanceTable(typeof(NetworkManager));

            if (!SingletonConstructor.ContainsConstructor(typeof(NetworkManager)))
            {
                XKLog.Log("Warning", "NetworkManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(NetworkManager), new SingletonConstructor.Construct(CreateInstance));
            }
            return new NetworkManager();
        }


        public override void Initialize()
        {
            base.Initialize();

            if (CreateNetworkController != null)
                m_NetworkController = CreateNetworkController(m_GameObject);

            if (CreateAsyncNetworkController != null)
                m_AsyncNetworkController = CreateAsyncNetworkController(m_GameObject);

            ((UnityEngine.Object)m_NetworkController).IsValid("NetworkController", false);
        }

        public override void Update()
        {
            base.Update();
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

        public override void Clear()
        {
            base.Clear();
        }

        public override void OnGUI()
        {
            base.OnGUI();
            if(m_NetworkController != null)
                m_NetworkController.OnExternalGUI();
        }

        public void ShowConnector(bool displayHost, bool displayClient)
        {
            ShowConnector(displayHost, displayClient, ENetState.MainMenu);
        }

        public void ShowConnector(bool displayHost, bool displayClient, ENetState defaultNetState)
        {
            if (m_NetworkConnector == null && ((displayHost || displayClient)))
                m_NetworkConnector = CreateGUI(m_GameObject);


            if (m_NetworkConnector != null)
            {
                m_NetworkConnector.WantedNetState = defaultNetState;
                m_NetworkConnector.enabled = (displayHost || displayClient);
                if (displayClient && displayHost)
                    m_NetworkConnector.DisplayInterface = EInterfaceType.HostAndClient;
                else if (displayHost)
                    m_NetworkConnector.DisplayInterface = EInterfaceType.Host;
                else if (displayClient)
                    m_NetworkConnector.DisplayInterface = EInterfaceType.Client;
                else
                    m_NetworkConnector.DisplayInterface = EInterfaceType.None;

                if (!m_NetworkConnector.enabled)
                    m_NetworkConnector.StopClientBroadcastListener();
            }
            else
                XKLog.Log(c_Tag, "Error: Couldn't add NetworkConnectorGUI component !");
        }

        public static INetworkBaseGUI DefaultGUICreation(UnityEngine.GameObject go)
        {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
                return null;

            if (go != null)
                return go.AddComponent<NetworkBaseGUI<NetworkControllerUnity>>();

            return null;
        }

        public static NetworkControllerUnity DefaultNetworkCtrlCreation(UnityEngine.GameObject go)
        {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
                return null;

            if (go != null)
            {
                return go.AddComponent<NetworkControllerUnity>();
            }

            return null;
        }

        public static AsyncNetworkControllerUnity DefaultAsyncNetworkCtrlCreation(UnityEngine.GameObject go)
        {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
                return null;

            if (go != null)
            {
                return go.AddComponent<AsyncNetworkControllerUnity>();
            }

            return null;

        }

        
        public static bool DefaultCompatibleVersion(int currentVersion, int targetVersion)
        {
            return currentVersion == targetVersion;
        }

        public static bool IsVersionCompatible(GameData data, bool log)
        {
            return IsVersionCompatible(data.UniqueGameName, data.InternalNetVersion, data.ExternalNetVersion, log);
        }

        public static bool IsVersionCompatible(string gameName, int internalVersion, int externalVersion, bool log)
        {
            return UniqueGameName.Equals(gameName) && IsVersionCompatible(internalVersion, externalVersion, log);
        }

        public static bool IsVersionCompatible(int internalVersion, int externalVersion, bool log)
        {
            bool toReturn = DefaultCompatibleVersion(c_InternalVersion, internalVersion) && IsExternalVersionCompatible(s_ExternalVersion, externalVersion);
            if (!toReturn && log)
                XKLog.Log("Error", "Incompatible Version number(mine/others): internal=" + c_InternalVersion + "/" + internalVersion + " external=" + s_ExternalVersion + "/" + externalVersion);

            return toReturn;
        }

        public static void CheckForUpdate(int internalVersion, int externalVersion, bool devGame)
        {
            if (s_CheckForUpdate)
            {
                if (c_InternalVersion < internalVersion || s_ExternalVersion < externalVersion)
                {
                    if (!devGame)
                    {
                        NetworkManager.SpawnError(EDisconnectionReason.NewVersionAvailable);
                        s_CheckForUpdate = false;
                    }
                }
            }
        }
        #endregion

        public static void SpawnError(EDisconnectionReason reason)
        {
            string arg = reason.ToString();
            SpawnError(arg, arg);
        }

        public static void SpawnError(string locKey, string defaultMessage)
        {
            XKLog.Log("Warning", "SpawnError: " + defaultMessage);
            if (NetworkError != null)
            {
                string message = Localization.GetLocalizedText(locKey);
                if (string.IsNullOrEmpty(message))
                    message = defaultMessage;
                NetworkError(message);
            }
        }

        #region Public Properties
        public NetworkController NetworkController
        {
            get { return m_NetworkController; }
        }

        public static string Tag
        {
            get { return c_Tag; }
        }

        public NetworkControllerBase CurrentNetworkController
        {
            get { return m_CurrentNetworkController; }
            internal set { m_CurrentNetworkController = value; }
        }

        public INetworkBaseGUI NetworkConnector
        {
            get { return m_NetworkConnector; }
        }

        public static string UniqueGameName
        {
            get { return EnsureUniqueGameName(s_UniqueGameName); }
            set { s_UniqueGameName = value; }
        }

        private static string EnsureUniqueGameName(string uniqueGameName)
        {
            s_UniqueGameName = uniqueGameName;
            if (string.IsNullOrEmpty(s_UniqueGameName))
                XKLog.Log("Error", "The NetworkManager.UniqueGameName has not yet been set, plese do so...");

            return s_UniqueGameName;
        }

        public static int DefaultSkillPoint
        {
            get { return s_DefaultSkillPoint; }
        }


        public bool IsCurrentCtrlAsync
        {
            get { return m_CurrentNetworkController != null && m_CurrentNetworkController.IsAsync; }
        }

        #endregion
    }
}
#endif
