/*
 * Keeps the list of user contexts and the context FSM for a session, and carries game messages
 * between them and the network. Outgoing messages from UserContext.SendMessage are stamped and
 * queued by direction. They are flushed once per Update, or at once when RetainMessages is off,
 * either to the current network controller or straight back to the local user. Incoming buffers
 * reach OnMessage through UserContext.ReceiveData, where the checksum and, on clients, the
 * sequence order are checked before every state on the FSM stack is offered the message. Update
 * also waits for all users to be ready before sending a held message, and ClearContextes returns
 * everything to a solo, empty state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JalbeVio.AdvancedFSM;
using JalbeVio.Net;
using JalbeVio.Data;
using JalbeVio.Context.State.Context;
using JalbeVio.Context.Message;
using JalbeVio.Context.Const;

namespace JalbeVio.Context
{
    public class ContextManager : ManagerBase<ContextManager>
    {
        #region Members
        /// <summary>
        /// Read only in Initialize: when true the ControllerManager singleton is fetched, otherwise
        /// m_ControllerManager stays null.
        /// </summary>
        public static bool s_UseControllerManager = true;
        public const string c_SyncTag = "NetSync";
        public const string c_FsmTag = "CtxFsm";
        /// <summary>
        /// Log type for SendMessage tracing; the JSON dump of each message is built only while this
        /// tag is enabled.
        /// </summary>
        public const string c_NetTag = "CtxMsg";

        /// <summary>
        /// First id for AI users; ClearContextes sets m_AiIdFinder back to it.
        /// </summary>
        private const int c_AiIdStart = 200;


        private ControllerManager m_ControllerManager;
        /// <summary>
        /// Every live UserContext, updated each frame in list order; entries leave through
        /// UnregisterUserContext or all at once in ClearContextes.
        /// </summary>
        private List<UserContext> m_Contextes = new List<UserContext>();
        private MessageStatsHandler m_MessageStatsHandler;

        /// <summary>
        /// Receiver of the loop-back path in FlushData, and the only context checked for readiness
        /// under an asynchronous controller.
        /// </summary>
        private UserContext m_LocalUser;
        private UserContext m_ServerUser;

        private FSM m_ContextFsm;

        private bool m_Solo = true;
        private int m_LocalHumanPlayerCount = 0;
        /// <summary>
        /// When true, sent messages wait in the queues until Update flushes them; when false
        /// SendMessage flushes immediately.
        /// </summary>
        private bool m_RetainMessages = true;

        /// <summary>
        /// Queues of serialized messages: ClientToServer and Stored ones go to the server list,
        /// ServerToClient and NotStored ones to the all list. Each flush packs one queue into a
        /// single NetData and empties it.
        /// </summary>
        private ArrayList m_MessagesToSendToAll = new ArrayList();
        private ArrayList m_MessagesToSendToServer = new ArrayList();
        public delegate UserContext UserContextCreatorDlg();
        private static UserContextCreatorDlg s_UserContextCreator = null;

        private Hashtable m_FsmToUserContext = new Hashtable();
        private Dictionary<int, UserContext> m_IdToUserContext = new Dictionary<int, UserContext>();

        private UserContextCreatedDlg m_OnUserContextCreated;
        private bool m_SingleDevice;
        private bool m_Server;
        /// <summary>
        /// Message the local user sends once all users are ready; cleared after sending or by
        /// ClearContextes.
        /// </summary>
        private Message.MessageBase m_WaitingForMsg;
        private bool m_WaitingForUsers;
        private int m_AiIdFinder = c_AiIdStart;

        private Color[] m_AvailableColors;
        /// <summary>
        /// Indexed like m_AvailableColors, true meaning the color is free; ReturnColor and
        /// ClearContextes set entries back to true.
        /// </summary>
        private bool[] m_ColorsAvailability;

        /// <summary>
        /// On the server, the next id to stamp on ServerToClient messages; on a client, the last id
        /// accepted from the server. Being a byte, it wraps from 255 to 0.
        /// </summary>
        private byte m_SequenceId;
        private bool m_SequenceInitialized;

        private bool m_AuthorizeDefaultUsers;
        #endregion

        #region Delegate
        public delegate void UserContextCreatedDlg(UserContext uc, bool isLocalUser);
        #endregion

        #region Singleton
        private ContextManager() { }
        /// <summary>
        /// Returns the instance SingletonConstructor already holds, if any. Otherwise it registers
        /// this method as the creator when it was not yet known, logging a warning, and builds a
        /// new manager.
        /// </summary>
        public static XKObject CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(ContextManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(ContextManager));
            }
            else if (!SingletonConstructor.ContainsConstructor(typeof(ContextManager)))
            {
                XKLog.Log("Warning", "ContextManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(ContextManager), new SingletonConstructor.Construct(ContextManager.CreateInstance));
            }
            return new ContextManager();
        }
        #endregion

        #region XKObject
        /// <summary>
        /// Fetches ControllerManager only when s_UseControllerManager is set and creates the stats
        /// handler used by SendMessage and OnMessage. The ContextViewer inspector is attached only
        /// when running in the Windows or macOS editor.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (ContextManager.s_UseControllerManager)
            {
                Singleton<ControllerManager>.GetInstance(out m_ControllerManager);
            }

            m_MessageStatsHandler = new MessageStatsHandler(this);
            if (Application.platform == RuntimePlatform.WindowsEditor ||
                Application.platform == RuntimePlatform.OSXEditor)
            {
                this.m_GameObject.AddComponent<ContextViewer>();
            }
        }
        public override void Shutdown()
        {
            base.Shutdown();
            if (m_ContextFsm != null)
            {
                m_ContextFsm.Shutdown();
            }
            m_ContextFsm = null;
        }
        #endregion

        #region MonoBehaviour-replacement
        /// <summary>
        /// Contexts and the FSM run first and may queue messages, so FlushData sends those in the
        /// same frame before stats are updated.
        /// </summary>
        public override void Update()
        {
            base.Update();
            UpdateContext();
            FlushData();

            if (m_MessageStatsHandler != null)
            {
                m_MessageStatsHandler.Update();
            }
        }
        public override void OnGUI()
        {
            base.OnGUI();
            if (m_ContextFsm != null)
            {
                m_ContextFsm.OnGUI();
            }

            if (m_MessageStatsHandler != null)
            {
                m_MessageStatsHandler.OnExternalGUI();
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Asks the network controller to disconnect only when there is a local user and at least
        /// one connected player; contexts are cleared in every case.
        /// </summary>
        public void Disconnect()
        {
            NetworkControllerBase ncb = Singleton<NetworkManager>.Instance.CurrentNetworkController;
            if (m_LocalUser != null && ncb != null && ncb.PlayerCount > 0)
            {
                ncb.Disconnect();
            }
            ClearContextes();
        }
        #endregion

        #region Properties
        public List<UserContext> Contextes
        {
            get { return m_Contextes; }
        }
        public UserContext LocalUser
        {
            get { return m_LocalUser; }
        }
        internal FSM ContextFsm
        {
            get { return m_ContextFsm; }
        }
        public bool SingleDevice
        {
            get { return m_SingleDevice; }
        }
        public bool Server
        {
            get { return m_Server; }
        }
        public Boolean Solo
        {
            get { return m_Solo; }
        }
        public int LocalHumanPlayerCount
        {
            get { return m_LocalHumanPlayerCount; }
        }
        public bool RetainMessages
        {
            get { return m_RetainMessages; }
            set { m_RetainMessages = value; }
        }
        internal bool WaitingForUsers
        {
            get { return m_WaitingForUsers; }
        }
        internal byte SequenceId
        {
            get { return m_SequenceId; }
        }
        internal bool SequenceInitialized
        {
            get { return m_SequenceInitialized; }
        }
        internal bool[] ColorsAvailability
        {
            get { return m_ColorsAvailability; }
        }
        #endregion

        #region Utils
        /// <summary>
        /// Shuts each context down first, while UserContext.Shutdown can still hand colors back
        /// through ReturnColor, then marks every color free anyway. All session state then returns
        /// to solo defaults: no server, no local user, empty queues and maps, sequence 0
        /// uninitialized and no context FSM.
        /// </summary>
        internal void ClearContextes()
        {
            for (int i = 0; i < m_Contextes.Count; ++i)
            {
                m_Contextes[i].Shutdown();
            }
            if (m_ColorsAvailability != null)
            {
                for (int i = 0; i < m_ColorsAvailability.Length; ++i)
                {
                    m_ColorsAvailability[i] = true;
                }
            }
            m_Contextes.Clear();
            m_Server = false;
            m_LocalUser = null;
            m_ServerUser = null;
            m_SingleDevice = false;
            m_Solo = true;
            m_FsmToUserContext.Clear();
            m_IdToUserContext.Clear();
            m_LocalHumanPlayerCount = 0;

            m_MessagesToSendToAll.Clear();
            m_MessagesToSendToServer.Clear();
            m_WaitingForMsg = null;

            m_WaitingForUsers = false;

            m_AiIdFinder = c_AiIdStart;
            m_SequenceId = 0;
            m_SequenceInitialized = false;

            if (m_ContextFsm != null)
            {
                m_ContextFsm.Shutdown();
            }
            m_ContextFsm = null;

            m_AuthorizeDefaultUsers = false;
        }
        /// <summary>
        /// Removes one context from the list and the id map and shuts it down; its FSM mapping is
        /// dropped separately through UnlinkFsm. An unknown context is only logged.
        /// </summary>
        internal void UnregisterUserContext(UserContext uc)
        {
            if (m_Contextes.Contains(uc))
            {
                m_Contextes.Remove(uc);
                m_IdToUserContext.Remove(uc.Id);
                uc.Shutdown();
            }
            else
            {
                XKLog.Log("Error", "UnregisterUserContext does not know the given UserContext");
            }
        }
        internal void UnlinkFsm(FSM fsm)
        {
            if (m_FsmToUserContext.Contains(fsm))
            {
                m_FsmToUserContext.Remove(fsm);
            }
            else
            {
                XKLog.Log("Warning", "UnlinkFsm - No context is registered with fsm: " + fsm.Name);
            }
        }


        /// <summary>
        /// Stamps, logs, queues and, when messages are not retained, flushes one message. Example:
        /// on the server with m_SequenceId at 255, a ServerToClient message gets 255 and the
        /// counter wraps to 0.
        /// </summary>
        internal void SendMessage(MessageBase msg)
        {
            if (m_Server && msg.NetDirection == ENetDirection.ServerToClient)
            {
                msg.SequenceId = m_SequenceId++;
            }

            // Serialized once; the same list is queued, dumped for logging and measured for stats.
            ArrayList arrayData = msg.ToObjectList();
            if (XKLog.IsLogTypeEnabled(c_NetTag))
            {
                string msgClassName = UnityEngineExtensions.ClassNameClean(msg.GetType().ToString());
                XKLog.Log(c_NetTag, "SendMessage: " + msgClassName + " - " + CollectionSerializer.ToJson(arrayData));
            }

            // Any direction other than these four is logged and the message is dropped.
            switch (msg.NetDirection)
            {
                case ENetDirection.ClientToServer:
                case ENetDirection.Stored:
                    m_MessagesToSendToServer.Add(arrayData);
                    break;
                case ENetDirection.ServerToClient:
                case ENetDirection.NotStored:
                    m_MessagesToSendToAll.Add(arrayData);
                    break;
                default:
                    {
                        XKLog.Log("Error", "Unhandled NetDirection: " + msg.NetDirection);
                        break;
                    }
            }

            if (!m_RetainMessages)
            {
                FlushData();
            }

            // Size comes from the binary form of the list, which is still held here after a flush
            // has emptied the queue.
            if (m_MessageStatsHandler != null)
            {
                int messageSize = TypedBinarySerializer.ToBinary(arrayData).Count;
                m_MessageStatsHandler.AddMessageEntry(msg, messageSize, true);
            }
        }
        /// <summary>
        /// Rebuilds a message from one serialized list and offers it to the context FSM; with no
        /// context FSM the data is dropped without a log.
        /// </summary>
        internal void OnMessage(ArrayList data, INetworkable from)
        {
            if (m_ContextFsm != null)
            {
                bool messageHandled = false;
                UserContext ucFrom = (UserContext)from;
                MessageBase fullMsg = RecreateMessage(data);

                if (fullMsg != null)
                {
                    // A failed checksum ends the session: disconnect, clear contexts and raise a
                    // checksum connection error.
                    if (!fullMsg.SumChecked)
                    {
                        XKLog.Log("Error", "Checksum failed on message: " + fullMsg.GetType().ToString());
                        Disconnect();
                        NetworkManager.SpawnError(EDisconnectionReason.ConnectionFailed_Checksum);
                        return;
                    }

                    // Order is checked only on clients, for messages with a sequence id that come
                    // from a server or have no sender. Example: with 41 last accepted, 42 passes,
                    // while 44 disconnects with a sync error unless the message asks for a
                    // sequence reset. The first such message, or a reset, just sets the counter.
                    if (!m_Server && (from == null || from.IsServer) && fullMsg.SequenceIdSet)
                    {
                        byte rSequenceId = fullMsg.SequenceId;
                        if (m_SequenceInitialized && !fullMsg.ResetSequenceId && (byte)(m_SequenceId + 1) != rSequenceId)
                        {
                            XKLog.Log("Error", string.Format("Sequence received: {0} awaited: {1} message: {2}\nThis error might be due to a null ref", rSequenceId.ToString(), (m_SequenceId + 1).ToString(), fullMsg.GetType().ToString()));
                            Disconnect();
                            NetworkManager.SpawnError(EDisconnectionReason.ConnectionFailed_SyncError);
                            return;
                        }
                        m_SequenceId = rSequenceId;
                        m_SequenceInitialized = true;
                    }

                    if (m_MessageStatsHandler != null)
                    {
                        int messageSize = data == null ? 0 : TypedBinarySerializer.ToBinary(data).Count;
                        m_MessageStatsHandler.AddMessageEntry(fullMsg, messageSize, false);
                    }

                    // Every state on the stack gets the message, even after one has handled it,
                    // and the results are OR-ed. The FSM is rechecked on each pass because
                    // ClearContextes and Shutdown set it to null.
                    for (int i = 0; m_ContextFsm != null && i < m_ContextFsm.StateStack.Count; ++i)
                    {
                        ContextBaseState state = (ContextBaseState)m_ContextFsm.StateStack[i].State;
                        if (state != null)
                        {
                            messageHandled |= state.OnNetMessage(fullMsg, ucFrom);
                        }
                    }
                }

                // A message that no state handled, or one that could not be rebuilt, is logged
                // together with the FSM stack.
                if (!messageHandled)
                {
                    string datasLogString = data == null ? "null" : CollectionSerializer.ToJson(data);
                    XKLog.Log("Error", string.Format("Unhandled message: {0} - message: {1}", datasLogString, fullMsg));
                    if (m_ContextFsm != null)
                    {
                        m_ContextFsm.LogStack();
                    }
                }
            }
        }
        /// <summary>
        /// Marks a color index free again; out-of-range indexes, and any index before the color
        /// table exists, are ignored.
        /// </summary>
        internal void ReturnColor(int colorIdx)
        {
            if (m_ColorsAvailability != null && colorIdx >= 0 && colorIdx < m_ColorsAvailability.Length)
            {
                m_ColorsAvailability[colorIdx] = true;
            }
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// Server-bound messages go through the network unless all users share one device.
        /// Broadcast messages also stay local when the current controller is asynchronous.
        /// </summary>
        private void FlushData()
        {
            FlushData(m_MessagesToSendToServer, ERPCMode.Server, !m_SingleDevice);
            FlushData(m_MessagesToSendToAll, ERPCMode.All, !m_SingleDevice && !Singleton<NetworkManager>.Instance.IsCurrentCtrlAsync);
        }
        /// <summary>
        /// An empty queue sends nothing. Otherwise the queue becomes one NetData, sent through a
        /// valid current controller or serialized and fed to the local user's ReceiveData with that
        /// user as sender, which loops it into OnMessage.
        /// </summary>
        private void FlushData(ArrayList messagesToSend, ERPCMode rpcMode, bool throughNetwork)
        {
            if (messagesToSend.Count > 0)
            {
                NetData netData = FillNetData(ref messagesToSend, rpcMode);

                if (throughNetwork)
                {
                    NetworkControllerBase nct = Singleton<NetworkManager>.Instance.CurrentNetworkController;
                    if (UnityEngineExtensions.IsValid(nct, "CurrentNetworkController"))
                    {
                        nct.SendNetData(netData);
                    }
                }
                else
                {
                    ((INetworkable)m_LocalUser).ReceiveData(netData.Reference, netData.Serialize(), m_LocalUser);
                }
            }
        }
        /// <summary>
        /// Tags the NetData with UserContext.s_GameReference, the only reference ReceiveData
        /// accepts, pushes the queued entries in order and empties the queue.
        /// </summary>
        private NetData FillNetData(ref ArrayList messagesToSend, ERPCMode rpcMode)
        {
            NetData netData = new NetData(UserContext.s_GameReference, rpcMode, NetData.ESendType.Immediate);
            for (int i = 0; i < messagesToSend.Count; ++i)
            {
                netData.PushData(messagesToSend[i]);
            }
            messagesToSend.Clear();
            return netData;
        }
        private MessageBase RecreateMessage(ArrayList vals)
        {
            return JalbeVio.Context.Message.MessageBuilder.RecreateMessage(vals);
        }
        /// <summary>
        /// Fires OnReadyUsers only while a wait for users is open and everyone is ready.
        /// </summary>
        private void UpdateContext()
        {
            for (int i = 0; i < m_Contextes.Count; ++i)
            {
                m_Contextes[i].Update();
            }
            if (m_ContextFsm != null)
            {
                m_ContextFsm.Update();
            }

            if (m_WaitingForUsers && UsersAreReady())
            {
                OnReadyUsers();
            }
        }
        /// <summary>
        /// Asynchronous controllers wait only on the local user. Otherwise every context must be
        /// ready: fake contexts are marked ready as they are met, and the first real context that
        /// is not ready ends the check. Example: contexts [ready, fake, not ready] mark the fake
        /// one ready and return false.
        /// </summary>
        private bool UsersAreReady()
        {
            if (Singleton<NetworkManager>.Instance.IsCurrentCtrlAsync)
            {
                return m_LocalUser.Ready;
            }
            else
            {
                for (int i = 0; i < m_Contextes.Count; ++i)
                {
                    if (!m_Contextes[i].Ready)
                    {
                        if (m_Contextes[i].Fake)
                        {
                            m_Contextes[i].Ready = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Clears readiness before sending so the next wait starts from scratch, then sends the
        /// held message from the local user without server validation.
        /// </summary>
        private void OnReadyUsers()
        {
            ResetReadiness();
            if (m_WaitingForMsg != null)
            {
                m_LocalUser.SendMessage(m_WaitingForMsg, false);
                m_WaitingForMsg = null;
            }
        }
        private void ResetReadiness()
        {
            for (int i = 0; i < m_Contextes.Count; ++i)
            {
                m_Contextes[i].Ready = false;
            }
            m_WaitingForUsers = false;
        }
        #endregion
    }
}
