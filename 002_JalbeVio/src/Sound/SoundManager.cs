using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using JalbeVio.Asset;
using JalbeVio.Pause;
using JalbeVio.Replay;

namespace JalbeVio.Sound
{
	public class SoundManager : ManagerBase<SoundManager>, IPausable
	{
		public delegate AudioClip LoadClipDlg(string path);

		public class PlayData
		{
			private float m_StartTime;
			private float m_PlayingDelay;

			public PlayData(float delay)
			{
				m_StartTime = Time.time;
				m_PlayingDelay = delay;
			}

			public bool IsPlayable()
			{
				return (Time.time - m_StartTime >= m_PlayingDelay);
			}

			public void Replay(float newDelay)
			{
				m_StartTime = Time.time;
				m_PlayingDelay = newDelay;
			}
		}

		public const string c_Tag = "Sound";

		private AssetManager m_AssetManager;
		private PauseManager m_PauseManager;
		private RecorderManager m_RecorderManager;
		private ReplayManager m_ReplayManager;

		private Vector3 m_ListenerOffset = Vector3.zero;

		private AudioListener m_Listener;

		private List<AudioElement> m_AudioElements = new List<AudioElement>(); // correspond to all the elements 
		
		private List<AudioElement> m_MustFadeIn = new List<AudioElement>(); // correspond the the same elements but they are in the list of when they must be active
		private List<AudioElement> m_MustFadeOut = new List<AudioElement>(); // idem
		private List<AudioElement> m_MustChangeVolume = new List<AudioElement>(); // idem

		private Dictionary<AudioClip, List<AudioElement>> m_FreeAudioElements = new Dictionary<AudioClip, List<AudioElement>>();

		private Hashtable m_AllowedAudioGroups = new Hashtable();
		private Dictionary<object, AudioReference> m_AudioReferences = new Dictionary<object, AudioReference>(); // Dictionnary of references for all the audio clips
		private Dictionary<string, AudioClip> m_AudioClips = new Dictionary<string, AudioClip>(); // A cache dictionnary of loaded clips

		private Dictionary<object, AudioGroup> m_AudioGroups = new Dictionary<object, AudioGroup>();

		private Dictionary<AudioElement, EventRecorderSound> m_ElementsRecorders = new Dictionary<AudioElement, EventRecorderSound>();
		
		private Dictionary<object, PlayData> m_DelayedPlayingElements = new Dictionary<object, PlayData>();
		private List<AudioElement> m_WaitForPlayElements = new List<AudioElement>();

		private float m_MasterVolume = 1;
		private Hashtable m_PauseLayers = new Hashtable();

		private AudioRolloffMode m_RolloffMode;
		private float m_3DSoundsMaxDistance = 500.0f;
		private float m_3DSoundsMinDistance;
		private GameObject m_Sounds3D;

		private LoadClipDlg m_LoadClip;

		private bool m_AllowLoadingLog;

		private Transform m_TransformToFollow;

		private bool m_CheckSpam;

		private Hashtable m_SoundPlayingCount = new Hashtable();
		private int m_DistanceMinBetweenSound = 1;
		private int m_FrameBetweenSound = 5;

		private SoundManager()
			: base()
		{
		}

		public static XKObject CreateInstance()
		{
			if (!SingletonConstructor.ContainsInstance(typeof(SoundManager)))
			{
				if (!SingletonConstructor.ContainsConstructor(typeof(SoundManager)))
				{
					XKLog.Log("Warning", "SoundManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");

					SingletonConstructor.PushCreatorTable(typeof(SoundManager), new SingletonConstructor.Construct(CreateInstance));
				}

				return new SoundManager();
			}
			else
				return SingletonConstructor.GetInstanceTable(typeof(SoundManager));
		}

		public override void Initialize()
		{
			base.Initialize();

			// Create the default listener
			GameObject listenerObj = new GameObject("AudioListener");
			listenerObj.transform.SetParent(m_GameObject.transform);
			listenerObj.transform.localPosition = Vector3.zero;

			m_Listener = listenerObj.AddComponent<AudioListener>();

			listenerObj.AddComponent<AudioListenerInfoScript>();

			// NOTE: this root may not be very useful actually, but it was done to have
			// a way to filter out the Sound3D objects from the global root.
			GameObject sounds3D = new GameObject("Sound3D");
			sounds3D.transform.SetParent(m_GameObject.transform);
			sounds3D.transform.localPosition = Vector3.zero;

			m_Sounds3D = sounds3D;

			Singleton<AssetManager>.GetInstance(out m_AssetManager);
			Singleton<PauseManager>.GetInstance(out m_PauseManager);

			m_LoadClip = GetClipFromPath;

			m_MasterVolume = 1;
			UnityEngine.AudioListener.volume = m_MasterVolume;

			for (int i = 0; i < 6; i++)
				Register((PauseManager.ELayer)i);
		}

		public override void Update()
		{
			base.Update();

			UpdateChangeVolume();
			UpdateFadeInNow();
			UpdateFadeOutNow();

			UpdateAudioElements();
			UpdateWaitForPlayingElements();
			UpdateAudioListener();
		}

		public object[] Pause(object layer)
		{
			if (m_PauseLayers.Contains(layer))
				m_PauseLayers[layer] = true;
			else
				m_PauseLayers.Add(layer, true);

			List<AudioElement> elements = new List<AudioElement>();

			for (int i = 0; i < m_AudioElements.Count; ++i)
			{
				AudioElement element = m_AudioElements[i];
				if (element != null)
				{
					if (element.PauseLayer != null && element.PauseLayer.Equals(layer))
					{
						if (element.IsPlaying)
						{
							element.Pause();
							elements.Add(element);
						}
					}
				}
			}

            return new object[] { elements };
		}

		public void Register(object layer)
		{
			m_PauseManager.RegisterObject(this, layer);
		}

		public void Resume(object[] param, object layer)
		{
			if (m_PauseLayers.Contains(layer))
				m_PauseLayers[layer] = false;
			else
				m_PauseLayers.Add(layer, false);

            List<AudioElement> elements = null;
		    if (param != null && param.Length >= 1 && param[0].GetType() == typeof (List<AudioElement>))
		    {
		        elements = ((List<AudioElement>) param[0]);
		    }

			if (elements != null)
			{
				for (int i = 0; i < elements.Count; ++i)
				{
					AudioElement element = elements[i];
					if (element != null)
					{
						if (element.PauseLayer != null && element.PauseLayer.Equals(layer))
							element.Play();
					}
				}
			}
		}

		public override void Shutdown()
		{
			base.Shutdown();

			m_PauseManager = null;
			m_RecorderManager = null;
			m_ReplayManager = null;
			m_AssetManager = null;
		}

		private JalbeVio.Replay.RecorderManager ARecorderManager
		{
			get
			{
				if (!m_RecorderManager)
				{
					Singleton<JalbeVio.Replay.RecorderManager>.GetInstance(out m_RecorderManager);
				}

				return m_RecorderManager;
			}
		}

		private JalbeVio.Replay.ReplayManager AReplayManager
		{
			get
			{
				if (!m_ReplayManager)
				{
					Singleton<JalbeVio.Replay.ReplayManager>.GetInstance(out m_ReplayManager);
				}

				return m_ReplayManager;
			}
		}

		public float MasterVolume
		{
			set
			{
				m_MasterVolume = value;
				AudioListener.volume = value;
			}
		}

		public bool CheckSpam
		{
			set
			{
				m_CheckSpam = value;
			}
		}

		void UpdateAudioListener()
		{
			if (m_TransformToFollow != null)
			{
				m_Listener.transform.position = m_TransformToFollow.transform.position + m_ListenerOffset;
				m_Listener.transform.rotation = m_TransformToFollow.transform.rotation;
			}
		}

		/// <summary>
		/// Updates the no fading audio elements.
		/// </summary>
		void UpdateAudioElements()
		{
			// Update no fading elements
			for (int i = m_AudioElements.Count - 1; i >= 0; --i)
			{
				AudioElement element = m_AudioElements[i];

                if (element == null || element.Source == null)
                {
                    m_AudioElements.RemoveAt(i);
                    continue;
                }

				element.FollowTransform();

				if (element.PauseLayer == null || !(m_PauseLayers.Contains(element.PauseLayer) && (bool)(m_PauseLayers[element.PauseLayer])))
				{
					if (!element.Fading && element.Clip != null)
						element.UpdateUsualFadeAndVolume();

					if ((element.WasPlaying && !element.IsPlaying && element.Time == 0)
							||
							(
								element.TransformToFollow == null && (!element.ContinueAfterObjectFollowedDestruction && element.Is3D) || (element.TransformToFollow != null && (!element.TransformToFollow.gameObject.activeInHierarchy && !element.ContinueAfterObjectFollowedDestruction))
							)
						)
					{
						Stop(element);
					}
				}
			}
		}

		/// <summary>
		/// Updates the fading elements.
		/// </summary>
		void UpdateFadeInNow()
		{
			// Update elements that must be faded in
			for (int i = m_MustFadeIn.Count - 1; i >= 0; --i)
			{
				AudioElement element = m_MustFadeIn[i];

				if (element == null)
				{
					m_MustFadeIn.RemoveAt(i);
					continue;
				}

				if (element.PauseLayer != null && m_PauseLayers.Contains(element.PauseLayer) && (bool)(m_PauseLayers[element.PauseLayer]))
					continue;

				element.UpdateFadeInOnce();

				if (element.FadeTimer >= element.FadeOnceDuration)
				{
					m_MustFadeIn.RemoveAt(i);
					element.StopFadeInOnce();
				}
			}
		}

		void UpdateFadeOutNow()
		{
			// Update elements that must be faded out
			for (int i = m_MustFadeOut.Count - 1; i >= 0; --i)
			{
				AudioElement element = m_MustFadeOut[i];

				if (element == null)
				{
					m_MustFadeOut.RemoveAt(i);
					continue;
				}

				if (element.PauseLayer != null && m_PauseLayers.Contains(element.PauseLayer) && (bool)(m_PauseLayers[element.PauseLayer]))
					continue;

				element.UpdateFadeOutOnce();

				if (element.FadeTimer >= element.FadeOnceDuration)
				{
					m_MustFadeOut.RemoveAt(i);
					element.StopFadeOutOnce();
				}
			}
		}

		void UpdateChangeVolume()
		{
			for (int i = m_MustChangeVolume.Count - 1; i >= 0; --i)
			{
				AudioElement element = m_MustChangeVolume[i];

				if (element == null)
				{
					m_MustChangeVolume.RemoveAt(i);
					continue;
				}

				if (element.PauseLayer != null && m_PauseLayers.Contains(element.PauseLayer) && (bool)(m_PauseLayers[element.PauseLayer]))
					continue;

				if (!element.ChangingVolume)
				{
					m_MustChangeVolume[i] = null;
					element.ChangeVolumeTimer = 0;
					continue;
				}

				element.UpdateChangeVolume();

				if (element.ChangeVolumeTimer >= element.ChangeVolumeDuration)
				{
					m_MustChangeVolume.RemoveAt(i);
					element.StopChangeVolume();
				}
			}
		}

		void UpdateWaitForPlayingElements()
		{
			if (m_WaitForPlayElements.Count > 0)
			{
				float delta = Time.deltaTime;
				for (int i = m_WaitForPlayElements.Count - 1; i >= 0; i--)
				{
					m_WaitForPlayElements[i].WaitingTime -= delta;

					if (m_WaitForPlayElements[i].WaitingTime <= 0)
					{
						Play(m_WaitForPlayElements[i]);
						m_WaitForPlayElements.RemoveAt(i);
					}
				}
			}
		}

		void RemoveFromChangeVolume(AudioElement element)
		{
			int index = -1;
			index = m_MustChangeVolume.IndexOf(element);
			
			if (index != -1)
			{
				m_MustChangeVolume[index].ChangingVolume = false;
				m_MustChangeVolume.RemoveAt(index);
			}
		}

		void RemoveFromFadeOut(AudioElement element)
		{
			int index = -1;
			index = m_MustFadeOut.IndexOf(element);
			
			if (index != -1)
			{
				m_MustFadeOut[index].Fading = false;
				m_MustFadeOut.RemoveAt(index);
			}
		}

		void RemoveFromFadeIn(AudioElement element)
		{
			int index = -1;
			index = m_MustFadeIn.IndexOf(element);
			
			if (index != -1)
			{
				m_MustFadeIn[index].Fading = false;
				m_MustFadeIn.RemoveAt(index);
			}
		}

		static void Log(AudioElement element, string msg, params string[] args)
		{
			StringBuilder sb = new StringBuilder();
			if (args != null && args.Length > 0)
				sb.AppendFormat(msg, args);
			else
				sb.Append(msg);

			if (element.Clip != null)
				sb.AppendFormat(" - Clip: '{0}'", element.Clip.name);

			if (element.Group != null && element.Group.GroupReference != null)
				sb.AppendFormat(" - Group: '{0}'", element.Group.GroupReference.ToString());

			XKLog.Log(c_Tag, sb.ToString());
		}

		/// <summary>
		/// Add a group of sounds to the manager.
		/// It means that through this group, many audio elements can be registered
		/// and then be managed easily.
		/// </summary>
		/// <param name="reference"></param>
		public void AddGroup(object reference, object pauseLayer)
		{
			m_AudioGroups.Add(reference, new AudioGroup(reference, m_Listener.transform, pauseLayer));
			m_AllowedAudioGroups.Add(reference, null);
		}

		public AudioGroup GetAudioGroup(object reference)
		{
			if (reference.IsValid("SoundManager.GetAudioGroup.reference") && m_AudioGroups.ContainsKey(reference))
				return m_AudioGroups[reference];

			return null;
		}
		
		public bool AllowLoadingLog
		{
			get
			{
				return m_AllowLoadingLog;
			}
			set
			{
				m_AllowLoadingLog = value;
			}
		}

		#region Clips

		/// <summary>
		/// Adds an audio clip to the pool.
		/// </summary>
		/// <param name="reference">A reference.</param>
		/// <param name="path">A path.</param>
		public void AddClipPath(object reference, string path)
		{
			m_AudioReferences.Add(reference, new AudioReference(path));
		}

		/// <summary>
		/// Adds several clip paths under a single reference, picked randomly.
		/// </summary>
		/// <param name="reference"> Reference used to identify the element.</param>
		/// <param name="clipPaths"> The path of the audioClips (using Resources).</param>
		public void AddClipPath(object reference, params string[] clipPaths)
		{
			AddClipPath(reference, clipPaths, true);
		}

		/// <summary>
		/// Adds several clip paths under a single reference.
		/// </summary>
		/// <param name="reference"></param>
		/// <param name="clipPaths"></param>
		/// <param name="random"></param>
		public void AddClipPath(object reference, string[] clipPaths, bool random)
		{
            if (random)
                m_AudioReferences.Add(reference, new RandomizedAudioReference(clipPaths));
            else
                m_AudioReferences.Add(reference, new MultiAudioReference(clipPaths));
		}

		/// <summary>
		/// Loads the clip you want in advance, in order to avoid spending time when playing it.
		/// </summary>
		public void LoadClip(object clipReference)
		{
			GetClip(clipReference);
		}

		/// <summary>
		/// Loads the clip from a specfic path.
		/// </summary>
		/// <param name="path">Path.</param>
		internal AudioClip LoadClip(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				XKLog.Log("Error", "path is null or empty");
				return null;
			}

			AudioClip clip = null;
			
			if (m_AudioClips.ContainsKey(path))
				clip = m_AudioClips[path];

			if (clip == null)
			{
				clip = m_LoadClip(path);

				if (m_AllowLoadingLog)
					XKLog.LogYellow("Loaded clip " + path + " from memory. It should have been done at level initialization.");

				m_AudioClips[path] = clip;
			}
			
			return clip;
		}

		/// <summary>
		/// Gets the clip using its reference.
		/// </summary>
		/// <returns>The clip.</returns>
		/// <param name="clipReference">Clip reference.</param>
		public AudioClip GetClip(object clipReference)
		{
			if (clipReference == null)
			{
				XKLog.Log("Error", "Clip reference null.");
				return null;
			}

			if (!m_AudioReferences.ContainsKey(clipReference))
			{
				XKLog.Log("Error", clipReference + " not found");
				return null;
			}

			AudioReference reference = m_AudioReferences[clipReference];

			if (reference == null)
			{
				XKLog.Log("Error", clipReference + " not found");
				return null;
			}

			AudioClip clip = reference.Clip;

			if (clip == null)
			{
				XKLog.Log("Error", "This audio clip does not exist for " + clipReference);
				return null;
			}

			return clip;
		}

		/// <summary>
		/// Gets a clip from a path.
		/// </summary>
		/// <returns>The clip from path.</returns>
		/// <param name="path">Path.</param>
		public AudioClip GetClipFromPath(string path)
		{
			return m_AssetManager.LoadResource<AudioClip>(path);
		}

		#endregion Clips

		/// <summary>
		/// Returns an audioElement initialized with the clip attached to @clipReference. It can be played afterward.
		/// </summary>
		/// <returns>The new audio element.</returns>
		/// <param name="clipReference">Clip reference.</param>
		/// <param name="groupReference">Group reference.</param>
		/// <param name="layer">Layer.</param>
		public AudioElement GetNewAudioElement(object clipReference, object groupReference, object layer)
		{
			if (!clipReference.IsValid("SoundManager.GetNewAudioElement.clipReference"))
				return null;

			if (!m_AudioReferences.ContainsKey(clipReference))
			{
				XKLog.Log("Error", clipReference + " not found");
				return null;
			}

			AudioReference reference = m_AudioReferences[clipReference];

			reference.OnNewAudioElement();

			AudioClip clip = GetClip(clipReference);
			if (clip == null)
				return null;

			AudioGroup group = null;
			if (groupReference != null && m_AudioGroups.ContainsKey(groupReference))
				group = m_AudioGroups[groupReference];

			AudioElement element = GetNewAudioElement(reference, clip, group, layer);

			if (element != null)
				reference.InitializeAudioElement(element);

			return element;
		}

		/// <summary>
		/// Gets the new audio element already initialized with the clip. You can call it afterward
		/// </summary>
		/// <returns>The new audio element.</returns>
		/// <param name="reference">Reference.</param>
		/// <param name="clip">Clip.</param>
		/// <param name="group">Group.</param>
		/// <param name="layer">Layer.</param>
		public AudioElement GetNewAudioElement(AudioReference reference, AudioClip clip, AudioGroup group, object layer)
		{
			if (clip == null)
				return null;

			if (!this.IsGroupAllowed(group))
				return null;

			AudioElement element = null;

			if (m_FreeAudioElements.ContainsKey(clip))
			{
				List<AudioElement> elements = m_FreeAudioElements[clip];
				if (elements.Count > 0)
				{
					element = elements[0];
					elements.RemoveAt(0);
				}
			}

			if (element == null)
			{
				if (group != null)
					element = new AudioElement(reference, group, clip, 0, 0, layer, m_RolloffMode);
				else
					element = new AudioElement(reference, clip, 0, 0, layer, m_RolloffMode);
			}
			else
			{
				if (group != null)
					element.Initialize(reference, group, clip, 0, 0, layer, m_RolloffMode);
				else
					element.Initialize(reference, clip, 0, 0, layer, m_RolloffMode);
			}

			if (!m_AudioElements.Contains(element))
				m_AudioElements.Add(element);

			return element;
		}

		/// <summary>
		/// Plays the specific audio element with parameters. The group is not optional if the element is not an
		/// elementary element.
		/// </summary>
		/// <returns>The played element, or null if it could not be created.</returns>
		/// <param name="clipReference"> Clip reference.</param>
		/// <param name="groupReference"> Group reference.</param>
		/// <param name="layer"> Layer.</param>
		/// <param name="delayer"> Delayer.</param>
		/// <param name="delay"> Delay.</param>
		/// <param name="fadeIn"> Fadein.</param>
		/// <param name="fadeOut"> Fadeout.</param>
		/// <param name="pitch">Pitch.</param>
		/// <param name="priority">Priority.</param>
		/// <param name="loop"> Loop.</param>
		/// <param name="unloadClipOnStop"> If true, unload clip on stop.</param>
		/// <param name="destroySourceOnStop">If true, destroy source on stop.</param>
		public AudioElement Play(object clipReference, object groupReference, object layer, object delayer, float delay, float fadeIn, float fadeOut, float pitch, int priority, bool loop, bool unloadClipOnStop, bool destroySourceOnStop)
		{
			AudioElement element = this.GetNewAudioElement(clipReference, groupReference, layer);
			if (element == null)
			{
				XKLog.Log("Error", "Can't play this element: " + clipReference);
				return null;
			}

			element.FadeInDuration = fadeIn;
			element.FadeOutDuration = fadeOut;
			element.Pitch = pitch;
			element.Priority = priority;
			element.Loop = loop;
			element.UnloadClipOnStop = unloadClipOnStop;
			element.DestroySourceOnStop = destroySourceOnStop;

			Play(element, delayer, delay, null);
            return element;
		}

		/// <summary>
		/// Play with simplier parameters.
		/// </summary>
		/// <param name="clipReference"> Clip reference.</param>
		/// <param name="groupReference"> Group reference.</param>
		/// <param name="layer"> Layer.</param>
		/// <param name="fadeIn"> Fadein.</param>
		/// <param name="fadeOut"> Fadeout.</param>
		/// <param name="pitch">Pitch.</param>
		/// <param name="priority">Priority.</param>
		/// <param name="loop"> Loop.</param>
		/// <param name="unloadClipOnStop"> If true, unload clip on stop.</param>
		/// <param name="destroySourceOnStop"> If true, destroy source on stop.</param>
		public AudioElement Play(object clipReference, object groupReference, object layer, float fadeIn, float fadeOut, float pitch, int priority, bool loop, bool unloadClipOnStop, bool destroySourceOnStop)
		{
			return Play(clipReference, groupReference, layer, null, 0, fadeIn, fadeOut, pitch, priority, loop, unloadClipOnStop, destroySourceOnStop);
		}

		/// <summary>
		/// Removed many parameters.
		/// </summary>
		/// <param name="clipReference"> Clip reference.</param>
		/// <param name="groupReference"> Group reference.</param>
		/// <param name="layer"> Layer.</param>
		/// <param name="fadeIn"> Fadein.</param>
		/// <param name="fadeOut"> Fadeout.</param>
		/// <param name="loop"> Loop.</param>
		/// <param name="unloadClipOnStop"> If true, unload clip on stop.</param>
		/// <param name="destroySourceOnStop"> If true, destroy source on stop.</param>
		public AudioElement Play(object clipReference, object groupReference, object layer, float fadeIn, float fadeOut, bool loop, bool unloadClipOnStop, bool destroySourceOnStop)
		{
			return Play(clipReference, groupReference, layer, fadeIn, fadeOut, 1.0f, 128, loop, unloadClipOnStop, destroySourceOnStop);
		}

		/// <summary>
		/// Play the specified element with specific parameters.
		/// </summary>
		/// <returns><c>true</c>, if was played, <c>false</c> otherwise.</returns>
		/// <param name="element"> Element.</param>
		/// <param name="delayer"> Delayer.</param>
		/// <param name="delay"> Delay.</param>
		/// <param name="fadeIn"> Fadein.</param>
		/// <param name="fadeOut"> Fadeout.</param>
		/// <param name="pitch">Pitch.</param>
		/// <param name="priority">Priority.</param>
		/// <param name="loop"> Loop.</param>
		/// <param name="unloadClipOnStop"> If true, unload clip on stop.</param>
		/// <param name="destroySourceOnStop"> If true, destroy source on stop.</param>
		public bool Play(AudioElement element, object delayer, float delay, float fadeIn, float fadeOut, float pitch, int priority, bool loop, bool unloadClipOnStop, bool destroySourceOnStop)
		{
			if (element == null) return false;

			element.FadeInDuration = fadeIn;
			element.FadeOutDuration = fadeOut;
			element.UnloadClipOnStop = unloadClipOnStop;
			element.DestroySourceOnStop = destroySourceOnStop;
			element.Loop = loop;
			element.Pitch = pitch;
			element.Priority = priority;

			return Play(element, delayer, delay, null);
		}

		/// <summary>
		/// Play the specified element with basic parameters.
		/// </summary>
		/// <returns><c>true</c>, if was played, <c>false</c> otherwise.</returns>
		/// <param name="element"> Element.</param>
		/// <param name="fadeIn"> Fadein.</param>
		/// <param name="fadeOut"> Fadeout.</param>
		/// <param name="pitch">Pitch.</param>
		/// <param name="priority">Priority.</param>
		/// <param name="loop"> Loop.</param>
		/// <param name="unloadClipOnStop"> If true, unload clip on stop.</param>
		/// <param name="destroySourceOnStop"> If true, destroy source on stop.</param>
		public bool Play(AudioElement element, float fadeIn, float fadeOut, float pitch, int priority, bool loop, bool unloadClipOnStop, bool destroySourceOnStop)
		{
			return Play(element, null, 0, fadeIn, fadeOut, pitch, priority, loop, unloadClipOnStop, destroySourceOnStop);
		}

		/// <summary>
		/// Play the specified element.
		/// </summary>
		/// <returns><c>true</c>, if was played, <c>false</c> otherwise.</returns>
		/// <param name="element"> Element.</param>
		public bool Play(AudioElement element)
		{
			return Play(element, null, 0, null);
		}

		/// <summary>
		/// Play the specified element with a transform.
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="delayer">Delayer.</param>
		/// <param name="delay">Delay.</param>
		/// <param name="transform">The transform to follow.</param>
		public bool Play(AudioElement element, object delayer, float delay, Transform transform)
		{
			return Play(element, delayer, delay, transform, false);
		}

		/// <summary>
		/// Play the specified element with a transform.
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="delayer">Delayer.</param>
		/// <param name="delay">Delay.</param>
		/// <param name="transform">The transform to follow.</param>
		/// <param name="ContinueAfterDestruction">If set to <c>true</c> keep playing after the followed object is gone.</param>
		public bool Play(AudioElement element, object delayer, float delay, Transform transform, bool ContinueAfterDestruction)
		{
			if (element == null || element.GameObject == null)
				return false;

			if (!this.IsGroupAllowed(element.Group))
				return false;

			if (!CanPlayElement(delayer))
			{
				this.Stop(element, false);
				return false;
			}

			if (transform != null)
				element.Setup3dSound(ContinueAfterDestruction, transform, m_Sounds3D.transform);

			if (element.Source != null)
			{
				if (!element.Source.enabled || !element.Source.gameObject.activeInHierarchy)
				{
					Log(element, "Play - Error: inactive source");
					return false;
				}
			}

			if (element.Reference.Recorded)
				if (!element.Group || (element.Group.GroupReference != null && !element.Group.GroupReference.ToString().Contains("Replay")))
				{
					EventRecorderSound rec = null;
					if (m_ElementsRecorders.ContainsKey(element))
						rec = m_ElementsRecorders[element];

					if (!rec)
					{
						rec = new EventRecorderSound(element, this, ARecorderManager, AReplayManager);
						m_ElementsRecorders.Add(element, rec);
					}

					ARecorderManager.DoManualRecord(rec, RecordedEventSound.EAction.Play);
				}

			element.Play();

			if (delayer == null && m_CheckSpam)
				CheckSoundSpam(element, transform);

            RegisterPlay(delayer, delay);

			Log(element, "Play");

			return true;
		}

		bool CanPlayElement(object reference)
		{
			if (reference == null)
			    return true;

			PlayData data = null;
			if (m_DelayedPlayingElements.ContainsKey(reference))
				data = m_DelayedPlayingElements[reference];

			return (data == null || data.IsPlayable());
		}

		void RegisterPlay(object delayer, float delay)
		{
			if (delayer == null)
				return;

			if(m_DelayedPlayingElements.ContainsKey(delayer))
			{
				PlayData data = m_DelayedPlayingElements[delayer];
				if (data != null)
					data.Replay(delay);
			}
			else
				m_DelayedPlayingElements.Add(delayer, new PlayData(delay));
		}

		public void Stop(AudioElement element)
		{
			Stop(element, true);
		}

		void Stop(AudioElement element, bool log)
		{
			if (element == null) return;

			if (m_ElementsRecorders.ContainsKey(element))
			{
				EventRecorderSound rec = m_ElementsRecorders[element];
				ARecorderManager.DoManualRecord(rec, RecordedEventSound.EAction.Stop);
			}

			AudioClip clip = element.Clip;

			if (element.DestroySourceOnStop)
			{
				m_AudioElements.Remove(element);
                m_ElementsRecorders.Remove(element);
			}

			if (clip != null)
			{
				if (element.DestroySourceOnStop && element.UnloadClipOnStop)
				{
					if (m_FreeAudioElements.ContainsKey(clip))
						m_FreeAudioElements[clip].Remove(element);
				}
				else
				{
					if (!m_FreeAudioElements.ContainsKey(clip))
						m_FreeAudioElements.Add(clip, new List<AudioElement>());

					if (!m_FreeAudioElements[clip].Contains(element))
						m_FreeAudioElements[clip].Add(element);
				}
			}

			element.Stop();

			if (log)
				Log(element, "Stop");

			if (element.UnloadClipOnStop)
			{
				if (clip != null)
				{
					UnityEngine.Resources.UnloadAsset(clip);

					string clipKey = null;

					foreach (string key in m_AudioClips.Keys)
					{
						if (m_AudioClips[key] == clip)
						{
							clipKey = key;
							break;
						}
					}

					if (clipKey != null)
						m_AudioClips.Remove(clipKey);

					element.Clip = null; // Remove the clip from the element so we can recycle it.

					if (element.Group != null && element.GameObject != null)
						element.GameObject.transform.SetParent(element.Group.EmptyRoot);
				}
			}
		}

		/// <summary>
		/// Stops all sounds within a list.
		/// </summary>
		/// <param name="elements">Audio elements.</param>
		/// <param name="destroy">If set to <c>true</c> destroy.</param>
		/// <param name="unload">If set to <c>true</c> unload.</param>
		void StopAllSounds(List<AudioElement> elements, bool destroy, bool unload)
		{
			for (int i = elements.Count - 1; i >= 0; --i)
			{
				AudioElement element = elements[i];

				if (element != null)
				{
					if (unload)
						element.UnloadClipOnStop = true;

					if (destroy)
					{
						element.DestroySourceOnStop = true;
						if (m_ElementsRecorders.ContainsKey(element))
						{
							EventRecorderSound rec = m_ElementsRecorders[element];
							ARecorderManager.DoManualRecord(rec, RecordedEventSound.EAction.DestroyOnStop);
						}
					}

					Stop(element);
				}
			}
		}

		public void StopAllSoundsFromGroup(AudioGroup group, bool destroy, bool unload)
		{
			List<AudioElement> elements = group.GetElements();
			StopAllSounds(elements, destroy, unload);
		}

		public void StopAllSoundsFromGroup(object groupReference, bool destroy, bool unload)
		{
			AudioGroup group = GetAudioGroup(groupReference);

			if (!group)
				return;

			StopAllSoundsFromGroup(group, destroy, unload);
		}

		/// <summary>
		/// Fades in the volume with a duration.
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="fadeInDuration">Fade in duration.</param>
		public void FadeIn(AudioElement element, float fadeInDuration)
		{
			if (element == null) return;

			RemoveFromFadeOut(element);
			RemoveFromChangeVolume(element);

			if (!m_MustFadeIn.Contains(element))
				m_MustFadeIn.Add(element);

			element.FadeTimer = 0;
			element.FadeOnceDuration = fadeInDuration;
			element.Fading = true;

			if (m_ElementsRecorders.ContainsKey(element))
			{
				EventRecorderSound rec = m_ElementsRecorders[element];
				ARecorderManager.DoManualRecord(rec, RecordedEventSound.EAction.FadeIn);
			}

			Log(element, "FadeIn");
		}

		/// <summary>
		/// Fades out the element with a duration.
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="fadeOutDuration">Fade out duration.</param>
		public void FadeOut(AudioElement element, float fadeOutDuration)
		{
			if (element == null) return;

			RemoveFromFadeIn(element);
			RemoveFromChangeVolume(element);
            
			if (!m_MustFadeOut.Contains(element))
				m_MustFadeOut.Add(element);

			element.FadeTimer = 0;
			element.FadeOnceDuration = fadeOutDuration;
			element.Fading = true;

			if (m_ElementsRecorders.ContainsKey(element))
			{
				EventRecorderSound rec = m_ElementsRecorders[element];
				ARecorderManager.DoManualRecord(rec, RecordedEventSound.EAction.FadeOut);
			}

			Log(element, "FadeOut");
		}

		/// <summary>
		/// Changes the volume, smoothly in a delay
		/// </summary>
		/// <param name="element">Element.</param>
		/// <param name="newVolume">New volume.</param>
		/// <param name="changeDuration">Changing duration.</param>
		public void ChangeVolume(AudioElement element, float newVolume, float changeDuration)
		{
			if (element == null) return;

			RemoveFromFadeIn(element);
			RemoveFromFadeOut(element);

			element.SettingForVolumeChanged(newVolume, changeDuration);
			if (!m_MustChangeVolume.Contains(element))
				m_MustChangeVolume.Add(element);

			if (m_ElementsRecorders.ContainsKey(element))
			{
				EventRecorderSound rec = m_ElementsRecorders[element];
				ARecorderManager.DoManualRecord(rec, RecordedEventSound.EAction.ChangeVolume);
			}

			Log(element, "ChangeVolume - New volume: '{0}' in '{1}'s", newVolume.ToString(CultureInfo.InvariantCulture), changeDuration.ToString(CultureInfo.InvariantCulture));
		}

		public bool IsGroupAllowed(AudioGroup group)
		{
			return group == null || IsGroupAllowed(group.GroupReference);
		}

		public bool IsGroupAllowed(object reference)
		{
			return reference == null || m_AllowedAudioGroups.Contains(reference);
		}
        
		void CheckSoundSpam(AudioElement element, Transform transform)
		{
			StringBuilder builder = new StringBuilder();

			if (element == null || transform == null)
				return;

			builder.Append(element.Reference.ToString());
			builder.Append(((int)transform.position.x).ToString());
			builder.Append(((int)transform.position.y).ToString());
			builder.Append(((int)transform.position.z).ToString());

            if(m_SoundPlayingCount.Contains(builder.ToString()))
			{
				int lastFrameCount = ((Pair<int, Vector3>)(m_SoundPlayingCount[builder.ToString()])).A;
				Vector3 lastPosition = ((Pair<int, Vector3>)(m_SoundPlayingCount[builder.ToString()])).B;
				Vector3 incomingPos = transform!= null ? transform.position : ((Pair<int,Vector3>)(m_SoundPlayingCount[element.Reference])).B;

				int frameCount = Time.frameCount - lastFrameCount;
				bool frameBetweenSoundValidation = frameCount <= m_FrameBetweenSound;
				bool distanceBetweenSoundValidation = Vector3.Distance(incomingPos, lastPosition) < m_DistanceMinBetweenSound;
				
				if (frameBetweenSoundValidation && distanceBetweenSoundValidation)
				{
					StringBuilder msg = new StringBuilder();
					msg.Append("The sound referenced by: ");
                    if (element.Reference != null)
    					msg.Append(element.Reference.ClipPath);
					msg.Append(" is played two time for a very short period of time - frameCount: ");
					msg.Append(frameCount);

					XKLog.Log("Warning", msg.ToString());
				}

				((Pair<int, Vector3>)(m_SoundPlayingCount[builder.ToString()])).A = Time.frameCount;
				((Pair<int, Vector3>)(m_SoundPlayingCount[builder.ToString()])).B = transform.position;
			}
			else
			{
				Pair<int, Vector3> pair = new Pair<int, Vector3>(Time.frameCount, transform != null ? transform.position : Vector3.zero);
				m_SoundPlayingCount[builder.ToString()] = pair;
			}

		}
	}
}
