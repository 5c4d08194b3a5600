/*
 * Detects players that stop sending network traffic and tracks players that pause the application.
 * Each received message stamps its sender's time in m_TimeOutDetector: clients stamp only the
 * server, and the server stamps every client. While all players are ready, Update checks every
 * half timeout period for stamps older than NetworkManager.s_TimeOutValue. Timed-out and paused
 * players share m_AllTimeoutPlayers, the server relays each change in a "TimeOut" message, and a
 * later message from a player clears its timeout. ProcessTimeOut hands the list to
 * NetworkController handlers, or disconnects when none are registered.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace JalbeVio.Net
{
    public class TimeOutSubNetController : SubNetControllerBase
    {
        public enum ETimeOutMessageType
        {
           Pause,
           Timeout, 
        }

        public override void Initialize()
        {
            base.Initialize();
            // Checks run at half the timeout value. With s_TimeOutValue 10 a check happens every 5
            // seconds, so a silent player is flagged between 10 and 15 seconds after its last
            // message.
            m_TimeOutCheckInterval = NetworkManager.s_TimeOutValue * 0.5f;
        }

        public override void Update()
        {
            base.Update();
            if (m_DetectTimeOut)
            {
                DetectTimeOut();
            }
        }

        #region Event Callback
        internal override void OnReceiveExistingPlayer(INetworkable player)
        {
            base.OnReceiveExistingPlayer(player);
            // Both existing and new players join the connected list and get a first stamp.
            AddPlayer(player);
        }

        internal override void OnReceiveNewPlayer(INetworkable player)
        {
            base.OnReceiveNewPlayer(player);
            AddPlayer(player);
        }
        
        internal override void OnPlayerLeave(INetworkable player)
        {
            base.OnPlayerLeave(player);
            // The player is dropped from every list. If it was timed out, the handler gets the
            // shortened list.
            m_TimeOutDetector.Remove(player);
            m_ConnectedPlayers.Remove(player);
            m_DisconnectedPlayers.Remove(player);
            m_PausedPlayers.Remove(player);
            if (m_AllTimeoutPlayers.Remove(player) && NetworkController.ProcessTimeOut != null)
            {
                NetworkController.ProcessTimeOut(m_AllTimeoutPlayers);
            }
        }

        internal override void OnAllPlayersAreReady(bool b)
        {
            base.OnAllPlayersAreReady(b);
            m_DetectTimeOut = b;
            // Clearing the stamps means a player is not checked again until its next message
            // stamps it.
            m_TimeOutDetector.Clear();
        }
        #endregion

        public void ClearTimeOut()
        {
            m_TimeOutDetector.Clear();
            m_ConnectedPlayers.Clear();
            m_DisconnectedPlayers.Clear();
            m_PausedPlayers.Clear();
            m_AllTimeoutPlayers.Clear();
        }

        public void OnApplicationPause(bool b)
        {
            // Pause message layout is the type, then the pause flag as a byte, sent to all
            // players.
            NetData data = new NetData("TimeOut", ERPCMode.All, NetData.ESendType.Immediate);
            data.PushData(ETimeOutMessageType.Pause);
            data.PushData(b.ToByte());
            m_NetworkControllerBase.SendNetData(data);
        }

        // called all the time on client and server
        public void OnReceiveMessage(INetworkable from)
        {
            // A client stamps only messages from a remote server, and the server stamps only
            // messages from clients. Other cases, such as a client hearing another client, leave
            // no stamp.
            if (from.IsServer && !from.IsLocalPlayer)
            {
                FillTimeOutDetector(from);
            }
            else if(m_NetworkControllerBase.LocalPlayer != null)
            {
                if (m_NetworkControllerBase.LocalPlayer.IsServer && !from.IsServer)
                {
                    FillTimeOutDetector(from);
                }
            }
        }

        public void OnReceiveTimeOutMessage(string reference, byte[] buffer, INetworkable from)
        {
            ArrayList list;
            if (NetData.ExtractListFromMessage(reference, buffer, out list))
            {
                // Element 0 is the message type. A Pause carries its flag at 1; a Timeout carries
                // the player's guid at 1 and the flag at 2.
                ETimeOutMessageType type = (ETimeOutMessageType)list[0];
                switch (type)
                {
                    case ETimeOutMessageType.Pause:
                        // Pause notices from players that were never stamped are ignored.
                        if (m_TimeOutDetector.Contains(from))
                        {
                            if (((byte)list[1]).ToBool())
                            {
                                // player is pause
                                if (!m_PausedPlayers.Contains(from))
                                {
                                    m_PausedPlayers.Add(from);
                                    // Pausing counts as a timeout. The handler runs only when the
                                    // player was not already in the timeout list.
                                    if (AddTimeout(from))
                                    {
                                        // all other client
                                        ProcessTimeOut(true);
                                    }
                                }
                            }
                            else
                            {
                                // Resuming clears the timeout only if the player is not also
                                // marked disconnected, so a silent player stays timed out until it
                                // sends again.
                                if (m_PausedPlayers.Remove(from) && !m_DisconnectedPlayers.Contains(from))
                                {
                                    RemoveTimeout(from);
                                }
                            }
                        }
                        break;
                    case ETimeOutMessageType.Timeout:
                        {
                            string guid = (string)list[1];
                            byte isTimout = (byte)list[2];
                            // The guid sent by the server is mapped back to the player object on
                            // this side.
                            INetworkable player = (INetworkable)m_NetworkController.GuidToINetworkable[guid];
                            if (isTimout.ToBool())
                            {
                                if (AddTimeout(player))
                                {
                                    ProcessTimeOut(true);
                                }
                            }
                            else
                            {
                                RemoveTimeout(player);
                            }
                        }
                        break;
                }
            }
        }

        private void SendTimeoutToOthers(INetworkable player, bool timeout)
        {
            // Sent to the other players only. The layout is the type, the guid string and the flag
            // byte.
            NetData data = new NetData("TimeOut", ERPCMode.Others, NetData.ESendType.Immediate);
            data.PushData(ETimeOutMessageType.Timeout);
            data.PushData(m_NetworkController.INetworkableToGuid[player].ToString());
            data.PushData(timeout.ToByte());
            m_NetworkControllerBase.SendNetData(data);
        }

        private void FillTimeOutDetector(INetworkable player)
        {
            // Every message refreshes the stamp. A player flagged as disconnected is recovered
            // here unless paused, and only the server relays the recovery.
            m_TimeOutDetector[player] = GetCurrentTime();
            if (m_DisconnectedPlayers.Remove(player))
            {
                if (!m_PausedPlayers.Contains(player))
                {
                    RemoveTimeout(player);
                    // Server send to everyone that player is not timeout anymore
                    if (m_NetworkController.LocalPlayer.IsServer)
                    {
                        SendTimeoutToOthers(player, false);
                    }
                }
            }
        }

        private bool AddTimeout(INetworkable player)
        {
            // Returns true only on the first add, so each player raises PlayerTimeOut(true) once
            // per timeout.
            if (!m_AllTimeoutPlayers.Contains(player))
            {
                m_AllTimeoutPlayers.Add(player);
                if (NetworkController.PlayerTimeOut != null)
                {
                    NetworkController.PlayerTimeOut(player, true);
                }
                return true;
            }
            return false;
        }

        private void RemoveTimeout(INetworkable player)
        {
            // Handlers run only if the player was in the list. ProcessTimeOut gets the remaining
            // list, which may be empty.
            if (m_AllTimeoutPlayers.Remove(player))
            {
                if (NetworkController.PlayerTimeOut != null)
                {
                    NetworkController.PlayerTimeOut(player, false);
                }
                if (NetworkController.ProcessTimeOut != null)
                {
                    NetworkController.ProcessTimeOut(m_AllTimeoutPlayers);
                }
            }
         }

        private void DetectTimeOut()
        {
            if( m_NetworkController == null)
            {
                return;
            }
            float now = GetCurrentTime();
            // Example: with an interval of 5 and the last check at 20.0, a time of 23.0 returns
            // early, while 25.0 runs the check.
            if (now - m_LastTimeOutCheck < m_TimeOutCheckInterval)
            {
                return;
            }
            m_LastTimeOutCheck = now;
            bool newDisconnectedPlayer = false;
            for (int cpt = 0; cpt < m_ConnectedPlayers.Count; cpt++)
            {
                // Players without a stamp are skipped, for example after OnAllPlayersAreReady
                // cleared the table.
                if (m_TimeOutDetector.Contains(m_ConnectedPlayers[cpt]))
                {
                    float connectedTime = (float)m_TimeOutDetector[m_ConnectedPlayers[cpt]];
                    // With s_TimeOutValue 10 and a last stamp at 3.0, a check at 13.5 gives 10.5 >
                    // 10 and flags the player.
                    if (now - connectedTime > NetworkManager.s_TimeOutValue)
                    {
                        // not yet disconnected
                        INetworkable player = m_ConnectedPlayers[cpt];
                        // A paused player is already in the timeout list, so AddTimeout fails and
                        // the player is not marked disconnected here.
                        if (!m_DisconnectedPlayers.Contains(player) && AddTimeout(player))
                        {
                            newDisconnectedPlayer = true;
                            m_DisconnectedPlayers.Add(player);
                            // Server send to everyone that player is timeout
                            if (m_NetworkController.LocalPlayer.IsServer)
                            {
                                SendTimeoutToOthers(player, true);
                            }
                        }
                    }
                }
            }

            // Runs after every check, even with no new player; that only has an effect in the
            // disconnect branch.
            ProcessTimeOut(newDisconnectedPlayer);
        }

        private void ProcessTimeOut(bool newDisconnectedPlayer)
        {
            // With a ProcessTimeOut handler, it is called only when a player was newly added. With
            // neither handler, the players are disconnected. A PlayerTimeOut handler alone
            // prevents the disconnect.
            if (m_AllTimeoutPlayers.Count > 0)
            {
                if (NetworkController.ProcessTimeOut != null)
                {
                    if (newDisconnectedPlayer)
                    {
                        NetworkController.ProcessTimeOut(m_AllTimeoutPlayers);
                    }
                }
                else if(NetworkController.PlayerTimeOut == null)
                {
                    DisconnectPlayers(m_AllTimeoutPlayers);
                }
            }
        }

        private void DisconnectPlayers(List<INetworkable> players)
        {
            // kick or disconnect server
            if (m_NetworkController.LocalPlayer.IsServer)
            {
                // The server kicks every listed player with reason TimeOut and drops its stamp,
                // then raises one LobbyMemberLeft error.
                for (int cpt = 0; cpt < players.Count; ++cpt)
                {
                    INetworkable playerInfo = players[cpt];
                    XKLog.Log("Error", "Client TimeOut detected - playerName: " + playerInfo.PlayerDatas.Name);
                    m_NetworkController.DisconnectPlayer(playerInfo, EDisconnectionReason.TimeOut);
                    m_TimeOutDetector.Remove(playerInfo);
                }
                NetworkManager.SpawnError(EDisconnectionReason.LobbyMemberLeft);
            }
            else
            {
                // A client acts only when the server is among the timed-out players, and then
                // disconnects itself.
                INetworkable server = players.Find(p => p.IsServer);
                if (server != null)
                {
                    XKLog.Log("Error", "Server TimeOut detected - playerName: " + server.PlayerDatas.Name);
                    m_NetworkController.Disconnect();
                    NetworkManager.SpawnError(EDisconnectionReason.TimeOut);
                }
            }
        }

        /// <summary>
        /// Time.time gives game-time seconds since startup, the unit of all stamps and intervals
        /// here.
        /// </summary>
        private float GetCurrentTime()
        {
            // can't use Environment.TickCount: number of milliseconds that have elapsed since the system was started
            return Time.time;
        }

        private void AddPlayer(INetworkable player)
        {
            if (!m_ConnectedPlayers.Contains(player))
            {
                // The first stamp goes through the same role filter, so on a client only the
                // server gets one.
                m_ConnectedPlayers.Add(player);
                // fill time out at first connection
                OnReceiveMessage(player);
            }
        }

        private List<INetworkable> m_ConnectedPlayers = new List<INetworkable>();
        private List<INetworkable> m_DisconnectedPlayers = new List<INetworkable>();
        private List<INetworkable> m_PausedPlayers = new List<INetworkable>();
        private List<INetworkable> m_AllTimeoutPlayers = new List<INetworkable>();
        /// <summary>
        /// Maps each player to the float time of its last stamped message.
        /// </summary>
        private Hashtable m_TimeOutDetector = new Hashtable();
        /// <summary>
        /// Replaced by half of s_TimeOutValue in Initialize.
        /// </summary>
        private float m_TimeOutCheckInterval = 5.0f;
        private bool m_DetectTimeOut = false;
        private float m_LastTimeOutCheck;
    }
};
