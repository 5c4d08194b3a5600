/*
 * Draws the chat as an immediate-mode GUI box at the bottom left of the screen, with channel tabs,
 * a text log, and an input line with a Send button. The Controller must be assigned before Start,
 * which loads the current channel's existing messages. After that, each OnGUI drains the room's
 * unread messages into a growing StringBuilder and scrolls to the end. Sending goes through the
 * controller with the selected channel id.
 */
using System;
using JalbeVio.Net.Chat;

namespace JalbeVio.Net.Gui
{
    using UnityEngine;
    using System.Text;

    public class ChatRoomGuiUnity : XKBehaviour
    {

        #region Fields

        private ChatSubNetController m_Controller;
        private Vector2 m_ScrollPosition = Vector2.zero;
        private StringBuilder m_Messages = new StringBuilder();
        private string m_Message = "";
        /// <summary>
        /// -1 equals ChatRoom.c_GeneralChannelId, so the window starts on the General channel.
        /// </summary>
        private int m_CurrentChan = -1;
        private string m_CurrentChanName = "";

        const string c_ChanNameLabel = "[{0}]";

        /// <summary>
        /// Computed once, when the class is initialized, from the screen size at that moment; e.g.
        /// 1920x1080 gives a 768x378 box whose top is at y 702.
        /// </summary>
        private static float s_Width = Screen.width * .4f,
                             s_Height = Screen.height * .35f;
        private static Rect s_MainRect = new Rect(0, Screen.height - s_Height, s_Width, s_Height);
        #endregion

        #region GUI Methods

        private void OnGUI()
        {
            if (!m_Controller || m_Controller.Chat == null) return; // the chat was removed (destroyed at the end of the frame)
            GUILayout.BeginArea(s_MainRect, GUI.skin.box);
            GUILayout.BeginHorizontal();
            foreach(int id in m_Controller.Chat.ChannelsIds)
            {
                string chanName = m_Controller.Chat.GetChannelName(id);
                // The selected channel shows as a plain label and the others as buttons that
                // select them; the log itself still shows messages from every channel.
                if (id == m_CurrentChan)
                {
                    GUILayout.Label(chanName);
                }
                else if (GUILayout.Button(chanName))
                {
                    m_CurrentChan = id;
                    m_CurrentChanName = chanName;
                }
            }
            GUILayout.EndHorizontal();
            m_ScrollPosition = GUILayout.BeginScrollView(m_ScrollPosition);
            if (m_Controller.Chat.Dirty)
            {
                var messages = m_Controller.Chat.ReadLastMessages();
                AddMessages(messages);
                // A y position of infinity is used to scroll the view to the bottom after new
                // lines are added.
                m_ScrollPosition.y = float.PositiveInfinity;
            }
            GUILayout.Label(m_Messages.ToString());
            GUILayout.EndScrollView();

            GUILayout.BeginHorizontal();

            GUILayout.Label(string.Format(c_ChanNameLabel, m_CurrentChanName));
            GUI.SetNextControlName("Message");
            m_Message = GUILayout.TextField(m_Message, GUILayout.MinWidth(s_Width * .6f));
            GUILayout.FlexibleSpace();
            if (!string.IsNullOrEmpty(m_Message))
            {
                // Sends on the button, or on Return while the text field named "Message" has
                // focus; neither is checked while the field is empty.
                if (GUILayout.Button("Send", GUILayout.Width(100)) ||
                    (Event.current.isKey && 
                     Event.current.keyCode == KeyCode.Return &&
                     GUI.GetNameOfFocusedControl().Equals("Message")))
                {

                    if (m_Controller)
                    {
                        m_Controller.SendChatMessage(m_Message, m_CurrentChan);
                    }
                    m_Message = "";
                    m_ScrollPosition.y = float.PositiveInfinity;
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }


        #endregion 

        #region Public Methods 

        public ChatSubNetController Controller
        {
            get
            {
                return m_Controller;
            }
            set
            {
                m_Controller = value;
            }
        }
        #endregion 


        private void AddMessages(ChatMessage[] messages)
        {
            if (messages == null) return; // the room is not ready yet (its earlier messages are coming)
            for (int i = 0; i < messages.Length; i++)
            {
                AddMessage(messages[i].ToString(), m_Controller.Chat.GetChannelName(messages[i].Channel));
            }
        }

        private void AddMessage(string message, string chanName)
        {
            // Each entry becomes a new line such as "(General) Host: hello", with the channel name
            // first.
            m_Messages.Append("\n(");
            m_Messages.Append(chanName);
            m_Messages.Append(") ");
            m_Messages.Append(message);
        }

        protected override void Start()
        {
            base.Start();
            if(m_Controller && m_Controller.Chat)
        {
            // Only the current channel's history is loaded here; GetAllMessages yields null when
            // the room is not ready, and AddMessages ignores that.
            var messages = m_Controller.Chat.GetAllMessages(m_CurrentChan);
                AddMessages(messages);
                m_CurrentChanName = m_Controller.Chat.GetChannelName(m_CurrentChan);
        }
            else
            {
                XKLog.Log("Error", "ChatRoomGuiUnity :: Start - No ChatController has been defined!");
            }
        }
    }

}
