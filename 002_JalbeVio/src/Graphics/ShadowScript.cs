using UnityEngine;
using JalbeVio.Replay;

namespace JalbeVio.Graphics
{
    /// <summary>
    /// The shadow of an object, shown or hidden with DisplayShadow (its renderer is switched on or off).
    /// While RecordEventForReplay is set, each change is recorded through the replay system (an
    /// EventRecorderShadow), so that a replay shows and hides the shadow at the same times.
    /// </summary>
    public class ShadowScript : XKBehaviour
    {
        [SerializeField]
        private bool m_RecordEventForReplay;

        private EventRecorderShadow m_Recorder;

        public bool RecordEventForReplay
        {
            get { return m_RecordEventForReplay; }
            set { m_RecordEventForReplay = value; }
        }

        public void DisplayShadow(bool display)
        {
            Renderer shadowRenderer = GetComponent<Renderer>();
            if (shadowRenderer != null)
            {
                shadowRenderer.enabled = display;
            }

            if (m_RecordEventForReplay)
            {
                RecorderManager recorderManager = Singleton<RecorderManager>.Instance;
                if (recorderManager != null)
                {
                    if (m_Recorder == null)
                    {
                        m_Recorder = new EventRecorderShadow(this, recorderManager, Singleton<ReplayManager>.Instance);
                    }
                    recorderManager.DoManualRecord(m_Recorder, display);
                }
            }
        }
    }
}
