/*
 * Represents one user in a session and acts as its network endpoint. Outgoing messages get the
 * sender id and a direction chosen from the sync or async network mode before ContextManager
 * queues them. Incoming NetData buffers are unpacked, and each message list is passed to
 * ContextManager.OnMessage. The context also holds the user's player data, game FSM, color and
 * readiness. OnLeave decides whether leaving tears down the whole session or only this user.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JalbeVio.Context;
using JalbeVio.Context.Message;
using JalbeVio.AdvancedFSM;
using JalbeVio.Net;
using JalbeVio.Data;
using JalbeVio.Context.Const;

namespace JalbeVio.Context
{
    [Serializable]
    public class UserContext : XKObject, INetworkable
    {
        #region Members
        /// <summary>
        /// NetData reference that ContextManager stamps on every flush and that ReceiveData
        /// requires.
        /// </summary>
        public static string s_GameReference = "GameRef";
        protected ContextManager m_ContextManager;

        [SerializeField]
        protected FSM m_GameFsm;
        [SerializeField]
        protected int m_Id;
        [SerializeField]
        protected bool m_Server;
        [SerializeField]
        protected bool m_Local = true;
        [SerializeField]
        protected bool m_GameFsmShared = true;

        [SerializeField]
        protected EPlayerType m_PlayerType;
        [SerializeField]
        protected int m_PlayerId;
        [SerializeField]
        protected EController m_Controller;
        [SerializeField]
        protected EDifficulty m_Difficulty = EDifficulty.Medium;
        [SerializeField]
        protected int m_DeviceSyncIdx;
        protected Hashtable m_DeviceSyncIdxToState = new Hashtable();

        [SerializeField]
        protected Color m_Color = Color.black;
        [SerializeField]
        protected bool m_Ended;
        [SerializeField]
        protected bool m_HasEntered;

        [SerializeField]
        protected PlayerData m_PlayerDatas;

        protected ContextTransform m_Transform;

        [SerializeField]
        protected int m_Victories;
        [SerializeField]
        protected int m_PlayedGames;

        [SerializeField]
        protected int m_ColorIdx;
        /// <summary>
        /// When set, Shutdown gives m_ColorIdx back to the manager's color table.
        /// </summary>
        [SerializeField]
        private bool m_ReturnColor;

        [SerializeField]
        private bool m_Ready;
        /// <summary>
        /// Fake contexts are marked ready automatically by ContextManager while it waits for users.
        /// </summary>
        [SerializeField]
        private bool m_Fake;
        /// <summary>
        /// Created only under an asynchronous controller; holds the Stored messages that
        /// ReceiveMessage does not execute.
        /// </summary>
        private List<MessageBase> m_PendingAsyncMessages;
        #endregion

        /// <summary>
        /// Caches the manager singleton; Shutdown sets it to null, after which SendMessage, OnLeave
        /// and ReceiveData do nothing.
        /// </summary>
        public UserContext()
        {
            Singleton<ContextManager>.GetInstance(out m_ContextManager);
        }

        #region XKObject
        /// <summary>
        /// Takes the id from valid player data and subscribes to its ping updates; the pending
        /// message list exists only when the current controller is asynchronous.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (UnityEngineExtensions.IsValid(m_PlayerDatas, "UserContext.PlayerDatas"))
            {
                m_Id = m_PlayerDatas.Id;
                m_PlayerDatas.PingUpdated += OnPingUpdated;
            }

            if (Singleton<NetworkManager>.Instance.IsCurrentCtrlAsync)
            {
                m_PendingAsyncMessages = new List<MessageBase>();
            }
        }
        /// <summary>
        /// Returns the color if this context owns it, then drops its references and unsubscribes so
        /// the player data no longer calls into this context.
        /// </summary>
        public override void Shutdown()
        {
            base.Shutdown();
            if (m_ReturnColor)
            {
                m_ContextManager.ReturnColor(m_ColorIdx);
            }

            m_ContextManager = null;
            m_GameFsm = null;
            if (m_PlayerDatas != null)
            {
                m_PlayerDatas.PingUpdated -= OnPingUpdated;
            }

            m_PendingAsyncMessages = null;
        }
        public override string ToString()
        {
            return string.Format("Id({0}), Server({1}), Local({2})", m_Id, m_Server, m_Local);
        }
        #endregion

        #region Properties
        public int Id
        {
            get { return m_Id; }
        }
        public FSM GameFsm
        {
            get { return m_GameFsm; }
        }
        internal bool Ready
        {
            get { return m_Ready; }
            set { m_Ready = value; }
        }
        internal bool Fake
        {
            get { return m_Fake; }
        }
        #endregion

        #region Functions
        /// <summary>
        /// The direction comes from the network mode and the flag: async gives Stored or NotStored,
        /// sync gives ClientToServer or ServerToClient. Through ContextManager's routing, a true
        /// flag sends to the server queue and false to the all queue. A null message is only
        /// logged.
        /// </summary>
        public void SendMessage(MessageBase message, bool needServerValidationOrStoring)
        {
            if (message == null)
            {
                XKLog.Log("Error", "UserContext.SendMessage: null message");
                return;
            }

            message.SenderId = Id;
            if (Singleton<NetworkManager>.Instance.IsCurrentCtrlAsync)
            {
                message.NetDirection = needServerValidationOrStoring ? ENetDirection.Stored : ENetDirection.NotStored;
            }
            else
            {
                message.NetDirection = needServerValidationOrStoring ? ENetDirection.ClientToServer : ENetDirection.ServerToClient;
            }

            if (m_ContextManager != null)
            {
                m_ContextManager.SendMessage(message);
            }
        }
        /// <summary>
        /// Stored messages are kept in the pending list without running; every other message
        /// executes at once.
        /// </summary>
        public virtual void ReceiveMessage(MessageBase message)
        {
            if (message.NetDirection == ENetDirection.Stored)
            {
                m_PendingAsyncMessages.Add(message);
                return;
            }

            message.Execute();
        }
        protected virtual void OnPingUpdated() { }
        /// <summary>
        /// Overridable clearing of a game FSM that is neither null nor over; its states are cleared
        /// in immediate mode.
        /// </summary>
        protected virtual void ClearFsm(FSM gameFsm)
        {
            if (gameFsm != null && !gameFsm.IsOver)
            {
                gameFsm.StateChangeMode = FSM.EMode.Immediate;
                gameFsm.ClearStates(false);
            }
        }
        private void ClearFsmInternal(FSM gameFsm)
        {
            if (gameFsm != null && !gameFsm.IsOver)
            {
                ClearFsm(gameFsm);
            }
        }
        #endregion

        #region Properties
        public bool IsLocalPlayer
        {
            get { return m_Local; }
        }
        public bool IsServer
        {
            get { return m_Server; }
        }
        public bool IsLocalServer
        {
            get { return m_Server && m_Local; }
        }
        public PlayerData PlayerDatas
        {
            get { return m_PlayerDatas; }
            set { m_PlayerDatas = value; }
        }
        #endregion

        #region Virtual Functions
        public virtual void OnEnter()
        {
            m_HasEntered = true;
        }
        public virtual void OnLeave()
        {
            if (m_ContextManager == null)
            {
                return;
            }

            // A local user, or the server under a synchronous controller, ends the whole session:
            // a shared game FSM is cleared once, otherwise every context's FSM is cleared, and
            // ClearContextes follows. Any other user removes only itself: its own unshared FSM is
            // unlinked and cleared, then it is unregistered and shut down.
            if (m_Local || (m_Server && !Singleton<NetworkManager>.Instance.IsCurrentCtrlAsync))  //local user destroys all
            {
                if (m_GameFsm != null)
                {
                    if (m_GameFsmShared)
                    {
                        ClearFsmInternal(m_GameFsm);
                        m_GameFsm = null;
                    }
                    else
                    {
                        for (int i = 0; i < m_ContextManager.Contextes.Count; ++i)
                        {
                            ClearFsmInternal(m_ContextManager.Contextes[i].GameFsm);
                        }
                    }
                }

                m_ContextManager.ClearContextes();
            }
            else
            {
                if (m_GameFsm != null && !m_GameFsmShared)
                {
                    m_ContextManager.UnlinkFsm(m_GameFsm);
                    ClearFsmInternal(m_GameFsm);
                }

                m_ContextManager.UnregisterUserContext(this);
            }
        }
        public virtual void OnError(string error)
        {

        }
        #endregion

        #region INetworkable Interface Members
        /// <summary>
        /// Sets the flags read by IsLocalPlayer, IsServer, IsLocalServer and OnLeave.
        /// </summary>
        void INetworkable.SetLocalServer(bool local, bool server)
        {
            m_Local = local;
            m_Server = server;
        }
        /// <summary>
        /// Buffers tagged with any reference other than s_GameReference are rejected. A buffer
        /// holds one list per message, and each list is passed to OnMessage along with the sender.
        /// </summary>
        void INetworkable.ReceiveData(string reference, byte[] buffer, INetworkable from)
        {
            if (m_ContextManager == null)
            {
                return;
            }

            if (reference != s_GameReference)
            {
                XKLog.Log("Error", "Unknow message reference: " + reference);
                return;
            }

            ArrayList list = null;
            bool extracted = NetData.ExtractListFromMessage(reference, buffer, out list);
            if (extracted)
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    // Rechecked for each message because handling one can shut this context down,
                    // which sets the manager to null.
                    if (m_ContextManager != null)
                    {
                        m_ContextManager.OnMessage((ArrayList)list[i], from);
                    }
                    else
                    {
                        XKLog.Log("Error", "UserContext.ReceiveData failed - ContextManager is null: " + reference + " - buffer: " + buffer);
                    }
                }
            }
            else
            {
                XKLog.Log("Error", "UserContext.ReceiveData failed to extract datas - reference: " + reference + " - buffer: " + buffer);
            }
        }
        #endregion
    }
}
