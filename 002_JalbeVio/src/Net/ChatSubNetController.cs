/*
 * Keeps a chat room in sync over the network. Outgoing text is trimmed and escaped, then broadcast
 * as a "Chat" message; incoming messages are decoded and added to the local ChatRoom. When a
 * client joins or resets, it asks the server for recent history. The server replies with up to
 * LastMessagesCount past messages, then an end marker that marks the client's room ready. A server
 * marks its own room ready at once. Initialize must run before Reset or any send or receive,
 * because those use the ChatRoom it creates.
 */
using System;
using System.Collections;
using JalbeVio.Data;
using JalbeVio.Net.Chat;
using JalbeVio.Net.Gui;

namespace JalbeVio.Net
{
    /// <summary>
    /// Sub Net controller that manages the chat room.
    /// </summary>
    public class ChatSubNetController : SubNetControllerBase
    {
        /// <summary>
        /// Number of past messages the server replays to a client that asks for history.
        /// </summary>
        private const int c_DefaultLastMessagesCount = 5;
        private ChatRoom m_Chat;
        private int m_LastMessagesCount;
        /// <summary>
        /// No setter is shown, so outgoing text always goes through the caret escaping in
        /// ManageSpecialCharsAndEmotes.
        /// </summary>
        private bool m_ReplaceTk2dSpecialChar = true;

        #region Methods
        public ChatSubNetController()
        {
            m_LastMessagesCount = c_DefaultLastMessagesCount;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The room is recreated on every Initialize, so any earlier history is dropped.
            m_Chat = new ChatRoom();
            m_Chat.Initialize();
        }

        protected internal override void CreateDefaultRenderer()
        {
            base.CreateDefaultRenderer();

            // The GUI component gets a back-reference to this controller. The renderer is assigned
            // to the field directly, so the Renderer setter does not run: no old renderer is shut
            // down and Initialize is not called.
            UnityEngine.GameObject go = new UnityEngine.GameObject("ChatRoom");
            ChatRoomGuiUnity room = go.AddComponent<ChatRoomGuiUnity>();
            room.Controller = this;
            m_Renderer = new ChatSubNetRenderer(go);
        }

        public override void Reset()
        {
            base.Reset();
            m_Chat.Reset();

            // History is requested again after the room is cleared, so a client rebuilds its
            // backlog and a server becomes ready again.
            CheckPreviousMessages();
        }

        public override void Shutdown()
        {
            base.Shutdown();
            m_Chat.Shutdown();
            m_Chat = null;
        }

        public void SendChatMessage(string message, int channel)
        {
            SendChatMessage(message, channel, EChatMessageType.Message);
        }

        public void SendChatMessage(string message, int channel, EChatMessageType messageType)
        {
            // The three history types belong to the request, reply and end handshake and carry a
            // different payload layout, so callers may not send them.
            if (messageType == EChatMessageType.PreviousMessageRequest || messageType == EChatMessageType.PreviousMessageResponse || messageType == EChatMessageType.PreviousMessageEnd)
            {
                XKLog.Log("Error", "The message type in argument is invalid " + messageType);
                return;
            }

            message = CleanMessage(message);

            // The text is pushed as StringUtf16. ReceiveChatMessage reads it back as a StringUtf16
            // at index 1.
            StringUtf16 stMessage = message;
            NetData data = new NetData("Chat", ERPCMode.All, NetData.ESendType.Immediate);
            // The push order (type, text, channel) must match the indices 0, 1 and 2 that
            // ReceiveChatMessage reads.
            data.PushData(messageType);
            data.PushData(stMessage);
            data.PushData(channel);
            m_NetworkControllerBase.SendNetData(data);
        }

        internal void ReceiveChatMessage(string reference, byte[] buffer, INetworkable from)
        {
            ArrayList list;
            // If the payload cannot be extracted, the message is silently ignored.
            if (NetData.ExtractListFromMessage(reference, buffer, out list))
            {
                EChatMessageType type = (EChatMessageType)list[0];

                XKLog.Log(NetworkManager.Tag, "ReceiveChatMessage " + type.ToString());

                switch(type)
                {
                    case EChatMessageType.PreviousMessageRequest:
                        SendPreviousMessagesTo(from);
                        break;

                    case EChatMessageType.PreviousMessageResponse:
                    {
                        StringUtf16 message = (StringUtf16)list[1];
                        int channel = (int)list[2];
                        // History replies carry the original sender's name at index 3, because the
                        // sender of the reply itself is the server.
                        string senderName = (string)list[3];

                        INetworkable sender = null;
                        // Looks up a connected player whose name matches, so the message can be
                        // tied to a live INetworkable. The first match wins.
                        for (int i = 0; i < m_NetworkControllerBase.Guids.Count; i++)
                        {
                            object guidAsObject = m_NetworkControllerBase.Guids[i];
                            INetworkable player = (INetworkable)m_NetworkControllerBase.GuidToINetworkable[guidAsObject];
                            if (senderName.Equals(player.PlayerDatas.Name))
                            {
                                sender = player;
                                break;
                            }
                        }

                        ChatMessage chatMessage;
                        // If the original sender has left, the message keeps only the sender's
                        // name.
                        if (sender == null)
                        {
                            chatMessage = new ChatMessage(senderName, message.Value, channel);
                        }
                        else
                        {
                            chatMessage = new ChatMessage(sender, message.Value, channel);
                        }
                        // History is inserted instead of added, which keeps it separate from live
                        // messages that arrive through AddChatMessage.
                        m_Chat.InsertChatMessage(chatMessage);

                        break;
                    }

                    case EChatMessageType.PreviousMessageEnd:
                        // Sent by the server after the last history reply, even when there were
                        // none, so the client's room always becomes ready.
                        m_Chat.SetReady();
                        break;

                    case EChatMessageType.NotLocalizedMessage:
                    {
                        StringUtf16 message = (StringUtf16)list[1];
                        int channel = (int)list[2];
                        // The text is treated as a localization key and resolved on the receiving
                        // side.
                        m_Chat.AddChatMessage(new ChatMessage(from, Localization.GetLocalizedText((string)message), channel), false);
                        break;
                    }

                    case EChatMessageType.Message:
                    {
                        StringUtf16 message = (StringUtf16)list[1];
                        int channel = (int)list[2];
                        m_Chat.AddChatMessage(new ChatMessage(from, message.Value, channel), false);
                        break;
                    }
                }
            }
        }

        internal void CheckPreviousMessages()
        {
            INetworkable currentClient = m_NetworkControllerBase.LocalPlayer;
            // With no local player yet, nothing is requested and the room is not marked ready.
            if (currentClient != null)
            {
                // Clients ask the server for history. A server already holds the history, so it
                // marks its room ready at once.
                if (!currentClient.IsServer)
                {
                    NetData data = new NetData("Chat", ERPCMode.Server, NetData.ESendType.Immediate);
                    data.PushData(EChatMessageType.PreviousMessageRequest);
                    m_NetworkControllerBase.SendNetData(data);
                }
                else
                    m_Chat.SetReady();
            }
        }

        #endregion

        #region Private utils
        private string CleanMessage(string message)
        {
            message = message.Trim();

            message = ManageSpecialCharsAndEmotes(message);

            return message;
        }

        private string ManageSpecialCharsAndEmotes(string message)
        {
            // Doubles each "^^" pair. For example, "a^^b" becomes "a^^^^b", so a "^" sequence
            // typed by a user is not read as a sprite tag.
            if (m_ReplaceTk2dSpecialChar)
            {
                //TK2D sprites start a ^0, ^5... so we are going to mask these characters.
                message = message.Replace("^^", "^^^^");
            }


            return message;
        }

        private void SendPreviousMessagesTo(INetworkable client)
        {
            int messagesCount = m_LastMessagesCount;
            // When the count is 0, no history is sent, but the end marker still goes out below.
            if (m_LastMessagesCount != 0)
            {
                ChatMessage[] messages = m_Chat.GetPreviousMessages(messagesCount);

                for (int i = 0; i < messages.Length; i++)
                    SendPreviousMessageTo(messages[i], client);
            }
            // Sent only to the requesting client.
            NetData data = new NetData("Chat", ERPCMode.Others, NetData.ESendType.Immediate, client);
            data.PushData(EChatMessageType.PreviousMessageEnd);
            m_NetworkControllerBase.SendNetData(data);
        }

        private void SendPreviousMessageTo(ChatMessage message, INetworkable client)
        {
            StringUtf16 stMessage = message.Message;
            NetData data = new NetData("Chat", ERPCMode.Others, NetData.ESendType.Immediate, client);
            data.PushData(EChatMessageType.PreviousMessageResponse);
            data.PushData(stMessage);
            data.PushData(message.Channel);
            // The sender's name is added last, at index 3, so the client can re-link the message
            // to a player.
            data.PushData(message.SenderName);
            m_NetworkControllerBase.SendNetData(data);
        }
        #endregion

        #region Public properties
        public ChatRoom Chat
        {
            get { return m_Chat; }
        }

        public int LastMessagesCount
        {
            get { return m_LastMessagesCount; }
        }

        public bool ReplaceTk2dSpecialChar
        {
            get { return m_ReplaceTk2dSpecialChar; }
        }
        #endregion


        /// <summary>
        /// These values travel on the wire as the first payload item, so both peers must agree on
        /// them.
        /// </summary>
        public enum EChatMessageType
        {
            Message = 0,
            NotLocalizedMessage = 1,
            PreviousMessageRequest = 2,
            PreviousMessageResponse = 3,
            PreviousMessageEnd = 4
        }
    }
}
