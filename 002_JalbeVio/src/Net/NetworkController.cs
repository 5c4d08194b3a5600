/*
 * Builds a Unity network controller on NetworkControllerBase that adds batched sends, simulated
 * latency, a join handshake, player-info relaying and traffic statistics. Outgoing NetData is
 * either sent at once or held per reference until its SyncTime runs out. When m_Latency is
 * nonzero, sends and most handshake steps are queued as actions, and UpdateLatency runs them once
 * their timestamp is older than the jittered delay. The server keeps connecting guids on a waiting
 * list until each has sent its PlayerData; then it admits them all to every peer at once. Received
 * messages are routed by reference string to ping, player infos, game data, chat, timeout or the
 * target INetworkable, while derived classes supply CreateGameData and the transport senders,
 * which here only log.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using JalbeVio.Context;

using UnityEngine;
using JalbeVio.Context.Const;

namespace JalbeVio.Net {
    /// <summary>
    /// Abstract because CreateGameData has no body here; the virtual Server/Client send methods
    /// only log, so a derived transport must override them to put bytes on the wire.
    /// </summary>
    public abstract class NetworkController : NetworkControllerBase {
        public delegate void GameDatasReceivedDlg( GameData gameData );
        public delegate void NetworkEventDlg();
        /// <summary>
        /// One delegate type serves both UpdateGameAveragePing and UpdateGameAverageSkillPoint;
        /// each receives an integer average computed by this class.
        /// </summary>
        internal delegate void UpdateGameAverageDlg( int avg );
        public delegate void PlayerConnectionDlg( INetworkable player );
        public delegate void TimeOutDlg( INetworkable player, bool timeout );
        public delegate void TimeOutProcessDlg( List<INetworkable> players );
        /// <summary>
        /// Returning false makes the server rebroadcast the infos already stored in the current
        /// game instead of the received ones, so the sender's change is reverted for everyone.
        /// </summary>
        public delegate bool CheckPlayerInfosValidityDlg( NetworkController controller, object senderGuid, XKHashtable newData );

        //--------------------------------------------------------------
        // const & readonly
        protected const int c_BasePort = 25011;

        /// <summary>
        /// ReceiveDatasInternal switches on these reference strings; a message whose reference
        /// matches one of them is consumed here and never reaches the target INetworkable's
        /// ReceiveData.
        /// </summary>
        public const string c_PingRef = "Ping";
        public const string c_GameDataRef = "GameData";
        public const string c_PlayerInfosRef = "PlayerInfos";
        public const string c_ChatRef = "Chat";
        public const string c_TimeOutRef = "TimeOut";

        /// <summary>
        /// Exposed through MessageSeparator and MessageSeparatorAsString; nothing in this class
        /// splits on it.
        /// </summary>
        private const char c_MessageSeparator = ':';
        /// <summary>
        /// Scales the Latency and Jitter integers into seconds in GetFakeTime, for example 200 *
        /// 1/2000 = 0.1 s of delay.
        /// </summary>
        private const float c_PingToSeconds = 1f/2000f;

        //--------------------------------------------------------------
        // static
        [UnityEngine.SerializeField]
        private float m_NetworkUpdateIntervalMax = 0.1f;

        /// <summary>
        /// These static callbacks are shared by every controller instance and are invoked only
        /// after a null check, so leaving one unset is allowed.
        /// </summary>
        public static PlayerConnectionDlg JoinedPlayer = null;
        public static PlayerConnectionDlg DisconnectedPlayer = null;
        public static NetworkEventDlg ServerCreated = null;
        public static NetworkEventDlg ServerReadyToStart = null;
        /// <summary>
        /// When null, every player-info update a client sends is accepted as is.
        /// </summary>
        public static CheckPlayerInfosValidityDlg CheckPlayerInfoValidity = null;
        public static GameDatasReceivedDlg GameDatasReceived = null;
        public static TimeOutDlg PlayerTimeOut = null;
        public static TimeOutProcessDlg ProcessTimeOut = null;
        internal static UpdateGameAverageDlg UpdateGameAveragePing = null;
        internal static UpdateGameAverageDlg UpdateGameAverageSkillPoint = null;

        /// <summary>
        /// Read and written only through PlayerDatasRefreshPeriod in this class, and shared across
        /// instances because it is static.
        /// </summary>
        private static float s_SendPlayerDatasPeriod = 1f;

        //--------------------------------------------------------------
        // public & protected
        protected bool m_DedicatedServer = true;
        /// <summary>
        /// Set to false in OnServerCreated and back to true in KillServer; while false, the
        /// DedicatedServer setter refuses changes.
        /// </summary>
        protected bool m_CanChangeServerProperties = true;

        /// <summary>
        /// Keyed by NetData.Reference, so at most one WaitForSyncTime message per reference is
        /// pending; UpdateDataSending counts it down and sends it.
        /// </summary>
        private Hashtable m_NetDataToSend = new Hashtable();
        /// <summary>
        /// Guids whose connection was accepted but which have not been admitted yet; the PlayerData
        /// each one reports is stored in m_WaitingGuidsToPlayerDatas.
        /// </summary>
        protected ArrayList m_WaitingGuids = new ArrayList();
        private Hashtable m_WaitingGuidsToPlayerDatas = new Hashtable();

        /// <summary>
        /// Each entry pairs a deferred action with the Time.time at which it was queued; entries
        /// are appended in order and drained from the front, so actions keep their FIFO order.
        /// </summary>
        private List<Pair<NetworkEventDlg, float>> m_DataToSendWithLatency = new List<Pair<NetworkEventDlg, float>>();
        /// <summary>
        /// Same scheme as the send queue, but for incoming events; both are emptied without running
        /// their actions by ClearPlayersData.
        /// </summary>
        private List<Pair<NetworkEventDlg, float>> m_DataToReceiveWithLatency = new List<Pair<NetworkEventDlg, float>>();

        /// <summary>
        /// Starts at 0, so the first UpdateDataSending delta equals the whole time since startup;
        /// any pending SyncTime would expire on that frame.
        /// </summary>
        private float m_LastTime;

        /// <summary>
        /// Per-second snapshots serialized for inspection; UpdateStats copies them from the running
        /// counters declared at the end of the class.
        /// </summary>
        [SerializeField]
        private int m_StatsSentPacketPerSecond;

        [SerializeField]
        private int m_StatsSentDataPerSecond;

        /// <summary>
        /// The max packet and byte values are updated together, only when a second's byte count
        /// beats the previous maximum.
        /// </summary>
        [SerializeField]
        private int m_StatsMaxSentPacketPerSecond;

        [SerializeField]
        private int m_StatsMaxSentDataPerSecond;

        [SerializeField]
        private int m_StatsReceivePacketPerSecond;

        [SerializeField]
        private int m_StatsReceivedDataPerSecond;

        [SerializeField]
        private int m_StatsMaxReceivePacketPerSecond;

        [SerializeField]
        private int m_StatsMaxReceivedDataPerSecond;

        /// <summary>
        /// Zero disables both delay queues entirely; any other value makes sends and handshake
        /// events wait in UpdateLatency. It can be edited at runtime through OnExternalGUI.
        /// </summary>
        [SerializeField]
        private int m_Latency;

        /// <summary>
        /// Added to Latency as a random offset in GetFakeTime, so the simulated delay varies from
        /// frame to frame.
        /// </summary>
        [SerializeField]
        private int m_Jitter;

        [SerializeField]
        private ERegion m_Region;

        /// <summary>
        /// Moves through Processing or WaitServer while connecting, WaitClient once the server
        /// exists, Playing when a client sees its own guid accepted, and MainMenu after a failure
        /// or when leaving.
        /// </summary>
        protected ENetState m_NetState;

        private PingSubNetController m_PingController;
        private TimeOutSubNetController m_TimeOutController;

        /// <summary>
        /// Counts waiting guids that have not yet sent their PlayerData; it is decremented at most
        /// once per guid and reset to 0 by StartGame, ClearPlayersData and CleanConnectionData.
        /// </summary>
        private int m_PlayersToWait;
        /// <summary>
        /// Incremented by EnterPlayer and decremented by LeavePlayer; readiness is declared when it
        /// equals m_Guids.Count with nothing waiting.
        /// </summary>
        private int m_EnteredPlayerCount;

        /// <summary>
        /// Gates CheckGameDataState and the broadcast in SendGameData; it changes only through
        /// PlayersAreReady, which also notifies the sub controllers.
        /// </summary>
        [SerializeField]
        private bool m_AllPlayersAreReady;

        /// <summary>
        /// Called on a client for each game-data message from the server; its result replaces
        /// m_CurrentGame.
        /// </summary>
        protected abstract GameData CreateGameData( Hashtable table );

        //--------------------------------------------------------------
        // Mono
        protected override void Awake() {
            base.Awake ();
            // The sub controllers must exist before ClearPlayersData or Pause run, since those
            // call m_TimeOutController without a null check.
            m_PingController = AddSubNetController<PingSubNetController>();
            m_TimeOutController = AddSubNetController<TimeOutSubNetController>();

            for( EDisconnectionReason reason = EDisconnectionReason.ConnectionFailed_JoinServerFailed; reason < EDisconnectionReason.Count; ++reason ) {
                Localization.Contains( reason.ToString() );
            }
        }

        protected override void Update() {
            // Order matters: queued actions whose delay has elapsed run first, then batched data
            // due this frame is sent (and queued again if latency is on), then stats are rolled
            // over so this frame's traffic is counted.
            base.Update();
            UpdateLatency();
            UpdateDataSending();
            UpdateStats();
            // The Quote key toggles the latency/jitter editor drawn by OnExternalGUI.
            if( Uninput.KeysDown.Contains( KeyCode.Quote ) )
                m_DisplayLatencyGUI = !m_DisplayLatencyGUI;
        }

        /// <summary>
        /// Unity calls this on pause and resume; it is forwarded to Pause, which notifies the
        /// timeout controller only when other players are present.
        /// </summary>
        void OnApplicationPause( bool pause ) {
            Pause( pause );
        }

        private bool m_DisplayLatencyGUI = false;
        /// <summary>
        /// Draws editable Latency and Jitter fields when toggled on; a new value takes effect on
        /// the next GetFakeTime call, and setting Latency to 0 bypasses the queues for new traffic.
        /// </summary>
        public void OnExternalGUI() {
            if( m_DisplayLatencyGUI ) {
                GUIHelper.SetItemCount( GUIHelper.EItemCount.W15_H12 );
                GUIHelper.Box( 13, 9, "Latency" );
                GUIHelper.Box( 13, 10, "Jitter" );
                m_Latency = GUIHelper.IntField( 14, 9, m_Latency );
                m_Jitter = GUIHelper.IntField( 14, 10, m_Jitter );
                GUIHelper.RevertItemCount();
            }
        }

        public override void StartGame() {
            base.StartGame();
            // Guids still waiting when the game starts are kicked with
            // ConnectionFailed_GameStarted. The waiting state is then wiped, and readiness is
            // forced to true so game data can start flowing.
            if( m_PlayersToWait > 0 ) {
                XKLog.Log( "Error", "Server start the game and " + m_PlayersToWait + " players are waiting" );

                for( int i = 0; i < m_WaitingGuids.Count; ++i )
                    ServerForceDisconnectPlayer( m_WaitingGuids[ i ], EDisconnectionReason.ConnectionFailed_GameStarted );

                m_PlayersToWait = 0;
                m_WaitingGuids.Clear();
                m_WaitingGuidsToPlayerDatas.Clear();

                PlayersAreReady( true );
            }

            // Only the hosting side locks the game once it has started.
            if( m_LocalPlayer != null && m_LocalPlayer.IsServer )
                m_CurrentGame.Locked = true;
        }

        //--------------------------------------------------------------
        public override void SendNetData( NetData data ) {
            // A message never leaves with an empty buffer; an empty one gets a single zero byte.
            if( data.Buffer.Count == 0 )
                data.Buffer.Add( (Byte)0 );


            switch( data.SendType ) {
                case NetData.ESendType.WaitForSyncTime:
                    // The newer message replaces the pending one but inherits its remaining
                    // countdown. For example, if A is registered with SyncTime 0.5 and B arrives
                    // 0.2 s later, only B is sent, 0.3 s later.
                    if( m_NetDataToSend.Contains( data.Reference ) ) {
                        NetData alreadyRegisteredData = (NetData) m_NetDataToSend[ data.Reference ];
                        data.SyncTime = alreadyRegisteredData.SyncTime;
                        m_NetDataToSend[ data.Reference ] = data;
                    } else {
                        m_NetDataToSend.Add( data.Reference, data );   // Not already register, we add it                        
                    }
                    break;

                case NetData.ESendType.Immediate:       // Immediate handling of the msg
                    SendNetDataInternal( data );
                    break;

                // Send types that are neither batched nor Immediate are logged and then sent as if
                // Immediate.
                default:
                    XKLog.Log( "Error", "NetworkController - Trying to send data through an unhandled way: " + data.SendType );
                    SendNetDataInternal( data );
                    break;
            }
        }

        /// <summary>
        /// Chat is removed first. A host, or a forced call, goes through KillServer so server
        /// settings become changeable again; a client only runs DisconnectInternal.
        /// </summary>
        public void Disconnect( bool forceKillServer ) {
            RemoveChat();
            if( forceKillServer || ( m_LocalPlayer != null && m_LocalPlayer.IsServer ) )
                KillServer();
            else
                DisconnectInternal();
        }

        public override void Disconnect() {
            Disconnect( false );
        }

        /// <summary>
        /// DisconnectedPlayer fires once either way: with null here when there is no local player,
        /// or with the local player inside OnLocalPlayerLeave.
        /// </summary>
        protected virtual void DisconnectInternal() {
            if( m_LocalPlayer == null && DisconnectedPlayer != null )
                DisconnectedPlayer( null );
            OnLocalPlayerLeave( m_LocalPlayer );
        }

        /// <summary>
        /// Server only. The player must be known and a game must exist; a ban also records the guid
        /// in the current game after the kick.
        /// </summary>
        public void DisconnectPlayer( INetworkable player, EDisconnectionReason reason ) {
            if( m_LocalPlayer == null || !m_LocalPlayer.IsServer ) return;

            if( player == null || !m_INetworkableToGuid.Contains( player ) ) {
                XKLog.Log( "Error", "DisconnectPlayer - Attempt to kick/ban a player that is not in the players list" );
                return;
            }

            if( m_CurrentGame == null ) {
                XKLog.Log( "Error", "DisconnectPlayer - Attempt to kick/ban a player without having any current game" );
                return;
            }

            object toGuid = m_INetworkableToGuid[ player ];
            if( toGuid == null ) {
                XKLog.Log( "Error", "DisconnectPlayer - player's guid is null" );
                return;
            }

            ServerForceDisconnectPlayer( toGuid, reason );

            if( reason == EDisconnectionReason.Banned ) {
                m_CurrentGame.AddBannedGuid( toGuid );
            }
        }

        /// <summary>
        /// Follows the join order held in m_Guids and skips guids whose INetworkable no longer
        /// exists.
        /// </summary>
        public List<INetworkable> GetOrdererUsers() {

            List<INetworkable> list = new List<INetworkable>();
            for( int i = 0; i < m_Guids.Count; ++i ) {
                INetworkable networkable = (INetworkable)m_GuidToINetworkable[ m_Guids[ i ] ];
                if( networkable.IsNonNull() )
                    list.Add( networkable );
            }
            return list;
        }

        /// <summary>
        /// A single entry means only the local player is known, so no peer can time out and the
        /// timeout controller is not told.
        /// </summary>
        public void Pause( bool b ) {
            if( m_GuidToINetworkable.Count > 1 )
                m_TimeOutController.OnApplicationPause( b );
        }

        //--------------------------------------------------------------
        // get / set
        public sealed override bool IsAsync => false;

        /// <summary>
        /// Derived controllers override this; GamePrefixBytes encodes it as ASCII and allocates a
        /// new array on each access.
        /// </summary>
        public virtual string GamePrefix => "GamePrefix";

        public byte[] GamePrefixBytes => Encoding.ASCII.GetBytes( GamePrefix );

        public float NetworkUpdateIntervalMax {
            get {
                return m_NetworkUpdateIntervalMax;
            }
            set {
                this.m_NetworkUpdateIntervalMax = value;
            }
        }

        public ENetState NetState {
            get {
                return m_NetState;
            }
            set {
                m_NetState = value;
            }
        }
        /// <summary>
        /// While a server is running (m_CanChangeServerProperties false), setting this only logs an
        /// error and keeps the old value.
        /// </summary>
        public bool DedicatedServer {
            get {
                return m_DedicatedServer;
            }
            set {
                if( m_CanChangeServerProperties ) {
                    m_DedicatedServer = value;
                } else {
                    XKLog.Log( "Error", "It is impossible to change DedicatedServer property as the server is already running. Kill the server and then try again." );
                }
            }
        }

        public static char MessageSeparator => c_MessageSeparator;

        /// <summary>
        /// Allocates a new one-character string on each access.
        /// </summary>
        public static string MessageSeparatorAsString {
            get {
                return new string( MessageSeparator, 1 );
            }
        }

        /// <summary>
        /// Static, so changing it affects every controller instance.
        /// </summary>
        public static float PlayerDatasRefreshPeriod {
            get {
                return s_SendPlayerDatasPeriod;
            }
            set {
                s_SendPlayerDatasPeriod = value;
            }
        }

        public ERegion Region {
            get {
                return m_Region;
            }
            set {
                m_Region = value;
            }
        }
        public int Jitter {
            get {
                return m_Jitter;
            }
            set {
                m_Jitter = value;
            }
        }
        public int Latency {
            get {
                return m_Latency;
            }
            set {
                m_Latency = value;
            }
        }

        //--------------------------------------------------------------
        // private & protected

        protected override void CreateServer( GameData gameData, PlayerData playerDatas ) {
            // Processing lasts until OnServerCreated switches the state to WaitClient.
            base.CreateServer( gameData, playerDatas );
            m_NetState = ENetState.Processing;
        }

        // Try to join our target server and wait for confirmation
        protected override void ConnectToServer( int serverInternalVersion, int serverExternalVersion, PlayerData playerDatas ) {
            // WaitServer lasts until ReceivePlayer sees the client's own guid and switches the
            // state to Playing, or a join failure returns it to MainMenu.
            base.ConnectToServer( serverInternalVersion, serverExternalVersion, playerDatas );
            m_NetState = ENetState.WaitServer;
        }

        // Kill server and reset it for next query
        protected internal virtual void KillServer() {
            // DisconnectInternal clears every player, then the DedicatedServer property becomes
            // settable again.
            DisconnectInternal();
            // Enable possibility to modify network settings
            m_CanChangeServerProperties = true;
        }

        /// <summary>
        /// Drops the guid from the guid maps and from the current game's player infos;
        /// OnPlayerLeave calls it for remote players only.
        /// </summary>
        protected virtual void OnRemotePlayerLeave<T>( T playerGuid, bool isServer ) {
            m_GuidToINetworkable.Remove( playerGuid );
            m_StringToGuid.Remove( playerGuid.ToString() );

            if( m_CurrentGame != null && m_CurrentGame.PlayersInfos != null )
                m_CurrentGame.RemovePlayerInfos( playerGuid );
        }

        /// <summary>
        /// Logged even without a local player; the bool in the log line shows whether one existed
        /// to receive OnError.
        /// </summary>
        protected virtual void OnReceiveErrorMessage( string error ) {
            XKLog.Log( "Error", "NetworkController.OnReceiveErrorMessage: " + error + " - " + ( m_LocalPlayer != null ) );
            if( m_LocalPlayer != null )
                m_LocalPlayer.OnError( error );
        }

        protected void StatSendData( int bufferLength, int referenceLength ) {
            StatSendData( bufferLength, referenceLength, 1 );
        }

        /// <summary>
        /// Reference characters count as two bytes each. For example, a 100-byte buffer with an
        /// 8-character reference sent to 3 targets adds 3 packets and 100*3 + 8*2*3 = 348 bytes.
        /// </summary>
        protected void StatSendData( int bufferLength, int referenceLength, int targetCount ) {
            // Compute protocol overhead ourselves
            m_StatsSentPacket += targetCount;
            m_StatsSentData += bufferLength * targetCount;
            m_StatsSentData += referenceLength * 2 * targetCount;
        }

        protected virtual void SendData( NetData data ) {

            // Messages meant for the server get m_ServerPlayer as target unless a target was
            // already set; overrides then do the actual sending.
            if( data.RPCMode == ERPCMode.Server && data.Target == null ) // a given target wins (e.g. UninputAvatar's answer to a client)
                data.Target = m_ServerPlayer;
        }

        /// <summary>
        /// The base only logs, when the tag is enabled, and counts one target in the stats.
        /// </summary>
        protected virtual void TransmitData<T>( string reference, byte[] buffer, T fromGuid, T toGuid ) {
            if( XKLog.IsLogTypeEnabled( NetworkManager.Tag ) )
                XKLog.Log( NetworkManager.Tag, "TransmitData - reference: " + reference + " - fromGuid: " + fromGuid + " - toGuid: " + toGuid );

            StatSendData( buffer.Length, reference.Length );
        }

        // Filter the data and dispatch them to their difference actor
        protected void ReceiveDatas<T>( string reference, byte[] buffer, T fromGuid, T toGuid ) {

            // With latency on, the closure keeps the caller's byte array by reference rather than
            // a copy, so the array is read when the queued action runs.
            if( m_Latency == 0 ) {
                ProcessReceiveNetDataFrom( reference, buffer, fromGuid, toGuid );
            } else {
                m_DataToReceiveWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                    ProcessReceiveNetDataFrom( reference, buffer, fromGuid, toGuid );
                }, Time.time ) );
            }
        }

        protected override void ClearPlayersData() {

            // Every known INetworkable gets OnLeave (and the entered count drops) before the base
            // clears the maps. Queued delayed actions are then discarded without running.
            foreach( INetworkable networkObject in m_INetworkableToGuid.Keys ) {
                if( networkObject != null )
                    LeavePlayer( networkObject );
            }
            base.ClearPlayersData();
            m_WaitingGuids.Clear();
            m_WaitingGuidsToPlayerDatas.Clear();
            m_DataToSendWithLatency.Clear();
            m_DataToReceiveWithLatency.Clear();
            m_TimeOutController.ClearTimeOut();
            m_PlayersToWait = 0;
            m_EnteredPlayerCount = 0;
        }

        /// <summary>
        /// Unlike ClearPlayersData, this drops the local player, server player and game without
        /// calling OnLeave on anyone; it is used after a failed create or join.
        /// </summary>
        protected void CleanConnectionData() {
            m_LocalPlayer = null;
            m_LocalPlayerInfos = null;
            m_ServerPlayer = null;
            m_CurrentGame = null;
            m_PlayersToWait = 0;
            m_WaitingGuids.Clear();
            m_WaitingGuidsToPlayerDatas.Clear();
        }

        // This is done to ensure the proper type of the guid when retrieving it from the byte[] value. Sometime, we use dyn var for this which result in type conversion issues
        protected void ProcessReceiveNetDataFrom<T>( string reference, byte[] buffer, T fromGuid, T toGuid ) {

            // The generic parameter keeps the guid's concrete type, which the existing note says
            // matters for the lookup.
            INetworkable from = ConvertFromGuidToINetworkable( fromGuid, "ProcessReceiveNetDataFrom", "from", false );
            INetworkable to = ConvertFromGuidToINetworkable( toGuid, "ProcessReceiveNetDataFrom", "to", false );

            ReceiveDatasInternal( reference, buffer, from, to );
        }


        protected void OnCreateServerFailed() {
            // Both failure handlers return to the main menu and clear connection references before
            // the error is shown.
            m_NetState = ENetState.MainMenu;
            CleanConnectionData();
            NetworkManager.SpawnError( EDisconnectionReason.CreateServerFailed );
        }

        protected void OnJoinServerFailed() {
            m_NetState = ENetState.MainMenu;
            CleanConnectionData();
            NetworkManager.SpawnError( EDisconnectionReason.ConnectionFailed_JoinServerFailed );
        }

        protected void OnConnectionFailed( bool isServer, EDisconnectionReason reason ) {

            // Passing isServer as forceKillServer means a host failure always goes through
            // KillServer.
            Disconnect( isServer );
            NetworkManager.SpawnError( reason );
        }

        // This machine's IPv4 addresses: loopback only when the transport stays on loopback, else the interfaces' that are up.
        protected static List<string> GetLocalIPAddresses() {
            List<string> addresses = new List<string>();
            // When the transport binds to loopback, interfaces are not enumerated; otherwise every
            // IPv4, non-loopback unicast address of each interface that is up is collected.
            if( !NetworkControllerUDP.BindAddress.Equals( System.Net.IPAddress.Loopback ) )
                foreach( var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces() )
                    if( nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up )
                        foreach( var unicast in nic.GetIPProperties().UnicastAddresses )
                            if( unicast.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback( unicast.Address ) )
                                addresses.Add( unicast.Address.ToString() );
            // If nothing was found, the loopback address is returned, so the list is never empty.
            if( addresses.Count == 0 )
                addresses.Add( "127.0.0.1" );
            return addresses;
        }

        private void PlayersAreReady( bool b ) {
            // Acts only on a change. Every sub controller is told before the flag is stored, so
            // during the callback m_AllPlayersAreReady still holds the old value.
            if( m_AllPlayersAreReady != b ) {
                if( HasXKComponents ) {
                    SubNetControllerBase[] subControllers = ComponentContainer.GetXKComponents<SubNetControllerBase>();
                    for( int i = 0; i < subControllers.Length; ++i )
                        subControllers[ i ].OnAllPlayersAreReady( b );
                }

                m_AllPlayersAreReady = b;
            }
        }

        private void EnterPlayer( INetworkable player ) {
            player.OnEnter();
            ++m_EnteredPlayerCount;
            // For example, a host with two clients has m_Guids.Count 3, so the third EnterPlayer
            // with no waiting guids makes everyone ready.
            if( m_EnteredPlayerCount == m_Guids.Count && m_WaitingGuids.Count == 0 )
                PlayersAreReady( true );
        }

        /// <summary>
        /// Readiness is not cleared here; it drops only when a new connection joins the waiting
        /// list.
        /// </summary>
        private void LeavePlayer( INetworkable player ) {
            player.OnLeave();
            --m_EnteredPlayerCount;
        }

        protected void OnServerCreated<T>( T guid ) {

            // The host's own player is created as both local and server from m_PlayerDatas; on
            // failure OnConnectionFailed(true, ...) kills the server.
            INetworkable player = CreateINetworkablePlayer( true, true, guid, m_PlayerDatas );
            if( player == null ) {
                OnConnectionFailed( true, EDisconnectionReason.ConnectionFailed_INetworkable );
                return;
            }

            EnterPlayer( player );
            m_NetState = ENetState.WaitClient;
            m_CanChangeServerProperties = false;
            // m_PlayerDatas is no longer needed once the host player exists; it is cleared after
            // the state and settings lock are set.
            m_PlayerDatas = null;
            if( ServerCreated != null )
                ServerCreated();
        }

        protected void OnServerReceiveConnection<T>( T guid ) {

            // Same pattern as the other On* entry points: run now when latency is 0, otherwise
            // queue the internal handler.
            if( m_Latency == 0 )
                OnServerReceiveConnectionInternal( guid );
            else {
                m_DataToReceiveWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                    OnServerReceiveConnectionInternal( guid );
                }, Time.time ) );
            }
        }

        private void OnServerReceiveConnectionInternal<T>( T guid ) {
            XKLog.Log( NetworkManager.Tag, "OnServerReceiveConnection " + guid );
            // On first contact, CheckPlayerCanJoin may reject the guid; it is then kicked and gets
            // no acceptance. A repeated connection only logs a warning, but the acceptance is sent
            // again.
            if( !m_WaitingGuids.Contains( guid ) ) {
                EDisconnectionReason disconnectReason = CheckPlayerCanJoin( guid );

                if( disconnectReason != EDisconnectionReason.None ) {
                    ServerForceDisconnectPlayer( guid, disconnectReason );
                    return;
                }

                m_WaitingGuids.Add( guid );
                ++m_PlayersToWait;
                // A new waiting guid makes the game not ready, which pauses game-data checks and
                // broadcasts until everyone is admitted.
                PlayersAreReady( false );
            } else {
                XKLog.Log( "Warning", "guid " + guid + " already in waiting list" );
            }

            if( m_Latency == 0 )
                ServerSendConnectionAcceptation( guid );
            else {
                m_DataToSendWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                    ServerSendConnectionAcceptation( guid );
                }, Time.time ) );
            }
        }

        /// <summary>
        /// The base only logs; a transport override must send the acceptance that triggers
        /// OnClientReceiveConnectionAccepted on the client.
        /// </summary>
        protected virtual void ServerSendConnectionAcceptation<T>( T guid ) {
            XKLog.Log( NetworkManager.Tag, "ServerSendConnectionAcceptation " + guid );
        }


        // --- OnClientReceiveConnectionAccepted
        protected void OnClientReceiveConnectionAccepted<T>( T guid, T serverGuid ) {
            if( m_Latency == 0 )
                OnClientReceiveConnectionAcceptedInternal( guid, serverGuid );
            else {
                m_DataToReceiveWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                    OnClientReceiveConnectionAcceptedInternal( guid, serverGuid );
                }, Time.time ) );
            }
        }

        private void OnClientReceiveConnectionAcceptedInternal<T>( T guid, T serverGuid ) {
            // Without pending PlayerData (never connecting, or already admitted), the acceptance
            // is ignored.
            if( m_PlayerDatas == null ) {
                XKLog.Log( "Warning", "m_PlayerDatas is null" );
                return;
            }

            XKLog.Log( NetworkManager.Tag, "OnClientReceiveConnectionAccepted " + guid );

            // The guid is stored as a string; OnClientReceiveExistingPlayerInternal later compares
            // it with the target id.
            m_PlayerDatas.GUID = guid.ToString();

            if( m_Latency == 0 )
                ClientAskExistingPlayers( guid, serverGuid, m_PlayerDatas );
            else {
                m_DataToSendWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                    // The lambda reads the m_PlayerDatas field when it runs, not when it is
                    // queued, so a later change or null is what gets sent.
                    ClientAskExistingPlayers( guid, serverGuid, m_PlayerDatas );
                }, Time.time ) );
            }
        }

        protected virtual void ClientAskExistingPlayers<T>( T guid, T serverGuid, PlayerData playerDatas ) {
            XKLog.Log( NetworkManager.Tag, "ClientAskExistingPlayers " + guid + " " + playerDatas );
        }
        // --- ClientAskExistingPlayers


        // --- OnServerReceiveAskExistingPlayers
        protected void OnServerReceiveAskExistingPlayers<T>( T guid, PlayerData playerDatas ) where T : IEquatable<T> {

            if( m_Latency == 0 )
                OnServerReceiveAskExistingPlayersInternal( guid, playerDatas );
            else {
                m_DataToReceiveWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                    OnServerReceiveAskExistingPlayersInternal( guid, playerDatas );
                }, Time.time ) );
            }
        }

        private void OnServerReceiveAskExistingPlayersInternal<T>( T guid, PlayerData playerDatas ) where T : IEquatable<T> {
            // An invalid guid disconnects this whole controller and shows
            // ConnectionFailed_NullGuid; no reply is sent.
            if( !guid.IsValid( "OnServerReceiveAskExistingPlayersInternal.guid" ) ) {

                Disconnect();
                NetworkManager.SpawnError( EDisconnectionReason.ConnectionFailed_NullGuid );
                return;
            }

            XKLog.Log( NetworkManager.Tag, string.Format( "OnServerReceiveAskExistingPlayers - guid: {0} - user: {1} - m_GuidToINetworkable.Count: {2}", guid, playerDatas, m_GuidToINetworkable.Count ) );
            // True only the first time a waiting guid reports, so a repeated ask cannot decrement
            // m_PlayersToWait twice; it only overwrites the stored PlayerData.
            bool countsForWaiting = m_WaitingGuids.Contains( guid ) && !m_WaitingGuidsToPlayerDatas.ContainsKey( guid );
            if( m_WaitingGuidsToPlayerDatas.ContainsKey( guid ) )
                XKLog.Log( "Warning", "m_WaitingGuidsToPlayerDatas already contains " + guid );

            m_WaitingGuidsToPlayerDatas[ guid ] = playerDatas;

            // Every known player, the host included, is sent to the asking guid. currentGuid and
            // networkable are declared in the loop body, so each queued lambda keeps its own pair.
            for( int i = 0; i < m_Guids.Count; ++i ) {
                T currentGuid = (T)m_Guids[ i ];
                var networkable = ConvertFromGuidToINetworkable( currentGuid, "OnServerReceiveAskExistingPlayers" );
                if( networkable != null ) {
                    if( m_Latency == 0 )
                        ServerSendExistingPlayer( guid, currentGuid, networkable.IsServer, networkable.PlayerDatas );
                    else {
                        m_DataToSendWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                            ServerSendExistingPlayer( guid, currentGuid, networkable.IsServer, networkable.PlayerDatas );
                        }, Time.time ) );
                    }
                }
            }

            if( countsForWaiting )
                --m_PlayersToWait;
            // Admission waits for the last waiting guid to report. For example, if A and B connect
            // (2 waiting), A's ask brings the count to 1 and nothing happens; B's ask brings it to
            // 0, and A then B are admitted in connection order.
            if( countsForWaiting && m_PlayersToWait == 0 ) {

                // A copy is iterated because m_WaitingGuids shrinks inside the loop; each pass
                // removes the front entry, in step with i.
                var waitingPlayers = new ArrayList( m_WaitingGuids );
                for( int i = 0; i < waitingPlayers.Count; ++i ) {
                    m_WaitingGuids.RemoveAt( 0 );
                    T waitingGuid = (T) waitingPlayers[ i ];

                    var waitingGuidData = (PlayerData)m_WaitingGuidsToPlayerDatas[ waitingGuid ];
                    // A waiting guid with no stored PlayerData is logged, is not admitted, and is
                    // dropped by the clears below.
                    if( waitingGuidData == null ) {
                        XKLog.LB( "Error", "OnServerReceiveAskExistingPlayersInternal is failing - m_WaitingGuidsToPlayerDatas[" + waitingGuid + "] is null" );
                    } else {
                        // The join is checked again with the reported network versions against the
                        // current game, because slots or the game may have changed since the
                        // connection.
                        var joinReason = CheckPlayerCanJoin( waitingGuid, waitingGuid, waitingGuidData.InternalNetVersion, waitingGuidData.ExternalNetVersion, m_CurrentGame );
                        if( joinReason != EDisconnectionReason.None ) {
                            XKLog.Log( "Error", "Player " + waitingGuid + " can't join: " + joinReason );
                            ServerForceDisconnectPlayer( waitingGuid, joinReason );
                        } else {
                            // The host admits the player locally through the client path with its
                            // own guid as the local id, then relays the newcomer to the other
                            // clients.
                            var localGuid = (T)m_INetworkableToGuid[ m_LocalPlayer ];
                            OnClientReceiveNewPlayerInternal( localGuid, waitingGuid, waitingGuidData );
                            if( m_Latency == 0 )
                                ServerSendPlayerToOthers( waitingGuid, waitingGuidData );
                            else {
                                m_DataToSendWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                                    ServerSendPlayerToOthers( waitingGuid, waitingGuidData );
                                }, Time.time ) );
                            }
                        }
                    }
                }
                m_WaitingGuids.Clear();
                m_WaitingGuidsToPlayerDatas.Clear();
            }
        }

        /// <summary>
        /// Base only logs; overrides deliver one existing player to target, which ends in
        /// OnClientReceiveExistingPlayer there.
        /// </summary>
        protected virtual void ServerSendExistingPlayer<T>( T target, T guid, bool isServer, PlayerData playerDatas ) {
            XKLog.Log( NetworkManager.Tag, "ServerSendExistingPlayer " + guid + " isServer:" + isServer + " user: " + playerDatas );
        }

        // Send new clients details to connected clients
        protected virtual void ServerSendPlayerToOthers<T>( T guid, PlayerData playerDatas ) {
            XKLog.Log( NetworkManager.Tag, "ServerSendPlayerToOthers " + guid + " user: " + playerDatas );
        }
        // --- OnServerReceiveAskExistingPlayers


        // --- OnClientReceiveExistingPlayer
        protected void OnClientReceiveExistingPlayer<T>( T clientID, T guid, bool isServer, PlayerData playerDatas ) where T : IEquatable<T> {

            if( m_Latency == 0 )
                OnClientReceiveExistingPlayerInternal( clientID, guid, isServer, playerDatas );
            else {
                m_DataToReceiveWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                    OnClientReceiveExistingPlayerInternal( clientID, guid, isServer, playerDatas );
                }, Time.time ) );
            }
        }

        private void OnClientReceiveExistingPlayerInternal<T>( T clientId, T guid, bool isServer, PlayerData playerDatas ) where T : IEquatable<T> {
            // By C# precedence this is (local player exists and its guid differs from clientId) or
            // (pending PlayerData exists and its GUID differs); either mismatch means the message
            // was not meant for this client.
            if( m_LocalPlayer != null && !m_INetworkableToGuid[ m_LocalPlayer ].ToString().Equals( clientId.ToString() ) || m_PlayerDatas != null && !m_PlayerDatas.GUID.Equals( clientId.ToString() ) ) {
                XKLog.Log( "Error", "Receive ExistingPlayer but I shouldn't be the target " + clientId );
                return;
            }

            XKLog.Log( NetworkManager.Tag, "OnClientReceiveExistingPlayer " + guid + " isServer:" + isServer + " user: " + playerDatas );

            // A failure here is handled as a client connection failure; the server is not killed.
            var player = ReceivePlayer( clientId, guid, isServer, playerDatas );
            if( player == null ) {
                OnConnectionFailed( false, EDisconnectionReason.ConnectionFailed_INetworkable );
            } else {
                EnterPlayer( player );
                // Sub controllers hear about each existing player only when it was created or
                // found successfully.
                if( HasXKComponents ) {
                    SubNetControllerBase[] subControllers = ComponentContainer.GetXKComponents<SubNetControllerBase>();
                    for( int i = 0; i < subControllers.Length; ++i )
                        subControllers[ i ].OnReceiveExistingPlayer( player );
                }
            }
        }

        // --- OnClientReceiveNewPlayer
        protected void OnClientReceiveNewPlayer<T>( T localGuid, T clientGuid, PlayerData playerDatas ) where T : IEquatable<T> {

            if( m_Latency == 0 )
                OnClientReceiveNewPlayerInternal( localGuid, clientGuid, playerDatas );
            else {
                m_DataToReceiveWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                    OnClientReceiveNewPlayerInternal( localGuid, clientGuid, playerDatas );
                }, Time.time ) );
            }
        }

        private void OnClientReceiveNewPlayerInternal<T>( T localGuid, T clientGuid, PlayerData playerDatas ) where T : IEquatable<T> {
            // Ignored until the server player is known, which on a client means the
            // existing-player list has delivered it.
            if( m_ServerPlayer == null ) return;

            if( localGuid != null && clientGuid != null && playerDatas != null )
                XKLog.Log( NetworkManager.Tag, "OnClientReceiveNewPlayer " + localGuid + " newPlayer:" + clientGuid + " user: " + playerDatas );

            var player = ReceivePlayer( localGuid, clientGuid, false, playerDatas );
            // When creation fails, the host kicks the newcomer while a client drops its own
            // connection.
            if( player == null ) {
                if( m_LocalPlayer != null && m_LocalPlayer.IsServer )
                    ServerForceDisconnectPlayer( clientGuid, EDisconnectionReason.ConnectionFailed_INetworkable );
                else
                    OnConnectionFailed( false, EDisconnectionReason.ConnectionFailed_INetworkable );
            } else {
                EnterPlayer( player );
                if( JoinedPlayer != null )
                    JoinedPlayer( player );

                if( m_LocalPlayer != null ) {
                    if( HasXKComponents ) {
                        SubNetControllerBase[] subControllers = ComponentContainer.GetXKComponents<SubNetControllerBase>();
                        for( int i = 0; i < subControllers.Length; ++i )
                            subControllers[ i ].OnReceiveNewPlayer( player );
                    }

                    // Only the host recomputes the game's average skill, after each admitted
                    // player.
                    if( m_LocalPlayer.IsServer )
                        UpdateSkill<T>();
                }
            }
        }

        // Received a player either from the server (as an answer) or from another user (a new user has connected)
        private INetworkable ReceivePlayer<T>( T clientId, T guid, bool isServer, PlayerData playerDatas ) where T : IEquatable<T> {
            INetworkable player = null;
            // A guid that is already known returns its existing player after an error log; no
            // second object is created.
            if( m_GuidToINetworkable.Contains( guid ) ) {
                player = (INetworkable)m_GuidToINetworkable[ guid ];

                XKLog.Log( "Error", string.Format( "Already contains {0} - playerName: {1}", guid, player != null ? player.PlayerDatas.Name : "null" ) );
            } else {
                bool isLocalPlayer = false;
                // Receiving its own guid completes the client's join: the pending PlayerData is
                // dropped and the state becomes Playing.
                if( guid.Equals( clientId ) ) {
                    XKLog.Log( NetworkManager.Tag, "Server accepted my connection request, I am real player now: " + guid );
                    // We are complete, destroy our PlayerDatas which is now useless and switch to Playing game
                    isLocalPlayer = true;
                    m_PlayerDatas = null;
                    m_NetState = ENetState.Playing;
                } else {
                    XKLog.Log( NetworkManager.Tag, "Another player connected: " + guid );
                    // We are NOT complete, wait for more information
                    isLocalPlayer = false;
                }

                // isServer comes from the message for existing players and is always false for new
                // players.
                player = CreateINetworkablePlayer( isLocalPlayer, isServer, guid, playerDatas );
            }

            return player;
        }


        // --- onServerForceDisconnectPlayer
        private void ServerForceDisconnectPlayer<T>( T guid, EDisconnectionReason reason ) {
            // The local removal runs first. A guid that is only waiting has no INetworkable, so
            // only the message to the others has any effect.
            OnClientReceiveForceDisconnectInternal( guid, reason );

            if( m_Latency == 0 )
                ServerSendForceDisconnectPlayerToOthers( guid, reason );
            else {
                m_DataToSendWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                    ServerSendForceDisconnectPlayerToOthers( guid, reason );
                }, Time.time ) );
            }
        }

        /// <summary>
        /// The base only logs a warning; overrides tell the clients, who handle it in
        /// OnClientReceiveForceDisconnect.
        /// </summary>
        protected virtual void ServerSendForceDisconnectPlayerToOthers<T>( T guid, EDisconnectionReason reason ) {
            XKLog.Log( "Warning", "ServerSendForceDisconnectPlayerToOthers " + guid + " " + reason );
        }

        protected void OnClientReceiveForceDisconnect<T>( T guid, EDisconnectionReason reason ) {
            if( m_Latency == 0 )
                OnClientReceiveForceDisconnectInternal( guid, reason );
            else {
                m_DataToReceiveWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                    OnClientReceiveForceDisconnectInternal( guid, reason );
                }, Time.time ) );
            }
        }

        private void OnClientReceiveForceDisconnectInternal<T>( T guid, EDisconnectionReason reason ) {
            // Unknown guids are ignored. If the local player is the target, it disconnects and
            // shows the reason; any other player is removed through OnPlayerLeave.
            INetworkable networkObject = ConvertFromGuidToINetworkable( guid, "OnClientReceiveForceDisconnect" );
            if( networkObject == null )
                return;

            if( networkObject.Equals( m_LocalPlayer ) ) {
                Disconnect();

                NetworkManager.SpawnError( reason );
            } else {
                OnPlayerLeave( guid );
            }
        }
        // --- onServerForceDisconnectPlayer


        // Remove a user from our connected players
        protected void OnPlayerLeave<T>( T playerGuid ) {
            // removeGuid stays true for remote players and for guids with no INetworkable, so
            // their map entries are always cleaned.
            bool removeGuid = true;
            bool isServer = false;


            XKLog.Log( NetworkManager.Tag, "Player Disconnected: " + playerGuid );

            // The guid leaves the ordered list first, so ConnectedPlayers and any readiness count
            // already exclude it.
            m_Guids.Remove( playerGuid );

            var networkObject = ConvertFromGuidToINetworkable( playerGuid, "OnPlayerLeave" );
            if( networkObject != null ) {

                if( HasXKComponents ) {
                    SubNetControllerBase[] subControllers = ComponentContainer.GetXKComponents<SubNetControllerBase>();
                    for( int i = 0; i < subControllers.Length; ++i )
                        subControllers[ i ].OnPlayerLeave( networkObject );
                }

                // Losing the local player clears everything through OnLocalPlayerLeave, so
                // OnRemotePlayerLeave is skipped.
                if( networkObject.IsLocalPlayer ) {
                    // We disconnected from the server
                    OnLocalPlayerLeave( networkObject );
                    removeGuid = false;
                } else {
                    if( m_CurrentGame == null )
                        XKLog.Log( "Error", "CurrentGame is null, connected players field not updated" );
                    else
                        m_CurrentGame.ConnectedPlayers = PlayerCount;
                    // The order is: the game's player count is updated, OnLeave runs,
                    // DisconnectedPlayer fires, and only then is the reverse map entry removed, so
                    // handlers can still look up the guid.
                    isServer = networkObject.IsServer;
                    LeavePlayer( networkObject );
                    if( DisconnectedPlayer != null )
                        DisconnectedPlayer( networkObject );
                    m_INetworkableToGuid.Remove( networkObject );
                }
            }

            if( removeGuid )
                OnRemotePlayerLeave<T>( playerGuid, isServer );

            XKLog.Log( NetworkManager.Tag, "There are now " + m_GuidToINetworkable.Count );
        }

        /// <summary>
        /// Called internally with an already averaged ping; it is stored on the current game, when
        /// one exists, and forwarded to UpdateGameAveragePing.
        /// </summary>
        internal void UpdateAveragePing( int averagePing ) {
            if( m_CurrentGame != null )
                m_CurrentGame.Ping = averagePing;
            if( UpdateGameAveragePing != null )
                UpdateGameAveragePing( averagePing );
        }


        //--------------------------------------------------------------
        // Player datas
        protected override void SendPlayerInfos( ENetDirection dir, XKHashtable infos, object senderGuid ) {

            // Null infos or a null sender guid send nothing, and the base is not called either.
            if( infos == null || senderGuid == null ) return;

            // Client updates go only to the server, with infos.State as send type so they may be
            // batched per reference. Server rebroadcasts go to the others immediately.
            ERPCMode mode = ( dir == ENetDirection.ClientToServer ) ? ERPCMode.Server : ERPCMode.Others;
            NetData.ESendType sendType = ( dir == ENetDirection.ClientToServer ) ? (NetData.ESendType)infos.State : NetData.ESendType.Immediate;
            NetData data = new NetData( c_PlayerInfosRef, mode );
            data.SendType = sendType;
            // The pushed order (direction, guid string, table) is what OnPlayerInfosReceived reads
            // back as entries 0, 1 and 2.
            data.PushData( dir );
            data.PushData( senderGuid.ToString() );
            data.PushData( infos );

            base.SendPlayerInfos( dir, infos, senderGuid );
            SendNetData( data );
        }


        private void OnPlayerInfosReceived( string reference, byte[] buffer, INetworkable from ) {

            ArrayList dataAsList = null;
            if( NetData.ExtractListFromMessage( reference, buffer, out dataAsList ) ) {
                ENetDirection direction = ENetDirection.ServerToClient;

                object objData = dataAsList[ 0 ];
                // A non-int first entry is logged, and direction stays ServerToClient.
                if( objData is int )
                    direction = (ENetDirection) ( (int)objData );
                else
                    XKLog.Log( "Error", "NetworkController :: OnPlayerInfosReceived - data 0 is not of type int: " + dataAsList[ 0 ].GetType().Name );
                // The sender guid travels as a string and is resolved through m_StringToGuid; an
                // unknown string ends processing.
                object senderGuid = m_StringToGuid[ dataAsList[ 1 ] ];

                if( senderGuid == null ) {
                    XKLog.Log( "Error", "NetworkController :: OnPlayerInfosReceived - data 1 not found: " + dataAsList[ 1 ] );
                    return;
                }

                var hashtable = (Hashtable)dataAsList[ 2 ];
                XKHashtable newInfos = new XKHashtable( hashtable );

                // newInfos is built before this null check, but nothing is applied or sent when
                // the table is null.
                if( hashtable != null ) {
                    switch( direction ) {
                        case ENetDirection.ClientToServer:
                            // Only the host handles client-to-server infos; a client receiving
                            // them ignores them.
                            if( m_LocalPlayer != null && m_LocalPlayer.IsServer ) {

                                object fromGuid = m_INetworkableToGuid[ from ];
                                // A client may send infos only about itself; the server player may
                                // send infos for any guid.
                                if( !from.IsServer && ( fromGuid == null || !fromGuid.Equals( senderGuid ) ) ) {
                                    XKLog.Log( "Error", "NetworkController :: OnPlayerInfosReceived - infos for " + senderGuid + " sent by " + fromGuid );
                                    break;
                                }

                                if( from.IsServer ) {
                                    // If this is me then I need to keep clients' info in the local var
                                    m_LocalPlayerInfos = m_LastLocalPlayerInfos;
                                }

                                // check if server side is need to check
                                XKHashtable infoToSend = null;
                                // An accepted update is rebroadcast as is. A rejected one causes
                                // the server to rebroadcast the game's stored infos for that guid,
                                // so all clients, the sender included, keep the previous values.
                                if( CheckPlayerInfoValidity == null || CheckPlayerInfoValidity( this, senderGuid, newInfos ) ) {
                                    infoToSend = newInfos;
                                } else {
                                    infoToSend = m_CurrentGame.GetPlayerInfos( senderGuid );
                                }

                                // The Server receive from a client
                                SendPlayerInfos( ENetDirection.ServerToClient, infoToSend, senderGuid );
                            }// else Receive from the server but we are also a server, ignore
                            break;

                        // Server-to-client infos are applied only when they came from the server.
                        case ENetDirection.ServerToClient:
                            // The client receive from a client
                            if( from.IsServer )
                                UpdatePlayerInfos( senderGuid, newInfos );
                            else
                                XKLog.Log( "Error", "NetworkController :: OnPlayerInfosReceived - ServerToClient infos not sent by the server" );
                            break;

                        default:
                            XKLog.Log( "Error", "Unhandled NetDirection: " + direction );
                            break;
                    }
                }
            }
        }

        //--------------------------------------------------------------
        // Game data
        protected override void CheckGameDataState() {
            // Only the host checks game data, and only once every player is ready.
            if( m_LocalPlayer == null || !m_LocalPlayer.IsServer ) return;
            if( !m_AllPlayersAreReady )
                return;
            base.CheckGameDataState();
        }

        protected override void SendGameData() {
            base.SendGameData();

            // The broadcast needs more than one connected player and full readiness. The game's
            // State becomes the send type, so updates under c_GameDataRef may be merged by
            // SendNetData.
            if( m_CurrentGame.ConnectedPlayers > 1 && m_AllPlayersAreReady ) {
                NetData data = new NetData( c_GameDataRef, ERPCMode.Others );
                data.SendType = (NetData.ESendType) m_CurrentGame.State;
                data.PushData( m_CurrentGame );
                SendNetData( data );
            }
        }

        private void OnGameDatasReceived( string reference, byte[] buffer, INetworkable from ) {
            // Only the server may send game data; anything else is dropped silently.
            if( from == null || !from.IsServer ) return; // Game datas are send by the server only

            ArrayList dataAsList = null;
            if( NetData.ExtractListFromMessage( reference, buffer, out dataAsList ) ) {
                var hashtable = (Hashtable)dataAsList[ 0 ];
                if( hashtable != null ) {
                    // m_CurrentGame is replaced by a new object each time, so references to the
                    // old game object stop being updated.
                    m_CurrentGame = CreateGameData( hashtable );
                    if( GameDatasReceived != null )
                        GameDatasReceived.Invoke( m_CurrentGame );
                }
            }
        }

        /// <summary>
        /// Waiting guids reserve slots. For example, 3 empty slots with 2 waiting leaves room; with
        /// 3 waiting there is none.
        /// </summary>
        protected override bool HasEmptySlot( GameData game ) {
            return game.EmptySlots > m_WaitingGuids.Count;
        }

        private void OnLocalPlayerLeave( INetworkable player ) {
            // The state is reset and all players cleared before DisconnectedPlayer fires for the
            // leaving local player.
            m_NetState = ENetState.MainMenu;
            ClearPlayersData();
            if( player != null && DisconnectedPlayer != null )
                DisconnectedPlayer( player );
        }

        //-------------------------------------------------------------------------
        private void SendNetDataInternal( NetData data ) {
            // The single point where every outgoing NetData either goes to SendData now or waits
            // in the send queue.
            if( m_Latency == 0 )
                SendData( data );
            else {
                m_DataToSendWithLatency.Add( new Pair<NetworkEventDlg, float>( () => {
                    SendData( data );
                }, Time.time ) );
            }
        }

        //-------------------------------------------------------------------------
        private void ReceiveDatasInternal( string reference, byte[] buffer, INetworkable from, INetworkable to ) {
            // Update stats
            ++m_StatsReceivePacket;
            // Stats count every received message, including ones rejected below; reference
            // characters count as two bytes.
            m_StatsReceivedData += buffer.Length;
            m_StatsReceivedData += reference.Length * 2;

            // Both endpoints must resolve to live INetworkables, and the sender must also be a
            // known player.
            if( from.IsNonNull() && to.IsNonNull() ) {

                if( m_INetworkableToGuid.Contains( from ) ) {

                    // Any accepted message from a player counts as activity for the timeout
                    // controller, before it is dispatched.
                    if( m_TimeOutController != null )
                        m_TimeOutController.OnReceiveMessage( from );

                    switch( reference ) {
                        case c_PingRef:
                            if( m_PingController )
                                m_PingController.OnPingMessage( reference, buffer, from );
                            break;

                        case c_PlayerInfosRef:
                            OnPlayerInfosReceived( reference, buffer, from );
                            break;

                        case c_GameDataRef:
                            OnGameDatasReceived( reference, buffer, from );
                            break;

                        case c_ChatRef:
                            if( m_ChatController ) {
                                m_ChatController.ReceiveChatMessage( reference, buffer, from );
                            } else
                                XKLog.Log( "Warning", "NetworkController - Cannot handle Chat message since the chat is not active" );

                            break;

                        case c_TimeOutRef:
                            if( m_TimeOutController != null )
                                m_TimeOutController.OnReceiveTimeOutMessage( reference, buffer, from );
                            break;

                        // References not handled here go to the target INetworkable.
                        default:
                            to.ReceiveData( reference, buffer, from );
                            break;
                    }
                } else {
                    XKLog.Log( "Error", "NetworkController - We received some datas from a INetworkable who is not in our game" );
                }
            } else {
                if( from.IsNull() )
                    XKLog.Log( "Error", "NetworkController.ReceiveDatasInternal - From is null! reference: " + reference );
                if( to.IsNull() )
                    XKLog.Log( "Error", "NetworkController.ReceiveDatasInternal - To is null! reference: " + reference );
            }
        }

       /// <summary>
       /// GetFakeTime returns now minus the delay, so an action queued at time t runs on the first
       /// frame where t is not later than that. For example, Latency 200 and Jitter 0 give a 0.1 s
       /// delay, so an action queued at 5.0 runs from 5.1 on. The thrown action was already
       /// removed, so after an exception the remaining actions run on later frames.
       /// </summary>
       void UpdateLatency() {
            try {

                if( m_DataToSendWithLatency.Count > 0 ) {
                    float time = GetFakeTime();
                    while( m_DataToSendWithLatency.Count > 0 && m_DataToSendWithLatency[ 0 ].B <= time ) {
                        NetworkEventDlg action = m_DataToSendWithLatency[ 0 ].A;
                        m_DataToSendWithLatency.RemoveAt( 0 );
                        if( action != null )
                            action();
                    }
                }

                if( m_DataToReceiveWithLatency.Count > 0 ) {
                    float time = GetFakeTime();
                    while( m_DataToReceiveWithLatency.Count > 0 && m_DataToReceiveWithLatency[ 0 ].B <= time ) {

                        NetworkEventDlg action = m_DataToReceiveWithLatency[ 0 ].A;
                        m_DataToReceiveWithLatency.RemoveAt( 0 );
                        if( action != null )
                            action();
                    }
                }

            } catch( Exception e ) {
                // Needed to inform the user about not been able to execute some piece of data that is in the queue
                XKLog.Log( "Error", "UpdateLatency has crashed ?!" + '\n' + e.Message + '\n' + e.StackTrace );
            }
        }

        /// <summary>
        /// Integer division truncates: skill points 1500, 1000 and 1001 give 3501 / 3 = 1167.
        /// </summary>
        private void UpdateSkill<T>() {
            int count = 0;
            int totalPoints = 0;
            for( int i = 0; i < m_Guids.Count; ++i ) {
                T guid = (T)m_Guids[ i ];
                var networkable = ConvertFromGuidToINetworkable( guid, "UpdateSkill" );
                if( networkable != null ) {
                    totalPoints += networkable.PlayerDatas.SkillPoint;
                    ++count;
                }
            }

            if( count > 0 ) {
                int avgSkillPoints = totalPoints / count;
                if( m_CurrentGame != null )
                    m_CurrentGame.SkillPoint = avgSkillPoints;

                if( UpdateGameAverageSkillPoint != null )
                    UpdateGameAverageSkillPoint( avgSkillPoints );
            }
        }

        private void UpdateDataSending() {
            // The delta is taken every frame, even when the method returns early, so time spent
            // alone or with no players is not counted against pending SyncTimes.
            float timeDelta = Time.realtimeSinceStartup - m_LastTime;
            m_LastTime = Time.realtimeSinceStartup;

            // By precedence this is (not dedicated and only one player) or no players: a
            // non-dedicated host alone, or an empty session, sends nothing.
            if( !m_DedicatedServer && m_GuidToINetworkable.Count == 1 || m_GuidToINetworkable.Count == 0 )
                return;

            if( m_NetDataToSend.Count > 0 ) {
                List<object> targetToRemove = null;
                foreach( object key in m_NetDataToSend.Keys ) {
                    NetData data = (NetData) m_NetDataToSend[ key ];
                    data.SyncTime -= timeDelta;

                    if( data.SyncTime <= 0.0f ) {
                        SendNetDataInternal( data );
                        // Keys are collected and removed after the loop, because the Hashtable
                        // cannot be changed while its Keys are enumerated.
                        if( targetToRemove == null )
                            targetToRemove = new List<object>();
                        targetToRemove.Add( key );
                    }
                }

                if( targetToRemove != null && m_NetDataToSend != null )
                    for( int i = 0; i < targetToRemove.Count; ++i )
                        m_NetDataToSend.Remove( targetToRemove[ i ] );
            }

        }

        private void UpdateStats() {
            // Roughly once a second the running counters are copied into the serialized per-second
            // fields and reset.
            if( Time.realtimeSinceStartup > m_StatsNextTimeCheck ) {
                m_StatsNextTimeCheck = Time.realtimeSinceStartup + 1.0f;

                m_StatsSentPacketPerSecond = m_StatsSentPacket;
                m_StatsSentDataPerSecond = m_StatsSentData;
                // The maximum is judged by bytes; the stored packet maximum is the packet count of
                // that same second, not the highest packet count seen.
                if( m_StatsSentDataPerSecond > m_StatsMaxSentDataPerSecond ) {
                    m_StatsMaxSentPacketPerSecond = m_StatsSentPacketPerSecond;
                    m_StatsMaxSentDataPerSecond = m_StatsSentDataPerSecond;
                }

                m_StatsReceivePacketPerSecond = m_StatsReceivePacket;
                m_StatsReceivedDataPerSecond = m_StatsReceivedData;
                if( m_StatsReceivedDataPerSecond > m_StatsMaxReceivedDataPerSecond ) {
                    m_StatsMaxReceivePacketPerSecond = m_StatsReceivePacketPerSecond;
                    m_StatsMaxReceivedDataPerSecond = m_StatsReceivedDataPerSecond;
                }

                m_StatsSentPacket = 0;
                m_StatsReceivePacket = 0;
                m_StatsSentData = 0;
                m_StatsReceivedData = 0;
            }
        }

        /// <summary>
        /// Running counters filled by StatSendData and ReceiveDatasInternal and zeroed by
        /// UpdateStats.
        /// </summary>
        private float m_StatsNextTimeCheck;
        private int m_StatsSentPacket;
        private int m_StatsReceivePacket;
        private int m_StatsSentData;
        private int m_StatsReceivedData;

        private float GetFakeTime() {
            // For example, Latency 100 and Jitter 20 give (100 plus a random offset between -20
            // and 20) / 2000, about 0.04 to 0.06 s; a new offset is drawn on each call.
            float latency = Latency + Rand.GetRandomNumber( -Jitter, Jitter );
            latency *= c_PingToSeconds;
            return UnityEngine.Time.time - latency;
        }
    }
}
