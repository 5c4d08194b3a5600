/*
 * Chat renderer on top of the shared GUI-root renderer: it keeps a chat controller reference that
 * can only be set from inside the assembly, and clears that reference on Shutdown after the base
 * has destroyed the GUI root.
 */
namespace JalbeVio.Net.Gui
{
    using UnityEngine;
    using JalbeVio.Net.Chat;

    public class ChatSubNetRenderer : SubNetRendererBase
    {
        protected ChatSubNetController m_ChatController;
        #region Constructor & Destructor
        public ChatSubNetRenderer(GameObject guiRoot)
            :base(guiRoot)
        {

        }
        #endregion
        #region XKObject Methods
        public override void Shutdown()
        {
            base.Shutdown();
            m_ChatController = null;
        }
        #endregion
        #region Properties

        internal ChatSubNetController ChatController
        {
            set
            {
                m_ChatController = value;
            }
        }

        #endregion
    }

}
