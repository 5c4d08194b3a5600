/*
 * Points at one clip by path and loads it through the shared SoundManager. The first reference
 * constructed fetches that manager into a static field, and every later reference reuses it.
 * Subclasses hook element creation and setup through the virtual methods.
 */
using UnityEngine;

namespace JalbeVio.Sound
{
    public class AudioReference
    {
        private static SoundManager s_SoundManager;

        private string m_ClipPath;
        private bool m_Recorded;
        private float m_Volume;

        public AudioReference(string clipPath) : this(clipPath, 1f, false){}
        public AudioReference(string clipPath, float volume, bool recorded)
        {
            if(s_SoundManager == null)
            {
                Singleton<SoundManager>.GetInstance(out s_SoundManager);
            }

            m_ClipPath = clipPath;
            m_Volume = volume;
            m_Recorded = recorded;
        }

        public virtual void OnNewAudioElement()
        {

        }

        /// <summary>
        /// Turns off Doppler pitch shifting on the element's source, and only when the element has
        /// one.
        /// </summary>
        public virtual void InitializeAudioElement(AudioElement audioElement)
        {
            if(audioElement.Source != null)
            {
                audioElement.Source.dopplerLevel = 0f;
            }
        }

        public virtual AudioClip LoadClip()
        {
            return s_SoundManager.LoadClip(m_ClipPath);
        }

        public virtual string ClipPath
        {
            get { return m_ClipPath; }
        }

        public bool Recorded { get { return m_Recorded; } }

        /// <summary>
        /// Every read calls LoadClip again; nothing is cached here.
        /// </summary>
        public AudioClip Clip
        {
            get { return LoadClip(); }
        }
    }
}
