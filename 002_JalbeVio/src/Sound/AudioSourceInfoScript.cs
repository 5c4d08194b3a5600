/*
 * Copies the state of the AudioSource on this object into serialized fields each frame so it can
 * be watched in the Inspector. Start caches the source, and Update reads its clip, playback time,
 * playing flag and listener-volume setting.
 */
using UnityEngine;

namespace JalbeVio.Sound
{
    public class AudioSourceInfoScript : XKBehaviour
    {
        [SerializeField]
        protected AudioClip m_AudioClip;
        [SerializeField]
        protected float m_Time;
        [SerializeField]
        protected float m_Length;
        [SerializeField]
        protected bool m_IsPlaying;
        [SerializeField]
        protected bool m_IgnoreListenerVolume;

        protected AudioSource m_Source;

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
            m_Source = GetComponent<AudioSource>();
        }

        /// <summary>
        /// Does nothing when no source was found. m_Length is refreshed only while a clip is set,
        /// so after the clip is cleared it keeps the last clip's length.
        /// </summary>
        protected virtual void UpdateInfos()
        {
            if(m_Source == null)
            {
                return;
            }

            m_AudioClip = m_Source.clip;
            m_Time = m_Source.time;
            m_IsPlaying = m_Source.isPlaying;
            m_IgnoreListenerVolume = m_Source.ignoreListenerVolume;

            if(m_AudioClip != null)
            {
                m_Length = m_AudioClip.length;
            }
        }
    }
}
