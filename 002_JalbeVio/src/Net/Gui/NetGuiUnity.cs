
/*
 * Immediate-mode lobby window for hosting, joining and watching a networked game. Each OnGUI picks
 * one drawing function from NetState, or the message window while an info message is pending, and
 * draws it as window 0 in a rectangle given as fractions of the screen. The fractions switch
 * between a centered menu layout and a small in-game layout when the state crosses into or out of
 * play. The drawing functions read and write settings on the owner and forward every action
 * (create, join, kick, leave) to it.
 */
namespace JalbeVio.Net.Gui
{
    using UnityEngine;
    public class NetGuiUnity : NetGuiBase
    {
        private Rect m_CurrentWindow;
        private Rect m_CurrentScreenFactor;
        private Rect m_MenuWindow;
        private Rect m_InGameWindow;
        /// <summary>
        /// Drag handle in window coordinates: a 20-pixel strip along the top, covering any window
        /// width up to 1000.
        /// </summary>
        private readonly Rect m_DragWindowRect = new Rect(0, 0, 1000, 20);

        private Vector2 m_ServerScrollPosition = Vector2.zero; // for joining a server
        private string m_DisplayedMessage = "";

        public NetGuiUnity(IServerDiscoveryGUI owner) :
            base(owner, true)
        {
            NetState = ENetState.MainMenu;
            // Fractions of the screen as x, y, width, height; at 1920x1080 the menu is 960x756 at
            // (480, 162), and the in-game window is 672x432 at the top left.
            m_MenuWindow = new Rect(.25f, .15f, .5f, .7f);
            m_InGameWindow = new Rect(0f, 0f, .35f, .4f);
            m_CurrentScreenFactor = m_MenuWindow;
        }

        #region GUI Methods
        public override void OnGUI()
        {
            base.OnGUI();
            // Stays the default for any NetState not listed in the switch.
            GUI.WindowFunction windowFunction = DrawDefaultWindow;
            // A pending info message replaces the state window until its OK button clears the
            // message.
            if (string.IsNullOrEmpty(m_DisplayedMessage))
            {
                switch (NetState)
                {
                    case ENetState.MainMenu:
                        windowFunction = DrawMainMenuWindow;
                        break;
                    case ENetState.HostMenu:
                        windowFunction = DrawHostMenuWindow;
                        break;
                    case ENetState.WaitClient:
                        windowFunction = DrawWaitClientWindow;
                        break;
                    case ENetState.JoinMenu:
                        windowFunction = DrawJoinMenuWindow;
                        break;
                    case ENetState.WaitServer:
                        windowFunction = DrawWaitServerWindow;
                        break;
                    case ENetState.Playing:
                        windowFunction = DrawPlayingWindow;
                        break;
                }
            }
            else
            {
                windowFunction = DrawMessageWindow;
            }
            if (windowFunction != null)
            {
                // Rebuilt from the fractions on every call, so the window follows the current
                // screen size.
                m_CurrentWindow = new Rect(m_CurrentScreenFactor.x * Screen.width, m_CurrentScreenFactor.y * Screen.height, m_CurrentScreenFactor.width * Screen.width, m_CurrentScreenFactor.height * Screen.height);
                m_CurrentWindow = GUI.Window(0, m_CurrentWindow, windowFunction, "");
            }

        }
        #endregion
        protected override void OnNetStateChanged(ENetState previousState, ENetState nextState)
        {
            base.OnNetStateChanged(previousState, nextState);
            bool prevInGame = InGame(previousState);
            bool nextInGame = InGame(nextState);
            // Only a move between in-game and out-of-game states, as InGame judges them, swaps the
            // layout; moves between menu states keep it.
            if (prevInGame != nextInGame)
            {
                m_CurrentScreenFactor = nextInGame ? m_InGameWindow : m_MenuWindow;
            }
        }

        public override void ShowInfoMessage(string message)
        {
            base.ShowInfoMessage(message);
            m_DisplayedMessage = message;
        }

        private void DrawMessageWindow(int windowID)
        {
            GUI.DragWindow(m_DragWindowRect);
            GUILayout.BeginVertical();
            GUILayoutLabel(m_DisplayedMessage);
            if (GUILayoutButton("OK"))
            {
                m_DisplayedMessage = "";
            }
            GUILayout.EndVertical();
        }

        private void DrawMainMenuWindow(int windowID)
        {
            GUI.DragWindow(m_DragWindowRect);
            GUILayout.BeginHorizontal();
            GUILayoutBox("User name:");
            // The field is rebound every frame, so the owner's user name always holds the text
            // being typed.
            m_Owner.UserName = GUILayoutTextField(m_Owner.UserName);
            GUILayout.EndHorizontal();
            GUILayoutLabel("");
            GUILayoutLabel("Server");
            // The host and client panels are drawn inline according to the owner's
            // DisplayInterface; the section headers are drawn either way.
            if (m_Owner.DisplayInterface == EInterfaceType.Host || m_Owner.DisplayInterface == EInterfaceType.HostAndClient)
                DrawHostMenuWindow(windowID);
            GUILayoutLabel("");
            GUILayoutLabel("Client");
            if (m_Owner.DisplayInterface == EInterfaceType.Client || m_Owner.DisplayInterface == EInterfaceType.HostAndClient)
                DrawJoinMenuWindow(windowID);
        }

        protected virtual void DrawHostMenuWindowAdditionnalInfos()
        {
            GUILayout.BeginHorizontal();
            GUILayoutBox("Visibility:");
            if (GUILayoutButton(m_Owner.GameVisibility.ToString()))
            {
                // Cycles through the four values 0 to 3, wrapping from 3 back to 0.
                m_Owner.GameVisibility = (EGameVisibility)(((int)m_Owner.GameVisibility + 1) % 4);
            }
            GUILayout.EndHorizontal();
        }

        private void DrawHostMenuWindow(int windowId)
        {
            // Return creates the server at once and skips drawing the panel for this event; this
            // also applies while the panel is part of the main menu.
            if (Event.current.type == EventType.KeyDown && 
                Event.current.keyCode == KeyCode.Return)
            {
                m_Owner.CreateServer(ERegion.Worldwide);
                return;
            }
            GUI.DragWindow(m_DragWindowRect);
            GUILayout.BeginHorizontal();
            GUILayoutBox("Game name:");
            m_Owner.GameName = GUILayoutTextField(m_Owner.GameName);
            GUILayout.EndHorizontal();
            DrawHostMenuWindowAdditionnalInfos();
            if (GUILayoutButton("Create New Game"))
            {
                m_Owner.CreateServer(ERegion.Worldwide);
            }
        }

        protected virtual void DrawWaitClientWindowAdditionnalInfos()
        {
            // The lock controls need a current game; a single button is shown, labelled by the
            // current Locked value.
            if (m_Owner.CurrentGame == null)
                return;
            if (!m_Owner.CurrentGame.Locked)
            {
                if (GUILayoutButton("Lock Game"))
                {
                    m_Owner.CurrentGame.Locked = true;

                }
            }
            else if(GUILayoutButton("Unlock Game"))
            {
                m_Owner.CurrentGame.Locked = false;
            }
        }
        private void DrawWaitClientWindow(int windowID)
        {
            GUI.DragWindow(m_DragWindowRect);
            GUILayoutLabel("SERVER RUNNING");
            GUILayoutLabel("waiting for connections...");
            if (m_Owner.CurrentGame != null)
            {
                GUILayoutLabel("Game: "+ m_Owner.CurrentGame.ToString());
            }
            
            if (m_Owner.NetworkCtrl != null)
            {
                GUILayout.BeginVertical();
                int i;
                // Users are fetched from the network controller every frame, and the list drives
                // both the count and the per-user rows.
                var users = m_Owner.NetworkCtrl.GetOrdererUsers();

                GUILayoutLabel("Connected Players: " + users.Count);
                for (i = 0; i < users.Count; i++)
                {
                    GUILayout.BeginHorizontal();
                    GUILayoutLabel(users[i].PlayerDatas.ToString());
                    // Kick and Ban are offered for every user except the one flagged as server.
                    if (!users[i].IsServer)
                    {
                        if (GUILayoutButton("Kick"))
                        {
                            m_Owner.NetworkCtrl.DisconnectPlayer(users[i], EDisconnectionReason.Kicked);
                        }
                        if (GUILayoutButton("Ban"))
                        {
                            m_Owner.NetworkCtrl.DisconnectPlayer(users[i], EDisconnectionReason.Banned);
                        }
                    }
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();
            }
            else
            {
                // -1 marks that there is no network controller to count players from.
                GUILayoutLabel("Connected Players: -1");
            }
            DrawWaitClientWindowAdditionnalInfos();
            if (GUILayoutButton("Kill Server"))
            {
                m_Owner.KillServer();
            }
        }

        private void DrawJoinMenuWindow(int windowID)
        {
            // Runs every time this panel is drawn, both in JoinMenu and inside the main menu.
            m_Owner.TryRefresh(false);
            GameData[] games = m_Owner.ComputeAvailableGames(ERegion.Worldwide);
            GUI.DragWindow(m_DragWindowRect);
            GUILayoutBox("Available games (" + games.Length + ") : ");
            m_ServerScrollPosition = GUILayout.BeginScrollView(m_ServerScrollPosition, false, true);
            for (int index = 0; index < games.Length; index++)
            {
                GameData x = games[index];
                string label = games[index].ToString();
                // Games that are not available are listed as plain boxes and cannot be selected.
                if(!x.IsAvailable)
                {
                    GUILayoutBox(label);
                }
                else if (GUILayoutButton(label))
                {
                    m_Owner.SelectGameToJoin(x);
                }
            }
            GUILayout.EndScrollView();
        }

        private void DrawPlayingWindow(int windowID)
        {
            GUI.DragWindow(m_DragWindowRect);
            if (m_Owner.CurrentGame == null)
            {
                // Shown instead of the game details when the owner has no current game.
                GUILayoutLabel("Null game, this should not happen");
                return;
            }
            GUILayoutLabel("Game : " + m_Owner.CurrentGame.ToString());
            string text = "";
            var users = m_Owner.NetworkCtrl.GetOrdererUsers();
            for (int i = 0; i < users.Count; i++)
            {
                // One line per user, in the order GetOrdererUsers returns them.
                text += users[i].PlayerDatas.ToString() + "\n";
            }
            GUILayoutLabel(text);
            if (GUILayoutButton("Leave game"))
            {
                m_Owner.LeaveGame();
            }
        }

        private void DrawWaitServerWindow(int windowID)
        {
            GUI.DragWindow(m_DragWindowRect);
            GUILayoutLabel("Waiting for server at " + m_Owner.CurrentGame.Name + " ...");
        }

        private void DrawDefaultWindow(int windowID)
        {
            GUI.DragWindow(m_DragWindowRect);
            GUILayoutBox("Unknow state: " + NetState);
            // Fallback for unknown states that lets the user go back to the main menu.
            if (GUILayoutButton("Back to main menu"))
                NetState = ENetState.MainMenu;
        }
    }

}
