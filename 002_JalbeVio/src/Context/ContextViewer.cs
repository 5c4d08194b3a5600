/*
 * Editor-only component that copies ContextManager state into serialized fields every frame so it
 * can be watched in the Unity inspector, and lets RetainMessages be toggled from there. Start
 * fetches the manager and seeds the retain flag from it. Update first settles the retain flag,
 * then copies the rest.
 */
using UnityEngine;
using System.Collections.Generic;
using JalbeVio.Context;
using JalbeVio.AdvancedFSM;
using JalbeVio.Net;

using JalbeVio.Data;

namespace JalbeVio.Context
{
    public class ContextViewer : XKBehaviour
    {
        private ContextManager m_ContextManager;

        [SerializeField]
        private FSM m_ContextFsm;
        [SerializeField]
        private int m_LocalHumanPlayerCount;
        [SerializeField]
        bool m_Solo = true;
        [SerializeField]
        bool m_RetainMessages;
        /// <summary>
        /// Retain flag as it was last frame, used to tell an inspector edit from a change made on
        /// the manager.
        /// </summary>
        private bool m_RetainMessagesMem;

        [SerializeField]
        private List<UserContext> m_UserContexts;
        [SerializeField]
        private bool m_SingleDevice;
        [SerializeField]
        private bool m_Server;
        [SerializeField]
        private bool m_WaitingForUsers;

        [SerializeField]
        private List<bool> m_ColorsAvailability = new List<bool>();

        [SerializeField]
        private byte m_SequenceId;
        [SerializeField]
        private bool m_SequenceInitialized;

        #region MonoBehaviour-replacement
        protected override void Start()
        {
            base.Start();
            Singleton<ContextManager>.GetInstance(out m_ContextManager);
            m_RetainMessagesMem = m_RetainMessages = m_ContextManager.RetainMessages;
        }
        /// <summary>
        /// The viewer's retain flag wins: an inspector edit is pushed and remembered, and a
        /// different value set on the manager elsewhere is overwritten on the next frame.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (m_RetainMessagesMem != m_RetainMessages)
            {
                m_ContextManager.RetainMessages = m_RetainMessages;
                m_RetainMessagesMem = m_RetainMessages;
            }
            else if (m_ContextManager.RetainMessages != m_RetainMessages)
            {
                m_ContextManager.RetainMessages = m_RetainMessages;
            }

            // Shares the manager's list object, while the colors are copied into a fresh list each
            // frame.
            m_UserContexts = m_ContextManager.Contextes;
            m_ContextFsm = m_ContextManager.ContextFsm;
            m_LocalHumanPlayerCount = m_ContextManager.LocalHumanPlayerCount;
            m_SingleDevice = m_ContextManager.SingleDevice;
            m_Solo = m_ContextManager.Solo;
            m_Server = m_ContextManager.Server;
            m_WaitingForUsers = m_ContextManager.WaitingForUsers;
            m_SequenceId = m_ContextManager.SequenceId;
            m_SequenceInitialized = m_ContextManager.SequenceInitialized;

            m_ColorsAvailability.Clear();
            if (m_ContextManager.ColorsAvailability != null)
            {
                m_ColorsAvailability.AddRange(m_ContextManager.ColorsAvailability);
            }
        }
        #endregion
    }
}
