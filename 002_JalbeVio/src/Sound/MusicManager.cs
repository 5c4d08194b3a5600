/*
 * Runs a single music track at a time, driven by its per-frame Update. PlayMusic stops the current
 * track and asks SoundManager for a new element in the Music group and Music pause layer, with
 * one-second fades. PlayMusicWithDelay stores a reference and a start time, and Update starts the
 * track once Time.time reaches that time. When a playlist is set, Update replays or advances it
 * each time the current track stops, wrapping to the start. The manager registers with
 * PauseManager on the Game layer in Initialize and unregisters in Shutdown.
 */
using UnityEngine;

using JalbeVio.Pause;

namespace JalbeVio.Sound
{
    public class MusicManager : ManagerBase<MusicManager>, IPausable
    {
        /// <summary>
        /// Returns the existing instance if SingletonConstructor holds one. Otherwise it registers
        /// this method as the creator when it is not already registered, logging a warning in that
        /// case, and builds a new manager through the private constructor.
        /// </summary>
        public static XKObject CreateInstance()
        {
            if(SingletonConstructor.ContainsInstance(typeof(MusicManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(MusicManager));
            }

            if(SingletonConstructor.ContainsConstructor(typeof(MusicManager)) == false)
            {
                XKLog.Log("Warning", "MusicManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(MusicManager), new SingletonConstructor.Construct(CreateInstance));
            }

            return new MusicManager();
        }

        #region Fields

        public const string c_Tag = "MusicManager";

        public delegate void MusicEventDlg(AudioElement music);

        private const float c_ChangeToPauseDuration = 0.4f;
        private const float c_MasterVolume = 0.6f;
        private const float c_PreviewMusicVolume = 0.4f;
        private const float c_PreviewVolumeChangeDuration = 2f;
        private const float c_FadeDuration = 1f;

        private SoundManager m_SoundManager;
        private PauseManager m_PauseManager;
        private AudioElement m_CurrentElement;

        private object m_NextElementRef;
        /// <summary>
        /// Time.time value at or after which Update starts m_NextElementRef.
        /// </summary>
        private float m_TimeToStartPlaying;

        private bool m_LoopMusic = true;

        // Playlist things
        private object[] m_ElementsToPlay;
        /// <summary>
        /// For each playlist entry, how many times it plays before the playlist moves on; indexed
        /// in parallel with m_ElementsToPlay.
        /// </summary>
        private int[] m_ElementsLoopCount;
        private float m_MusicPauseDelay;
        private int m_CurrentElementIndex;
        /// <summary>
        /// How many times the current entry has played, counting the play in progress.
        /// </summary>
        private int m_LoopCounter;

        private float m_OldVolume;
        private bool m_InLevelPreview;
        private bool m_Muted;
        #endregion

        private MusicEventDlg m_OnMusicStart;
        private MusicEventDlg m_OnMusicEnd;

        private MusicManager() {}

        public override void Initialize()
        {
            base.Initialize();

            Singleton<SoundManager>.GetInstance(out m_SoundManager);
            Register(PauseManager.ELayer.Game);
        }

        public override void Shutdown()
        {
            base.Shutdown();

            m_ElementsLoopCount = null;
            m_ElementsToPlay = null;

            m_SoundManager = null;
            Unregister();
        }

        /// <summary>
        /// The order of steps matters. The playlist step queues the next track, the stop check
        /// releases a finished one, and the delayed start runs last, so a track queued with zero
        /// delay starts in the same frame.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if(m_ElementsToPlay != null)
            {
                // An invalid index logs an error and returns, which also skips the stop check and
                // the delayed start for this frame.
                if(m_CurrentElementIndex < 0 || m_CurrentElementIndex >= m_ElementsLoopCount.Length)
                {
                    XKLog.Log("Error", "m_CurrentElementIndex is invalid - m_CurrentElementIndex:" + m_CurrentElementIndex + " - m_ElementsLoopCount.Length:" + m_ElementsLoopCount.Length);
                    return;
                }

                // loop to see if we can switch music
                if(m_CurrentElement != null && !m_CurrentElement.IsPlaying && m_NextElementRef == null)
                {
                    if(m_LoopCounter >= m_ElementsLoopCount[m_CurrentElementIndex])
                    {
                        m_CurrentElementIndex++;

                        if(m_CurrentElementIndex >= m_ElementsToPlay.Length)
                        {
                            m_CurrentElementIndex = 0;
                        }

                        m_LoopCounter = 1;

                        XKLog.Log(c_Tag, "Switching music");
                    }
                    else
                    {
                        m_LoopCounter++;
                    }


                    PlayMusicWithDelay(m_ElementsToPlay[m_CurrentElementIndex], m_MusicPauseDelay);
                }
            }

            // just to make sure
            if(m_CurrentElement != null && !m_CurrentElement.IsPlaying)
            {
                Stop(false);
            }


            // start music if passed delay time
            if(m_NextElementRef != null && Time.time >= m_TimeToStartPlaying)
            {
                PlayMusic(m_NextElementRef);
                m_NextElementRef = null;
            }
        }

        /// <summary>
        /// The current track fades out at once. Any earlier queued reference is replaced, and a
        /// delay of zero or less starts the new track on the next Update.
        /// </summary>
        public void PlayMusicWithDelay(object reference, float delay)
        {
            Stop(false);
            m_NextElementRef = reference;
            m_TimeToStartPlaying = Time.time + delay;

            if(delay > 0f)
            {
                XKLog.Log(c_Tag, "Music " + reference + " will be played at " + m_TimeToStartPlaying + " (in " + delay + "s)");
            }
        }

        /// <summary>
        /// Load logging is turned off only while the element is fetched, then restored. When muted,
        /// the element starts at volume 0. The log, the Play call and the start callback run
        /// whether or not an element was obtained.
        /// </summary>
        public void PlayMusic(object reference)
        {
            Stop(false);

            if(m_SoundManager != null)
            {
                bool lastLoggingState = m_SoundManager.AllowLoadingLog;
                m_SoundManager.AllowLoadingLog = false;
                m_CurrentElement = m_SoundManager.GetNewAudioElement(reference, Const.EAudioGroup.Music, PauseManager.ELayer.Music);
                m_SoundManager.AllowLoadingLog = lastLoggingState;

                if(m_CurrentElement != null)
                {
                    m_CurrentElement.FadeInDuration = c_FadeDuration;
                    m_CurrentElement.FadeOutDuration = c_FadeDuration;
                    m_CurrentElement.UnloadClipOnStop = true;
                    m_CurrentElement.DestroySourceOnStop = false;

                    if(m_Muted)
                    {
                        m_CurrentElement.Volume = 0f;
                    }

                    m_CurrentElement.Loop = m_LoopMusic;
                }
                else
                {
                    XKLog.Log("Warning", "couldn't load music " + reference);
                }

                XKLog.Log(c_Tag, "Playing music " + reference);
                m_SoundManager.Play(m_CurrentElement);

                if(m_OnMusicStart != null)
                {
                    m_OnMusicStart(m_CurrentElement);
                }
            }
        }

        public void Stop(bool eraseElementsToPlay)
        {
            Stop(c_FadeDuration, eraseElementsToPlay);
        }

        /// <summary>
        /// A playing element fades out over fadeOutDuration through SoundManager, and a stopped one
        /// is stopped through it. Without a SoundManager, the element stops itself.
        /// m_CurrentElement is cleared in every case, so a track still fading is no longer tracked.
        /// eraseElementsToPlay also drops the playlist and any queued track.
        /// </summary>
        public void Stop(float fadeOutDuration, bool eraseElementsToPlay)
        {
            if(m_CurrentElement != null)
            {
                bool smFadeOut = m_SoundManager != null && m_CurrentElement.IsPlaying;
                bool smStop = m_SoundManager != null && !smFadeOut;

                if(smFadeOut)
                {
                    m_SoundManager.FadeOut(m_CurrentElement, fadeOutDuration);
                }
                else if(smStop)
                {
                    m_SoundManager.Stop(m_CurrentElement);
                }
                else
                {
                    m_CurrentElement.Stop();
                }

                XKLog.Log(c_Tag, "MusicManager stopped");

                if(m_OnMusicEnd != null)
                {
                    m_OnMusicEnd(m_CurrentElement);
                }
            }
            m_CurrentElement = null;

            if(eraseElementsToPlay)
            {
                m_ElementsToPlay = null;
                m_ElementsLoopCount = null;
                m_NextElementRef = null;
            }
        }

        #region IPausable functions

        /// <summary>
        /// Fetches the PauseManager singleton on every call and passes layer through to it
        /// unchanged.
        /// </summary>
        public void Register(object layer)
        {
            Singleton<PauseManager>.GetInstance(out m_PauseManager);
            m_PauseManager.RegisterObject(this, layer);
        }

        public void Unregister()
        {
            if(m_PauseManager != null)
            {
                m_PauseManager.UnregisterObject(this);
            }
        }

        #endregion

        public object[] Pause(object layer)
        {
            return null;
        }

        public void Resume(object[] args, object layer)
        {
        }
    }
}
