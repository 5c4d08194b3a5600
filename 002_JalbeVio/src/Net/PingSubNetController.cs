/*
 * Measures round-trip ping from the server to each client and shares the result with every peer.
 * On the server, a timer sends each valid client an AskPing carrying the server's own timestamp
 * and frame number. The client echoes these back as a Receipt. The server subtracts the echoed
 * timestamp from the current time and broadcasts the result with the client's index in Guids.
 * Every peer stores the value in that player's PlayerData. The server keeps re-asking until the
 * player has a full set of samples, then publishes the average across all players. Nothing runs
 * until OnAllPlayersAreReady(true).
 */
using System;
using System.Net.Sockets;
using System.Collections;
using UnityEngine;

namespace JalbeVio.Net
{
    public class PingSubNetController : SubNetControllerBase
    {
        private enum EPingMessage
        {
            AskPing  = 0,
            Receipt  = 1,
            SendPingToAll = 2
        }

        private bool m_UpdatingPing;
        /// <summary>
        /// Origin for the float millisecond timestamps. The server both sends and reads these, so
        /// only differences against its own clock matter.
        /// </summary>
        private DateTime m_BasePingTime = DateTime.Now;
        /// <summary>
        /// Countdown in seconds until the next ping round.
        /// </summary>
        private float m_TimeBeforSendPing;
        /// <summary>
        /// Counts Update calls. It travels with each ping and is echoed back unchanged.
        /// </summary>
        private uint m_CurrentFrame;

        public override void Update()
        {
            base.Update();

            m_CurrentFrame++;
            UpdatePing(false);
        }

        internal override void OnAllPlayersAreReady(bool b)
        {
            base.OnAllPlayersAreReady(b);
            // Passing false stops both sending and handling pings until the next true.
            m_UpdatingPing = b;
            if (m_UpdatingPing)
                UpdatePing(true);
        }

        public void OnPingMessage(string reference, byte[] buffer, INetworkable from)
        {
            // Ping traffic is dropped while there is no local player or pinging is off.
            if (m_NetworkControllerBase.LocalPlayer == null)
                return;

            if(!m_UpdatingPing)
                return;

            ArrayList list;
            if (NetData.ExtractListFromMessage(reference, buffer, out list))
            {
                EPingMessage type = (EPingMessage)list[0];
                switch (type)
                {
                    case EPingMessage.AskPing:
                        OnServerAskPing((float)list[1], (uint)list[2], from);
                        break;

                    case EPingMessage.Receipt:
                        OnPingReceipt((float)list[1], (uint)list[2], from);
                        break;

                    case EPingMessage.SendPingToAll:
                        OnClientReceivePing((int)list[1], from, (int)list[2]);
                        break;
                }
            }
            else
                XKLog.Log("Error", "OnPingMessage failed to NetData.ExtractListFromMessage");
        }

        private void UpdatePing(bool force)
        {
            if(m_NetworkControllerBase.LocalPlayer == null || !m_NetworkControllerBase.LocalPlayer.IsServer)
                return;

            // A negative refresh period turns periodic pinging off entirely.
            if (NetworkController.PlayerDatasRefreshPeriod < 0)
                return;
            
            // A forced update restarts the timer at a full period and pings right away.
            if (force)
            {
                m_TimeBeforSendPing = NetworkController.PlayerDatasRefreshPeriod;
                AskPingUpdate();
            }
            else if (m_UpdatingPing)
            {
                m_TimeBeforSendPing -= UnityEngine.Time.deltaTime;
                if (m_TimeBeforSendPing < 0)
                {
                    // Adding the period instead of resetting keeps the overshoot. For example,
                    // with a period of 2 and a timer at -0.1, the next round fires in 1.9 seconds.
                    m_TimeBeforSendPing += NetworkController.PlayerDatasRefreshPeriod;
                    AskPingUpdate();
                }
            }
        }

        private void AskPingUpdate()
        {
            for (int i = 0; i < m_NetworkController.Guids.Count; i++)
            {
                INetworkable aliveClient = (INetworkable)m_NetworkController.GuidToINetworkable[m_NetworkController.Guids[i]];
                if (aliveClient.IsValid())
                {
                    // The timestamp is taken per client, so each one measures from its own send
                    // time.
                    float currentMilliSecond = (float)DateTime.Now.TotalMilliseconds(m_BasePingTime);

                    NetData data = new NetData("Ping", ERPCMode.All, NetData.ESendType.Immediate, aliveClient);
                    data.PushData(EPingMessage.AskPing);
                    data.PushData(currentMilliSecond);
                    data.PushData(m_CurrentFrame);
                    m_NetworkControllerBase.SendNetData(data);
                }
            }
        }

        private void OnServerAskPing(float date, uint frame, INetworkable from)
        {
            // Only requests from the server are answered. The echo repeats the server's timestamp
            // and frame unchanged.
            if (from.IsServer)
            {
                NetData data = new NetData("Ping", ERPCMode.Server);
                data.PushData(EPingMessage.Receipt);
                data.PushData(date);
                data.PushData(frame);
                m_NetworkControllerBase.SendNetData(data);
            }
        }

        private void OnPingReceipt(float date, uint frame, INetworkable from)
        {
            if (m_NetworkControllerBase.LocalPlayer.IsServer)
            {
                // The index into Guids is what the broadcast uses to identify the player.
                // Receivers resolve it against their own Guids list.
                int clientIndex = m_NetworkControllerBase.GetIdxInGuidsOf(from);
                if (clientIndex >= 0)
                {
                    // Round trip measured on the server's clock. For example, sent at 1000 ms and
                    // received back at 1046 ms gives a ping of 46.
                    int ping = (int)(((float)DateTime.Now.TotalMilliseconds(m_BasePingTime)) - date);

                    NetData data = new NetData("Ping");
                    data.PushData(EPingMessage.SendPingToAll);
                    data.PushData(ping); //result of sender - server
                    data.PushData(clientIndex); //index of the sender
                    m_NetworkControllerBase.SendNetData(data);
                }
                else
                {
                    string playerInfo = "";
                    if (from != null && (object)from.PlayerDatas != null)
                        playerInfo = from.PlayerDatas.Name + "/" + from.PlayerDatas.GUID;
                    XKLog.Log("Error", "INetworkable not found " + playerInfo);
                }
            }
        }

        private void OnClientReceivePing(int ping, INetworkable from, int clientIndex)
        {
            // Indices outside this peer's Guids list are ignored.
            if (clientIndex < 0)
                return;

            ArrayList guids = m_NetworkControllerBase.Guids;
            if(guids.Count <= clientIndex)
                return;

            INetworkable dest = m_NetworkControllerBase.ConvertFromGuidToINetworkable(guids[clientIndex], "OnClientReceivePing");
            // Stores the sample in that player's data on every peer, including the server.
            dest.PlayerDatas.SetPing(ping);

            if (m_NetworkControllerBase.LocalPlayer.IsServer)
            {
                // Until that player holds three samples, the server starts another round for all
                // clients right away instead of waiting for the timer.
                if(!dest.PlayerDatas.ReachLastPingCount)
                    AskPingUpdate();
                else
                {
                    // Averages the smoothed ping of each resolved player using integer division.
                    // For example, 30, 50 and 61 give 141 / 3 = 47.
                    int averagePing = 0;
                    int clientCount = 0;
                    for (int i = 0; i < guids.Count; i++)
                    {
                        INetworkable player = m_NetworkControllerBase.ConvertFromGuidToINetworkable(guids[i], "OnClientReceivePing");
                        if (player != null)
                        {
                            averagePing += player.PlayerDatas.PingAsMilliseconds;
                            ++clientCount;
                        }
                    }
                    if (clientCount > 0)
                        ((NetworkController)m_NetworkControllerBase).UpdateAveragePing(averagePing / clientCount);
                }
            }
        }
    }
}
