using UnityEngine;

namespace JalbeVio.Performance
{
    /// <summary>
    /// Tells a component whether to do its update work now, so that costly updates can run at a lower rate:
    /// always (None), once every N frames (Frames), or once every N seconds (Seconds).
    /// </summary>
    [System.Serializable]
    public class UpdateController
    {
        public enum EControllerMode
        {
            None,
            Frames,
            Seconds,
        }

        [SerializeField]
        private EControllerMode m_Mode = EControllerMode.None;
        [SerializeField]
        private float m_Interval;

        private int m_LastFrame = int.MinValue;
        private float m_LastTime = float.MinValue;

        public UpdateController()
        {
        }

        /// <param name="interval">Frames between two updates (Frames) or seconds (Seconds); unused by None.</param>
        public UpdateController(EControllerMode mode, float interval)
        {
            m_Mode = mode;
            m_Interval = interval;
        }

        /// <summary>
        /// True when the update is due; the next one is then due an interval later.
        /// </summary>
        public bool CanUpdate()
        {
            switch (m_Mode)
            {
                case EControllerMode.Frames:
                    int frame = Time.frameCount;
                    if (m_LastFrame != int.MinValue && frame - m_LastFrame < Mathf.Max(1.0f, m_Interval)) return false;
                    m_LastFrame = frame;
                    return true;
                case EControllerMode.Seconds:
                    float time = Time.time;
                    if (m_LastTime != float.MinValue && time - m_LastTime < m_Interval) return false;
                    m_LastTime = time;
                    return true;
                default:
                    return true;
            }
        }
    }
}
