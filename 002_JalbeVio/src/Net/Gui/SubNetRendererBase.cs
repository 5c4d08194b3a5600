/*
 * Base for renderers that own a GUI root GameObject. Shutdown destroys the root and IsActive
 * follows its activeSelf; ShouldBeUpdated is also true while inactive if a subclass sets
 * m_UpdateWhenUnactive, which starts false.
 */
namespace JalbeVio.Net.Gui
{
    using UnityEngine;
    public abstract class SubNetRendererBase: XKObject
    {
        protected GameObject m_GuiRoot;
        protected bool m_UpdateWhenUnactive;

        protected SubNetRendererBase(GameObject guiRoot)
        {
            m_GuiRoot = guiRoot;
            m_UpdateWhenUnactive = false;
        }
        public override void Shutdown()
        {
            base.Shutdown();
            if(m_GuiRoot)
            {
                GameObject.Destroy(m_GuiRoot);
            }
            m_GuiRoot = null;
        }

        public bool IsActive
        {
            get
            {
                // A destroyed or missing root counts as inactive.
                return (m_GuiRoot != null && m_GuiRoot.activeSelf);
            }
        }

        internal bool ShouldBeUpdated
        {
            get
            {
                return IsActive || m_UpdateWhenUnactive;
            }
        }
    }

}
