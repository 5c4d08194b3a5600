/*
 * Abstract base for features that plug into a network controller. It holds the controller
 * reference, set through NetCtrl, and an optional renderer that is ticked and shut down with it.
 * It also offers empty virtual hooks for player join, leave and readiness events that subclasses
 * override.
 */
using System;
using JalbeVio.Data;
using JalbeVio.Net.Gui;
using ArrayList = System.Collections.ArrayList;

namespace JalbeVio.Net
{
    /// <summary>
    /// Base class of the sub net controllers.
    /// </summary>
    public abstract class SubNetControllerBase : XKObject
    {
        protected NetworkControllerBase     m_NetworkControllerBase;
        /// <summary>
        /// Holds the same object as m_NetworkControllerBase when it is a NetworkController, and
        /// null otherwise.
        /// </summary>
        protected NetworkController         m_NetworkController;
        protected SubNetRendererBase        m_Renderer;

        #region Methods
        protected SubNetControllerBase()
        {
        }

        public override void Update()
        {
            base.Update();

            // The renderer is tested through XKObject's bool conversion, and it only updates when
            // it also asks to.
            if ((bool)(XKObject)m_Renderer && m_Renderer.ShouldBeUpdated)
                m_Renderer.Update();
        }

        public override void Shutdown()
        {
            base.Shutdown();

            m_NetworkControllerBase = null;
            m_NetworkController = null;

            if ((bool)(XKObject)m_Renderer)
                m_Renderer.Shutdown();

            // The field is cleared even when the renderer was not shut down.
            m_Renderer = null;
        }
        #endregion

        /// <summary>
        /// Does nothing by default. Subclasses build and assign their own renderer here.
        /// </summary>
        protected internal virtual void CreateDefaultRenderer()
        {
        }

        #region Friend methots
        /// <summary>
        /// The player was connected before us
        /// </summary>
        internal virtual void OnReceiveExistingPlayer(INetworkable player)
        {
        }

        /// <summary>
        /// A player just connect to the game
        /// </summary>
        internal virtual void OnReceiveNewPlayer(INetworkable player)
        {
        }

        /// <summary>
        /// A player just quit the game
        /// </summary>
        internal virtual void OnPlayerLeave(INetworkable player)
        {
        }

        /// <summary>
        /// All connected players are valid!
        /// </summary>
        internal virtual void OnAllPlayersAreReady(bool b)
        {
        }


        #endregion


        public SubNetRendererBase Renderer
        {
            get { return m_Renderer; }
            set
            {
                // Setting the current renderer again, or null over null, does nothing. This avoids
                // shutting down and re-initializing the same object.
                if ((m_Renderer == null && value == null) || (m_Renderer != null && m_Renderer.Equals(value)))
                    return;

                // The old renderer is shut down before being replaced, and the new one is
                // initialized right after.
                if ((bool)(XKObject)m_Renderer)
                    m_Renderer.Shutdown();

                m_Renderer = value;

                if (m_Renderer != null)
                {
                    m_Renderer.Initialize();
                }
            }
        }

        internal NetworkControllerBase NetCtrl
        {
            set
            {
                m_NetworkControllerBase = value;
                m_NetworkController = null;
                if (m_NetworkControllerBase != null)
                {
                    // The as-cast leaves m_NetworkController null for any other controller
                    // subclass, so members that use it need a NetworkController.
                    m_NetworkController = m_NetworkControllerBase as NetworkController;
                }
            }
        }
    }
}
