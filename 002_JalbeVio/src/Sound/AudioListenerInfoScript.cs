/*
 * Copies global listener state into serialized fields every frame so it can be watched in the
 * Inspector. Start caches the AudioListener on this object, and Update reads the global volume and
 * pause flags plus that listener's velocity update mode.
 */
using UnityEngine;

namespace JalbeVio.Sound
{
    public class AudioListenerInfoScript : XKBehaviour
    {
        [SerializeField]
        protected float m_Volume;
        [SerializeField]
        protected bool m_Pause;
        [SerializeField]
        protected AudioVelocityUpdateMode m_VelocityUpdateMode;

        protected AudioListener m_Listener;

        protected override void Start()
        {
            base.Start();

            Init();
        }

        protected override void Update()
        {
            base.Update();

            UpdateInfos();
        }

        protected virtual void Init()
        {
            m_Listener = GetComponent<AudioListener>();
        }

        /// <summary>
        /// volume and pause are static on AudioListener, so they refresh even without a listener on
        /// this object; only the velocity mode needs m_Listener.
        /// </summary>
        protected virtual void UpdateInfos()
        {
            m_Volume = AudioListener.volume;
            m_Pause = AudioListener.pause;

            if(m_Listener != null)
            {
                m_VelocityUpdateMode = m_Listener.velocityUpdateMode;
            }
        }
    }
}
