/*
 * Base component for a network lobby UI, parameterized by the concrete controller type it drives.
 * Awake fetches the NetworkManager singleton and its controller, and restores the last user and
 * game names from PlayerPrefs. StoreUserAndGameName writes them back under the same keys.
 * InitializeConfigurations picks a starting choice for each option, and ComputeRectangles
 * precomputes layout rectangles for derived screens. Static settings give shared defaults for send
 * type, RPC mode and names.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using JalbeVio.UnityGUI;

namespace JalbeVio.Net
{
    /// <summary>
    /// Ce composant affiche l'UI et la console réseau
    /// </summary>
    public class NetworkBaseGUI<NetCtrl> : XKBehaviour, INetworkBaseGUI where NetCtrl : NetworkController
    {
        #region DELEGATES
        public delegate void ConfigurationChangedDelegate(Hashtable configurationsSet);
        #endregion

        #region PUBLIC MEMBERS
        /// <summary>
        /// Callback of the configuration-changed shape; it is null unless something assigns it.
        /// </summary>
        public ConfigurationChangedDelegate OnConfigurationChange;
        #endregion

        #region PROTECTED MEMBERS
        protected NetworkManager m_NetworkManager = null;
        protected NetCtrl m_NetworkController = null;
        /// <summary>
        /// Layout tables filled by ComputeRectangles: the full and half tables hold one rectangle
        /// per row, and the third and all-over tables hold 5 rows of 4 columns each.
        /// </summary>
        protected Rect[] m_FullRects = new Rect[5];
        protected Rect[] m_HalfRects = new Rect[5];
        protected Rect[] m_ThirdRects = new Rect[20];
        protected Rect[] m_AllOverRects = new Rect[20];

        //Interfaces
        protected EInterfaceType m_DisplayInterface = EInterfaceType.Count;
        protected string m_ErrorLog = "";
        protected bool m_ConnectionValidated = true;

        protected string m_GameNameBuffer = "";
        protected string m_UserNameBuffer = "NoName";

        protected ENetState m_WantedNetState;

        //Various
        protected const int c_VerticalRectCount = 5;
        protected const int c_HorizontalRectCount = 4;

        //Configuration
        protected Hashtable m_ConfigurationSet = null;  //Current configuration set
        protected Hashtable m_Configurations;           //All possible configuration (ConfigChoices)
        #endregion

        #region STATIC MEMBERS
        /// <summary>
        /// Mapped by the WaitForSyncTime property to a NetData send type.
        /// </summary>
        private static bool s_WaitForSyncTime = false;
        private static ERPCMode s_RPCMode = ERPCMode.Server;
        private static string s_DefaultGameName = "NoGameName";
        private static string s_DefaultUserName = "NoName";
        #endregion

        #region INITIALIZATION
        protected override void Awake()
        {
            base.Awake();
            Singleton<NetworkManager>.GetInstance(out m_NetworkManager);
            // This cast throws if the manager's controller is not of type NetCtrl.
            m_NetworkController = (NetCtrl)m_NetworkManager.NetworkController;

            //Get user and game name from previous session
            m_GameNameBuffer = PlayerPrefs.GetString("GameName", s_DefaultGameName);
            // Defaults are used only when no value was stored, so DefaultUserName has to be set
            // before Awake to take effect.
            m_UserNameBuffer = PlayerPrefs.GetString("UserName", s_DefaultUserName);
        }

        /// <summary>
        /// Starts each option at the first entry of its choice list. Values are looked up by the
        /// key's string form, so every key must be a string that maps to a non-empty
        /// List&lt;string&gt;.
        /// </summary>
        public void InitializeConfigurations(Hashtable configurations)
        {
            m_ConfigurationSet = new Hashtable();
            foreach(var item in configurations.Keys)
            {
                string key = item.ToString();
                List<string> configurationList = configurations[key] as List<string>;
                m_ConfigurationSet.Add(key, configurationList[0]);
            }
            m_Configurations = configurations;
        }

        public void ComputeRectangles()
        {
            Vector2 position = new Vector2(0, 0);
            // Here x is one column across five rows; it is later widened to four columns for the
            // grid tables.
            Vector2 dimension = new Vector2(1f, c_VerticalRectCount);
            Vector2 marginRatio = new Vector2(0.2f, 0.1f);
            Vector2 halfMarginRatio = new Vector2(0.33f, 0.1f);
            Vector2 scale = new Vector2(0.6f, 0.8f);
            Vector2 halfScale = new Vector2(0.3f, 0.6f);
            Vector2 threeQuarterMarginRation = new Vector2(0.01f, 0.01f);

            int j;
            for (j = 0; j < c_VerticalRectCount; ++j)
            {
                m_FullRects[j] = ScreenDevice.CreateRect(new Vector2(0, j), dimension,
                                                         marginRatio, scale, threeQuarterMarginRation);
                m_HalfRects[j] = ScreenDevice.CreateRect(new Vector2(0, j), dimension,
                                                         halfMarginRatio, halfScale, threeQuarterMarginRation);
            }

            dimension.x = c_HorizontalRectCount;
            position.y = 0;

            for (j = 0; j < c_VerticalRectCount; ++j)
            {
                position.x = 0;
                for (int i = 0; i < c_HorizontalRectCount; ++i)
                {
                    // Grid rectangles are stored row by row: row j, column i sits at j * 4 + i.
                    // Example: row 2, column 3 gives index 11.
                    m_ThirdRects[j * c_HorizontalRectCount + i] = ScreenDevice.CreateRect(new Vector2(i, j), dimension,
                                                                                          marginRatio, scale, threeQuarterMarginRation);
                    // Same grid, but with no margin and a 95% scale.
                    m_AllOverRects[j * c_HorizontalRectCount + i] = ScreenDevice.CreateRect(new Vector2(i, j), dimension,
                                                                                            Vector2.zero, new Vector2(0.95f, 0.95f), threeQuarterMarginRation);
                    ++position.x;
                }
                ++position.y;
            }
        }

        public virtual void StopClientBroadcastListener()
        {
        }
        #endregion
              
        #region GUI Method
        /// <summary>
        /// Uses the same keys Awake reads, so the stored names come back on the next session.
        /// </summary>
        protected void StoreUserAndGameName(bool storeGameName)
        {
            PlayerPrefs.SetString("UserName", m_UserNameBuffer);
            if (storeGameName)
                PlayerPrefs.SetString("GameName", m_GameNameBuffer);
        }
        #endregion

        #region PROPERTIES
        #region ACCESSORS
        public static NetData.ESendType WaitForSyncTime
        {
            // Converts the static flag into the NetData send type; false yields Immediate.
            get { return s_WaitForSyncTime ? NetData.ESendType.WaitForSyncTime : NetData.ESendType.Immediate; }
        }

        public static ERPCMode RPCMode
        {
            get { return s_RPCMode; }
        }

        public static string DefaultGameName
        {
            get { return s_DefaultGameName; }
            set { s_DefaultGameName = value; }
        }

        public static string DefaultUserName
        {
            get { return s_DefaultUserName; }
            set { s_DefaultUserName = value; }
        }

        public EInterfaceType DisplayInterface
        {
            get { return m_DisplayInterface; }
            set { m_DisplayInterface = value; }
        }

        public bool ConnectionValidated
        {
            get { return m_ConnectionValidated; }
            set { m_ConnectionValidated = value; }
        }

        public string ErrorLog
        {
            get { return m_ErrorLog; }
            set { m_ErrorLog = value; }
        }

        public Hashtable Configurations
        {
            get { return m_Configurations; }
        }

        public Hashtable ConfigurationSet
        {
            get { return m_ConfigurationSet; }
        }

        public virtual string GameName
        {
            get { return m_GameNameBuffer; }
            set { m_GameNameBuffer = value; }
        }

        public string UserName
        {
            get { return m_UserNameBuffer; }
            set { m_UserNameBuffer = value; }
        }

        public ENetState WantedNetState
        {
            get { return m_WantedNetState; }
            set { m_WantedNetState = value; }
        }
        #endregion
        #endregion

        #region Interface INetworkBaseGUI implementations
        /// <summary>
        /// Explicit interface member that forwards to the component's own enabled flag, so callers
        /// holding only the interface can switch this component on or off.
        /// </summary>
        bool INetworkBaseGUI.enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }
        #endregion

    }
}
