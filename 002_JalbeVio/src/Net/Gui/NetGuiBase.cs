/*
 * Base for the network menu GUI. It keeps the owner that exposes the network controller and
 * mirrors that controller's net state. It also offers GUILayout helpers that share one minimum row
 * height. Update keeps the row height matched to the screen and pulls any new non-None state from
 * the controller. The NetState setter pushes a state to the controller and then runs
 * OnNetStateChanged, which is the only place the state is stored locally.
 */
using UnityEngine;

namespace JalbeVio.Net.Gui
{
    public abstract class NetGuiBase : XKObject
    {
        public const string c_Tag = "NetGui";

        private const float c_MaxElementPerPage = 20f;
        /// <summary>
        /// Screen fraction per row is 1/20, so on a 1080-pixel-tall screen each control is at least
        /// 54 pixels high.
        /// </summary>
        private const float c_MaxElementPerPageReverse = 1f / c_MaxElementPerPage;

        protected NetGuiBase(IServerDiscoveryGUI owner, bool useOnGUI)
        {
            m_Owner = owner;
            m_UseOnGUI = useOnGUI;
            m_MinHeight = GUILayout.MinHeight(Screen.height * c_MaxElementPerPageReverse);
        }

        public override void Update()
        {
            base.Update();
            m_MinHeight = GUILayout.MinHeight(Screen.height * c_MaxElementPerPageReverse);
            // A None state on the controller is ignored here, so a reset to None only reaches this
            // object through the setter.
            if (m_Owner.NetworkCtrl != null && m_Owner.NetworkCtrl.NetState != m_NetState && m_Owner.NetworkCtrl.NetState != ENetState.None)
            {
                NetState = m_Owner.NetworkCtrl.NetState;
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
            m_Owner = null;
        }

        public bool UseOnGUI
        {
            get
            {
                return m_UseOnGUI;
            }
        }

        public ENetState NetState
        {
            get
            {
                return m_NetState;
            }
            set
            {
                if (m_Owner.NetworkCtrl != null)
                {
                    m_Owner.NetworkCtrl.NetState = value;
                }
                // The old value is still in m_NetState at this point. An override of
                // OnNetStateChanged must call the base method or the stored state never changes.
                OnNetStateChanged(m_NetState, value);
            }
        }

        public virtual void ShowInfoMessage(string message)
        {
        }

        protected virtual void OnNetStateChanged(ENetState previousState, ENetState nextState)
        {
            m_NetState = nextState;
            XKLog.Log(c_Tag, string.Format("Update net state from {0} to {1}", previousState.ToString(), nextState.ToString()));
        }

        protected static bool InGame(ENetState state)
        {
            return state == ENetState.WaitClient || state == ENetState.Playing;
        }

        protected bool GUILayoutButton(string text)
        {
            return GUILayout.Button(text, m_MinHeight);
        }

        protected void GUILayoutBox(string text)
        {
            GUILayout.Box(text, m_MinHeight);
        }

        protected void GUILayoutLabel(string text)
        {
            GUILayout.Label(text, m_MinHeight);
        }

        protected string GUILayoutTextField(string text)
        {
            // Input is capped at 20 characters.
            return GUILayout.TextField(text, 20, m_MinHeight);
        }

        protected IServerDiscoveryGUI m_Owner;
        private bool m_UseOnGUI;
        private ENetState m_NetState;
        protected GUILayoutOption m_MinHeight;
    }
}
