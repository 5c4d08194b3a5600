/*
 * Keeps one chat channel's id, display name, color and its messages in arrival order. The message
 * list only exists between Initialize and Shutdown, so Initialize must run before any add or read;
 * Reset empties the list and Shutdown drops it. AddChatMessage appends a message and
 * InsertChatMessage puts it in front, both through one private helper that refuses a message
 * already in the list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JalbeVio.Net.Chat
{
    public class Channel : XKObject
    {

        #region Fields

        private readonly int m_Id;
        private string m_Name;
        private Color m_Color;
        private List<ChatMessage> m_ChatMessages;
        #endregion


        #region Constructor and Destructor

        public Channel(int id,string name, Color color)
        {
            m_Id = id;
            m_Name = name;
            m_Color = color;
        }
        #endregion
        #region XKObject Methods
        public override void Initialize()
        {
            base.Initialize();
            m_ChatMessages = new List<ChatMessage>();
        }

        public override void Reset()
        {
            base.Reset();
            m_ChatMessages.Clear();
        }

        public override void Shutdown()
        {
            base.Shutdown();
            m_ChatMessages.Clear();
            m_ChatMessages = null;
        }
        #endregion XKObject Methods
        #region Properties

        public string Name
        {
            get
            {
                return m_Name;
            }
        }
        public Color Col
        {
            get
            {
                return m_Color;
            }
        }
        #endregion
        #region Methods

        internal ChatMessage[] GetAllMessages()
        {
            return m_ChatMessages.ToArray();
        }

        /// <summary>
        /// Returns the newest messages first; a negative count, or one above the list size, means
        /// all of them. E.g. with messages m1..m5, a count of 2 gives [m5, m4], and -1 or 10 gives
        /// [m5, m4, m3, m2, m1].
        /// </summary>
        internal ChatMessage[] GetLastMessages(int messagesCount)
        {
            if (messagesCount < 0 || messagesCount > m_ChatMessages.Count)
            {
                messagesCount = m_ChatMessages.Count;
            }
            ChatMessage[] result = new ChatMessage[messagesCount];
            for(int i=0;i< messagesCount; i++)
            {
                result[i] = m_ChatMessages[m_ChatMessages.Count - i - 1];
            }
            return result;
        }

        internal void AddChatMessage(ChatMessage message)
        {
            AddChatMessage(message, m_ChatMessages.Count);
        }
        internal void InsertChatMessage(ChatMessage message)
        {
            AddChatMessage(message, 0);
        }

        private void AddChatMessage(ChatMessage message, int idx)
        {
            // Duplicates are found with List.Contains, so a message is stored at most once and a
            // second add only logs a warning.
            if (m_ChatMessages.Contains(message))
            {
                XKLog.Log("Warning", "ChatRoom :: Attempt to add twice the same chat message");
                return;
            }
            m_ChatMessages.Insert(idx, message);
        }
        #endregion Methods
    }

}
