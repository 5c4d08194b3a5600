/*
 * Holds one chat line: the sender's name, its text and the id of the channel it belongs to, all
 * fixed at construction and read through properties.
 */
using System;
using UnityEngine;

namespace JalbeVio.Net.Chat
{
    using Net;
    public class ChatMessage : XKObject
    {

        #region Fields 

        /// <summary>
        /// ToString formats sender and text as "sender: text"; e.g. "Host" and "hello" give "Host:
        /// hello".
        /// </summary>
        private static readonly string s_Format = "{0}: {1}";

        private INetworkable m_Sender;
        private string m_SenderName;
        private string m_Message;
        private int m_Channel;
        #endregion 


        #region Constructor and Destructor
        /// <summary>
        /// Takes the name from the sender's player data through the other constructor, so sender
        /// must not be null; the sender object is then kept as well.
        /// </summary>
        public ChatMessage(INetworkable sender, string message,int channel)
            :this(sender.PlayerDatas.Name, message,channel)
        {
            m_Sender = sender;
        }

        public ChatMessage(string senderName,string message, int channel)
        {
            m_SenderName = senderName;
            m_Message = message;
            m_Channel = channel;
        }
        #endregion
        #region Object Methods

        public override string ToString()
        {
            return string.Format(s_Format, m_SenderName, m_Message);
        }

        #endregion

        #region Properties
        public int Channel
        {
            get
            {
                return m_Channel;
            }
        }
        public string SenderName
        {
            get
            {
                return m_SenderName;
            }
        }

        public string Message
        {
            get
            {
                return m_Message;
            }
        }

        #endregion

    }

}
