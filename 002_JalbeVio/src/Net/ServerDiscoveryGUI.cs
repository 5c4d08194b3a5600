/*
 * Drives server discovery and lobby entry as a Unity component and forwards state and input to a
 * NetGuiBase. Start creates the GUI unless CreateGUI already assigned one, Update ticks it and
 * maps Escape to menu changes, and OnEnable/OnDisable hook network errors and set the GUI state.
 * Hosting goes CreateServer → CreateGame → OnServerCreated. Joining goes Refresh to fill
 * m_AvailableGames, then ComputeAvailableGames to filter and sort them, then SelectGameToJoin →
 * JoinGame. The UDP layer rebuilds the list from the client's discovered games, and the Unity
 * layer performs the actual connect and server start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.Net
{
    public class ServerDiscoveryGUI<NetCtrl, DataGame>
         : NetworkBaseGUI<NetCtrl>, IServerDiscoveryGUI
        where NetCtrl : NetworkController
        where DataGame : GameData, new()
    {
        private const float c_RefreshDelay = 1.0f;

        private float m_LastRefreshTime;

        protected override void Start()
        {
            base.Start();
            // The GUI must exist before Initialize runs; a GUI already set by CreateGUI is kept.
            CreateDefaultNetGui();
            m_NetGui.Initialize();
        }

        protected override void Update()
        {
            base.Update();
            if (m_NetGui)
            {
                m_NetGui.Update();
            }
            // In the main and join menus Escape stops the client's broadcast listener, and in the
            // join and host menus it returns to the main menu. Other states ignore the key.
            if(Uninput.KeysDown.Contains(KeyCode.Escape))
            {
                switch (m_NetGui.NetState)
                {
                case ENetState.MainMenu:
                    StopClientBroadcastListener();
                    break;
                case ENetState.JoinMenu:
                    StopClientBroadcastListener();
                    m_NetGui.NetState = ENetState.MainMenu;
                    break;
                case ENetState.HostMenu:
                    m_NetGui.NetState = ENetState.MainMenu;
                    break;
                }
            }
        }

        protected virtual void OnEnable()
        {
            NetworkManager.NetworkError += OnError;
            if (m_NetGui != null)
            {
                // Count is logged as an error but is still applied.
                if (m_WantedNetState == ENetState.Count)
                {
                    XKLog.Log("Error", "ServerDiscoveryGUI :: OnEnable - WantedNetState = Count");
                }
                m_NetGui.NetState = m_WantedNetState;
            }
        }

        protected virtual void OnDisable()
        {
            NetworkManager.NetworkError -= OnError;
            if (m_NetGui != null)
            {
                // Disabling pushes None through the GUI setter, which also writes it to the
                // controller.
                m_NetGui.NetState = ENetState.None;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (m_NetGui)
            {
                m_NetGui.Shutdown();
            }
            m_NetGui = null;
        }

        #region Properties
        public NetworkController NetworkCtrl
        {
            get
            {
                return (NetworkController)m_NetworkController;
            }
        }

        public GameData CurrentGame
        {
            get
            {
                return m_NetworkController.CurrentGame;
            }
        }

        public int MaxPlayer
        {
            get
            {
                // Both accessors go through CurrentGame, so they need a current game; Refresh
                // clears it and JoinGame sets it.
                return CurrentGame.MaxPlayers;
            }
            set
            {
                CurrentGame.MaxPlayers = value;
            }
        }

        public EGameVisibility GameVisibility
        {
            get { return m_GameVisibility; }
            set { m_GameVisibility = value; }
        }

        public OnNetBackRequestedDlg BackRequestedEvent
        {
            get { return m_BackRequestedEvent; }
            set { m_BackRequestedEvent = value; }
        }


        public OnNetEnterLobbyDlg EnterLobbyEvent
        {
            get { return m_EnterLobbyEvent; }
            set { m_EnterLobbyEvent = value; }
        }

        public OnNetLeaveLobbyDlg LeaveLobbyEvent
        {
            get { return m_LeaveLobbyEvent; }
            set { m_LeaveLobbyEvent = value; }
        }

        #endregion

        public void CreateServer()
        {
            CreateServer(ERegion.Worldwide);
        }

        public void CreateServer(ERegion region)
        {
            // The region is stored on the controller before CreateGame, so the parameterless
            // overload hosts Worldwide.
            NetworkCtrl.Region = region;
            CreateGame();
        }

        public void SelectGameToJoin(GameData game)
        {
            foreach (var data in m_AvailableGames)
            {
                // Games are matched by Name and the first match wins. If none matches, only an
                // error is logged and the state does not change.
                if (data.Name.Equals(game.Name))
                {
                    // Whatever JoinGame returns, the state moves to WaitServer and the lobby event
                    // fires with false. OnServerCreated passes true for the host instead.
                    JoinGame(data);
                    m_NetGui.NetState = ENetState.WaitServer;
                    if (m_EnterLobbyEvent != null)
                    {
                        m_EnterLobbyEvent(false);
                    }
                    return;
                }
            }
            XKLog.Log("Error", "ServerDiscoveryGUI :: Cannot select game " + game.Name);
        }

        public void LeaveGame()
        {
            // Unlike KillServer, this leaves the GUI state unchanged.
            m_NetworkController.Disconnect();
            if (m_LeaveLobbyEvent != null)
            {
                m_LeaveLobbyEvent();
            }
        }

        public void KillServer()
        {
            // When m_NetworkManager is null nothing happens at all: no disconnect, no state change
            // and no event.
            if (m_NetworkManager != null)
            {
                m_NetworkManager.NetworkController.Disconnect();
                m_NetGui.NetState = ENetState.MainMenu;
                if (m_LeaveLobbyEvent != null)
                {
                    m_LeaveLobbyEvent();
                }
            }
        }

        public virtual void SetGuiNetState(ENetState state)
        {
            if (m_NetGui.IsValid("ServerDiscoveryGUI.SetGuiNetState"))
            {
                m_NetGui.NetState = state;
            }
        }

        public bool TryRefresh()
        {
            return TryRefresh(false);
        }

        public bool TryRefresh(bool forceRefresh)
        {
            // Refreshes at most once per second unless forced. With the last refresh at 10.0, a
            // Time.time of 10.5 returns false and 11.2 refreshes; at exactly 11.0 the strict
            // comparison still refuses.
            if (m_LastRefreshTime + c_RefreshDelay < Time.time || forceRefresh)
            {
                Refresh();
                return true;
            }
            return false;
        }

        public GameData[] ComputeAvailableGames()
        {
            return ComputeAvailableGames(ERegion.Worldwide);
        }

        public GameData[] ComputeAvailableGames(ERegion region)
        {
            

            // Search for the game
            List<GameData> gameToJoin = new List<GameData>();
            for (int i = 0; i < m_AvailableGames.Count; i++)
            {
                DataGame availableGames = m_AvailableGames[i];
                // Only games with the same UniqueGameName as NetworkManager are offered.
                if (availableGames.UniqueGameName.Equals(NetworkManager.UniqueGameName))
                {
                    // The region passes when both are equal or either side is Worldwide. Asking
                    // for Worldwide lists every region, and asking for one region lists that
                    // region plus Worldwide games.
                    if (region == availableGames.Region || region == ERegion.Worldwide || availableGames.Region == ERegion.Worldwide)
                    {
                        gameToJoin.Add(availableGames);
                    }
                }
            }

            gameToJoin.Sort((GameData first, GameData next) =>
                {
                    // Sorted by each game's ToString text, not by Name.
                    return first.ToString().CompareTo(next.ToString());
                });

            return gameToJoin.ToArray();
        }

        public override string GameName
        {
            get
            {
                // While a current game exists its name wins. The setter's value is only kept in
                // the base for when no game is set.
                if (CurrentGame != null)
                {
                    return CurrentGame.Name;
                }
                return base.GameName;
            }
            set
            {
                base.GameName = value;
            }
        }

        protected virtual bool CreateGame()
        {
            // An empty game name buffer aborts hosting before any names are stored.
            // StoreUserAndGameName gets true for hosting and false for joining.
            if (string.IsNullOrEmpty(m_GameNameBuffer))
            {
                return false;
            }

            StoreUserAndGameName(true);

            return true;
        }

        protected virtual bool JoinGame(DataGame game)
        {
            if (game == null)
            {
                XKLog.Log("Error", "JoinGame - null game");
                return false;
            }

            if (m_NetworkController == null)
            {
                XKLog.Log("Error", "JoinGame - null network controller");
                return false;
            }

            m_NetworkController.CurrentGame = game;

            StoreUserAndGameName(false);

            // Clearing the list means ComputeAvailableGames returns nothing until the next
            // Refresh.
            m_AvailableGames.Clear();

            return true;
        }

        protected virtual void Refresh()
        {
            m_LastRefreshTime = Time.time;
            // Clearing the current game makes GameName fall back to the base value.
            m_NetworkController.CurrentGame = null;
        }

        protected void CreateDefaultNetGui()
        {
            if (m_NetGui == null)
            {
                 m_NetGui = new Gui.NetGuiUnity(this);
            }
        }

        protected void OnServerCreated()
        {
            m_NetGui.NetState = ENetState.WaitClient;
            if (m_EnterLobbyEvent != null)
            {
                m_EnterLobbyEvent(true);
            }
        }

        private void OnGUI()
        {
            // Immediate-mode drawing is skipped when the GUI was built with useOnGUI false.
            if (m_NetGui && m_NetGui.UseOnGUI)
            {
                m_NetGui.OnGUI();
            }
        }

        private void OnError(string errorMessage)
        {
            if (m_NetGui)
            {
                // NetworkManager errors, subscribed in OnEnable, are shown as GUI info messages.
                m_NetGui.ShowInfoMessage(errorMessage);
            }
        }

        public Gui.NetGuiBase NetGui
        {
            get
            {
                return m_NetGui;
            }
        }

        protected List<DataGame> m_AvailableGames = new List<DataGame>();
        protected EGameVisibility m_GameVisibility = EGameVisibility.Public;
        protected Gui.NetGuiBase m_NetGui;
        private OnNetBackRequestedDlg m_BackRequestedEvent;
        private OnNetEnterLobbyDlg m_EnterLobbyEvent;
        private OnNetLeaveLobbyDlg m_LeaveLobbyEvent;
    }


    /// <summary>
    /// UDP variant: the discovered games come from the controller's ClientController.
    /// </summary>
    public class ServerDiscoveryGUIUDP<NetCtrl, DataGame>
        : ServerDiscoveryGUI<NetCtrl, DataGame> 
        where NetCtrl : NetworkControllerUDP
        where DataGame : GameDataUDP, new()
    {
        public override void StopClientBroadcastListener()
        {
            base.StopClientBroadcastListener();
            if (ClientControl != null)
            {
                ClientControl.StopBroadcastListener();
            }
        }

        protected override void Refresh()
        {
            // The base call stamps the refresh time and clears the current game first.
            base.Refresh();
            if (ClientControl != null)
            {
                // The list becomes a new copy of the games the client has found so far. Each entry
                // is cast to DataGame, which throws if the client holds another type.
                m_AvailableGames = new List<DataGame>(ClientControl.Games.Count);
                for (int i = 0; i < ClientControl.Games.Count; i++)
                {
                    m_AvailableGames.Add((DataGame)ClientControl.Games[i]);
                }
            }
            
            // The listener is then stopped and started again, so each refresh returns the previous
            // round's results and begins a new round of broadcasts.
            StopClientBroadcastListener();
            UpdateServerList();
        }

        private void UpdateServerList()
        {
            // On iPhone no listener or broadcast is started, so Refresh there only copies what the
            // client already holds.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return;
            }

            ClientControl.ListenServer();
            ClientControl.FindServer();
        }

        private ClientController ClientControl
        {
            get
            {
                if (m_NetworkController != null)
                {
                    return ((NetworkControllerUDP)m_NetworkController).ClientController;
                }
                return null;
            }
        }

        private HostController HostControl
        {
            get
            {
                if (m_NetworkController != null)
                {
                    return ((NetworkControllerUDP)m_NetworkController).HostController;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Binds the discovery GUI to NetworkControllerUnity and GameDataUnity and performs the actual
    /// connect and server start.
    /// </summary>
    public class ServerDiscoveryGUIUnity : ServerDiscoveryGUIUDP<NetworkControllerUnity, GameDataUnity>
    {
        protected override void Start()
        {
            base.Start();
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                XKLog.Log("Error", "System.Net.Sockets can't be use on iphone");
            }
        }

        protected override bool JoinGame(GameDataUnity game)
        {
            if (!base.JoinGame(game))
            {
                return false;
            }
            
            // The joining player is described by the user name buffer and the default skill
            // points, then connected to the game's IP and port.
            var playerDatas = new PlayerData();
            playerDatas.Name = m_UserNameBuffer;
            playerDatas.SkillPoint = NetworkManager.DefaultSkillPoint;
            XKLog.Log(NetworkManager.Tag, "Connecting to " + game.IP + ":" + game.Port);
            m_NetworkController.ConnectToServer(game, playerDatas);
            return true;
        }

        protected override bool CreateGame()
        {
            if (!base.CreateGame())
            {
                return false;
            }

            // m_LANOnly starts true and is not changed in this class, so servers are created
            // LAN-only. OnServerCreated then moves the GUI to WaitClient and raises the lobby
            // event with true.
            m_NetworkController.CreateServer(m_LANOnly, m_GameNameBuffer, m_UserNameBuffer);
            OnServerCreated();

            return true;
        }

        public static ServerDiscoveryGUIUnity CreateGUI(GameObject go)
        {
            // Add ServerDiscoveryGUI to the manager
            if (go == null)
            {
                return null;
            }

            // AddComponent runs OnEnable at once on an active object, before m_NetGui is set, so
            // that first OnEnable skips the state change.
            var gui = go.AddComponent<ServerDiscoveryGUIUnity>();

            // Assigned before Start, so CreateDefaultNetGui keeps this instance.
            gui.m_NetGui = new Gui.NetGuiUnity(gui);
            return gui;
        }

        bool m_LANOnly = true;
    }
}
