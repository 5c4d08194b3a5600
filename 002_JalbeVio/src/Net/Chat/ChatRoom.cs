/*
 * Groups chat messages into channels and tracks which messages the reader has not yet taken.
 * Channels live in a hashtable keyed by id, and a parallel id list keeps their creation order;
 * after Initialize or Reset the General channel (id -1) is always present and first. Each incoming
 * message goes to its channel and, unless it is marked read, into an unread queue that
 * ReadLastMessages drains. A ready flag, off until SetReady, makes the read side report nothing,
 * so history can be loaded first and shown afterwards.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace JalbeVio.Net.Chat
{
    public class ChatRoom : XKObject
    {
        #region Fields
        public const int c_GeneralChannelId = -1;
        private const string c_GeneralChannelName = "General";

        private Hashtable m_Channels;
        private List<int> m_ChannelsIds;
        private bool m_IsReady;
        private List<ChatMessage> m_UnreadMessages;
        #endregion

        #region Constructor and Destructor
        public ChatRoom()
        {

        }
        #endregion

        #region XKObject 
        public override void Initialize()
        {
            base.Initialize();
            m_Channels = new Hashtable();
            m_ChannelsIds = new List<int>();
            m_UnreadMessages = new List<ChatMessage>();
            m_IsReady = false;
            CreateChannel(c_GeneralChannelId, c_GeneralChannelName, Color.white);
        }

        public override void Reset()
        {
            base.Reset();
            // The color is read before ClearChannels so the recreated General channel keeps its
            // previous color.
            Color generalColor = GetChannelColor(c_GeneralChannelId);
            ClearChannels();
            CreateChannel(c_GeneralChannelId, c_GeneralChannelName, generalColor);
            m_UnreadMessages.Clear();
            m_IsReady = false;

        }

        public override void Shutdown()
        {
            base.Shutdown();
            ClearChannels();
            m_Channels = null;
            m_ChannelsIds = null;
            m_UnreadMessages.Clear();
            m_UnreadMessages = null;
        }
        #endregion XKObject
        #region Properties

        public ChatMessage[] GetAllMessages(int channelId)
        {
            // Returns null rather than an empty array until SetReady, and also for an unknown
            // channel, so callers must handle null.
            if (!m_IsReady)
            {
                return null;
            }
            Channel chan = GetChannel(channelId);
            if (chan)
            {
                return chan.GetAllMessages();
            }
            XKLog.Log("Error", "ChatRoom - Cannot get the messages of a channel that does not exist: " + channelId);
            return null;
        }

        /// <summary>
        /// Reads only the General channel, newest first, and ignores the ready flag.
        /// </summary>
        internal ChatMessage[] GetPreviousMessages(int messagesCount)
        {
            Channel chan = GetChannel(c_GeneralChannelId);
            if (chan != null)
            {
                return chan.GetLastMessages(messagesCount);
            }
            XKLog.Log("Error", "ChatRoom :: GetPreviousMessages - Cannot find the general channel!");
            return null;
        }

        public string GetChannelName(int channelId)
        {
            Channel chan = GetChannel(channelId);
            if (chan)
            {
                return chan.Name;
            }
            XKLog.Log("Error", "ChatRoom - Cannot get the name of a channel that does not exist: " + channelId);

            return "";
        }

        public Color GetChannelColor(int channelId)
        {
            Channel chan = GetChannel(channelId);
            if (chan)
            {
                return chan.Col;
            }
            XKLog.Log("Error", "ChatRoom - Cannot get the color of a channel that does not exist: " + channelId);

            return Color.white;
        }
        /// <summary>
        /// Returns the live list rather than a copy, in creation order.
        /// </summary>
        public List<int> ChannelsIds
        {
            get
            {
                return m_ChannelsIds;
            }
        }

        public int UnreadMessagesCount
        {
            get
            {
                // Before SetReady this reports 0 even if messages are queued, which also keeps
                // Dirty false.
                if (!m_IsReady)
                {
                    return 0;
                }
                return m_UnreadMessages.Count;
            }
        }

        public bool Dirty
        {
            get
            {
                return UnreadMessagesCount > 0;
            }
        }
        #endregion Properties


        #region Methods

        public void SetReady()
        {
            m_IsReady = true;
        }

        public void AddChatMessage(ChatMessage message, bool read)
        {
            // A message whose channel does not exist is dropped; GetChannel logs the error.
            Channel chan = GetChannel(message.Channel);
            if (chan != null)
            {
                chan.AddChatMessage(message);
                if (!read)
                {
                    m_UnreadMessages.Add(message);
                }
            }
        }

        internal void InsertChatMessage(ChatMessage message)
        {
            Channel chan = GetChannel(message.Channel);
            if (chan != null)
            {
                chan.InsertChatMessage(message);
                // Inserted messages always count as unread and go to the front of the queue,
                // matching their place at the front of the channel.
                m_UnreadMessages.Insert(0, message);
            }
        }

        public ChatMessage[] ReadLastMessages()
        {
            if (!m_IsReady)
            {
                // When not ready, returns an empty array and leaves the queue intact for a later
                // read.
                return new ChatMessage[] { };
            }
            var result = m_UnreadMessages.ToArray();
            m_UnreadMessages.Clear();
            return result;
        }

        public void CreateChannel(int id, string name, Color color)
        {
            // A repeated id is logged and ignored, so the first channel created with an id keeps
            // its name and color.
            if (m_Channels.Contains(id))
            {
                XKLog.Log("Error", "Cannot create a channel of given id since it already exists: " + id);
                return;
            }
            Channel chan = new Channel(id, name, color);
            // Initialized before it is stored, because a Channel's message list only exists after
            // Initialize.
            chan.Initialize();
            m_Channels.Add(id, chan);
            m_ChannelsIds.Add(id);
        }

        private Channel GetChannel(int id)
        {
            if (m_Channels.Contains(id))
            {
                return (Channel)m_Channels[id];
            }
            XKLog.Log("Error", "ChatRoom::GetChannel channel not found " + id);
            return null;
        }

        private void ClearChannels()
        {
            foreach (Channel chan in m_Channels.Values)
            {
                if ((XKObject)chan)
                {
                    chan.Shutdown();
                }
            }
            m_Channels.Clear();
            m_ChannelsIds.Clear();
        }
        #endregion Methods
    }

}
