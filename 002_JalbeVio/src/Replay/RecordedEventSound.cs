/*
 * Stores one recorded sound action and replays it through a SoundManager. Each instance keeps the
 * settings captured at record time. During replay, ApplyImportantAction picks the action from
 * m_Action. A Play event creates the AudioElement, and later events in the same chain reuse it,
 * because the element is handed on to the next RecordedEventSound after every applied action.
 * Replayed sounds go into their own audio group, derived from the recorded group, and PostReplay
 * or PrepareFirstRecord stop and release any element still held.
 */
using UnityEngine;
using JalbeVio.Sound;

namespace JalbeVio.Replay
{
	public class RecordedEventSound : RecordedEventBase
	{
		#region Enums
		/// <summary>
		/// Chosen at record time. None makes ApplyImportantAction do nothing except hand the
		/// element on, and DestroyOnStop only flags the existing element's source for destruction
		/// rather than stopping it.
		/// </summary>
		public enum EAction
		{
			None = 0,
			Play = 1,
			Stop = 2,
			FadeIn = 3,
			FadeOut = 4,
			StopLoop = 5,
			DestroyOnStop = 6,
			ChangeVolume = 7,
		}
		#endregion
		#region Fields
		protected SoundManager		m_SoundManager;
		protected EAction			m_Action;
		protected float				m_FadeIn;
		protected float				m_FadeOut;
		protected bool				m_Loop;
		protected bool				m_UnloadClipOnStop;
		protected bool				m_DestroySourceOnStop;
		protected AudioClip			m_Clip;
		protected AudioGroup		m_AudioGroup;
		protected AudioReference	m_AudioReference;
		protected Transform			m_Parent;
		protected AudioElement		m_AudioElement;
		protected float				m_FadeOnceDuration;
		protected float				m_ChangeVolumeDuration;
		protected float				m_SourceMinDistance;
		protected float				m_Volume = 1f;
		protected float				m_Pitch = 1f;
		protected int				m_Priority = 64;
		protected float				m_SourceMaxDistance = 500f;
		#endregion
		#region Properties
		public SoundManager		SoundManager			{ get { return m_SoundManager; } set { m_SoundManager = value; } }
		public EAction			Action					{ get { return m_Action; } set { m_Action = value; } }
		public float			Volume					{ get { return m_Volume; } set { m_Volume = value; } }
		public float			FadeIn					{ get { return m_FadeIn; } set { m_FadeIn = value; } }
		public float			FadeOut					{ get { return m_FadeOut; } set { m_FadeOut = value; } }
		public float			Pitch					{ get { return m_Pitch; } set { m_Pitch = value; } }
		public int				Priority				{ get { return m_Priority; } set { m_Priority = value; } }
		public bool				Loop					{ get { return m_Loop; } set { m_Loop = value; } }
		public bool				UnloadClipOnStop		{ get { return m_UnloadClipOnStop; } set { m_UnloadClipOnStop = value; } }
		public bool				DestroySourceOnStop		{ get { return m_DestroySourceOnStop; } set { m_DestroySourceOnStop = value; } }
		public AudioClip		Clip					{ get { return m_Clip; } set { m_Clip = value; } }
		public AudioGroup		Group					{ get { return m_AudioGroup; } set { m_AudioGroup = value; } }
		public AudioReference	Reference				{ get { return m_AudioReference; } set { m_AudioReference = value; } }
		public Transform		Parent					{ get { return m_Parent; } set { m_Parent = value; } }
		public float			FadeOnceDuration		{ get { return m_FadeOnceDuration; } set { m_FadeOnceDuration = value; } }
		public float			ChangeVolumeDuration	{ get { return m_ChangeVolumeDuration; } set { m_ChangeVolumeDuration = value; } }
		public float			SourceMaxDistance		{ get { return m_SourceMaxDistance; } set { m_SourceMaxDistance = value; } }
		public float			SourceMinDistance		{ get { return m_SourceMinDistance; } set { m_SourceMinDistance = value; } }

		/// <summary>
		/// Key of the audio group used for replayed sound: the recorded group's reference text with
		/// Replay appended, or Replay alone when no group was recorded, so a group whose reference
		/// prints as Music maps to MusicReplay.
		/// </summary>
		private object ReplayGroupReference
		{
			get
			{
				if (m_AudioGroup)
					return m_AudioGroup.GroupReference.ToString() + "Replay";
				return "Replay";
			}
		}
		#endregion
		#region Constructor
		public RecordedEventSound()
		{
			// With this flag false, the time check in ApplyImportantAction applies to sound
			// events.
			m_ApplyInTimelessMode = false;
		}
		#endregion
		#region Override Functions
		public override void RecycleEvent()
		{
			// Puts the settings back to the same defaults the fields start with, so a pooled
			// instance reused through RecorderManager.GetEvent does not replay values from its
			// previous use.
			base.RecycleEvent();
			m_Action				= EAction.None;
			m_Volume				= 1f;
			m_FadeIn				= 0f;
			m_FadeOut				= 0f;
			m_Pitch					= 1f;
			m_Priority				= 64;
			m_Loop					= false;
			m_UnloadClipOnStop		= false;
			m_DestroySourceOnStop	= false;
			m_Clip					= null;
			m_AudioGroup			= null;
			m_Parent				= null;
			m_AudioElement			= null;
			m_FadeOnceDuration		= 0f;
			m_ChangeVolumeDuration	= 0f;
			m_SourceMaxDistance		= 500f;
			m_SourceMinDistance		= 0f;
		}
		public override void ApplyImportantAction()
		{
			base.ApplyImportantAction();
			// Skips events older than one replay step: with ReplayTime 5.00 and ElapsedTime 0.02,
			// an event stamped 4.97 is ignored while one at 4.99 plays, so when many past events
			// are applied in one frame only those inside the latest step make sound.
			float elapsed = m_ReplayManager != null ? m_ReplayManager.ElapsedTime : 0.1f;
			if (!m_ApplyInTimelessMode && m_Time < m_ReplayManager.ReplayTime - elapsed)
				return;

			switch (m_Action)
			{
				case EAction.Play:
					Play();
					break;
				case EAction.Stop:
					Stop();
					break;
				case EAction.StopLoop:
					StopLoop();
					break;
				case EAction.DestroyOnStop:
					ChangeDestroyOnLoad();
					break;
				case EAction.FadeIn:
					ImmediateFadeIn();
					break;
				case EAction.FadeOut:
					ImmediateFadeOut();
					break;
				case EAction.ChangeVolume:
					ChangeVolume();
					break;
			}

			// Handing the element forward lets a later Stop, FadeOut or ChangeVolume event act on
			// the sound this chain's Play created; without it those actions find no element and do
			// nothing.
			if (m_AudioElement)
			{
				RecordedEventSound nextEvent = m_NextRecordedEvent as RecordedEventSound;
				if (nextEvent)
					nextEvent.m_AudioElement = m_AudioElement;
			}
		}
		public override void PostReplay()
		{
			base.PostReplay();
			// DestroySourceOnStop is forced before Stop so the source is removed when the replay
			// ends, and the clip reference is dropped along with the element.
			if (m_AudioElement && m_AudioElement.Source)
			{
				m_AudioElement.DestroySourceOnStop = true;
				m_AudioElement.Stop();
				m_AudioElement = null;
				m_Clip = null;
			}
		}
		public override void PrepareFirstRecord()
		{
			base.PrepareFirstRecord();
			// Same release as PostReplay, but m_Clip is kept.
			if (m_AudioElement && m_AudioElement.Source)
			{
				m_AudioElement.DestroySourceOnStop = true;
				m_AudioElement.Stop();
				m_AudioElement = null;
			}
		}
		#endregion
		#region Functions
		private void Play()
		{
			AudioGroup group = ReplayGroup();
			// The element is built in the replay group rather than the recorded one, and nothing
			// plays if IsValid rejects the result.
			m_AudioElement = m_SoundManager.GetNewAudioElement(m_AudioReference, m_Clip, group, null);
			if (UnityEngineExtensions.IsValid(m_AudioElement, "RecordedEventSound can't reproduce the audio element recorded"))
			{
				if (m_AudioElement)
				{
					if (m_AudioElement.GameObject)
					{
						m_AudioElement.GameObject.transform.SetParent(m_Parent);
						// A spatialBlend of 0.5 mixes the AudioSource's 2D and 3D panning half and
						// half.
						m_AudioElement.Source.spatialBlend = 0.5f;
					}
					if (m_AudioElement.Source)
					{
						m_AudioElement.Source.maxDistance = m_SourceMaxDistance;
						m_AudioElement.Source.minDistance = m_SourceMinDistance;
					}
				}
				// Fades, pitch, priority, looping and stop behaviour are passed exactly as
				// recorded.
				m_SoundManager.Play(m_AudioElement, m_FadeIn, m_FadeOut, m_Pitch, m_Priority, m_Loop, m_UnloadClipOnStop, m_DestroySourceOnStop);
			}
		}
		private void Stop()
		{
			if (m_AudioElement)
				m_SoundManager.Stop(m_AudioElement);
		}
		private void StopLoop()
		{
			if (m_AudioElement)
				m_AudioElement.Loop = false;
		}
		private void ChangeDestroyOnLoad()
		{
			if (m_AudioElement)
				m_AudioElement.DestroySourceOnStop = true;
		}
		private void ImmediateFadeIn()
		{
			if (m_AudioElement)
				m_SoundManager.FadeIn(m_AudioElement, m_FadeOnceDuration);
		}
		private void ImmediateFadeOut()
		{
			if (m_AudioElement)
				m_SoundManager.FadeOut(m_AudioElement, m_FadeOnceDuration);
		}
		private void ChangeVolume()
		{
			if (m_AudioElement)
				m_SoundManager.ChangeVolume(m_AudioElement, m_Volume, m_ChangeVolumeDuration);
		}
		private AudioGroup ReplayGroup()
		{
			// Fetches the replay group, creating it on first use and fetching it again because
			// AddGroup's result is not used. Its volume then follows the recorded group's volume,
			// or 1 when none was recorded.
			AudioGroup group = m_SoundManager.GetAudioGroup(ReplayGroupReference);
			if (!group)
			{
				m_SoundManager.AddGroup(ReplayGroupReference, null);
				group = m_SoundManager.GetAudioGroup(ReplayGroupReference);
			}
			if (m_AudioGroup)
				group.Volume = m_AudioGroup.Volume;
			else
				group.Volume = 1f;
			return group;
		}
		#endregion
	}
}
