/*
 * Plays recorded events back against a replay clock. While a replay is shown and not paused, each
 * Update advances the clock by the frame step times m_TimeScale and calls Apply. Apply walks
 * m_CurrentRecordedEventList, one slot per event chain, moving each slot along its chain as event
 * times pass and interpolating toward the next event. When every slot has run off the end of its
 * chain, the replay stops and ReplayStopped is sent through the NotifierManager.
 */
using System.Collections.Generic;
using UnityEngine;
using JalbeVio.Pause;

namespace JalbeVio.Replay
{
	public class ReplayManager : ManagerBase<ReplayManager>, IPausable
	{
		#region Fields
		protected float						m_ReplayTime;
		protected float						m_LastReplayTime;
		protected bool						m_ForceToApplyTillEvent;
		protected float						m_CurrentWaitingTimeAfterReplay;
		protected bool						m_ComplexReplayCamera;
		protected bool						m_ViewingReplay;
		protected Camera					m_ReplayCam;
		protected PauseManager				m_PauseManager;
		protected int						m_SystemPaused;
		protected RecorderManager			m_RecorderManager;
		protected NotifierManager			m_NotifierManager;
		protected float						m_FirstActionTime = -1f;
		protected float						m_TimeScale = 1f;
		protected bool						m_AuthorizedReplay = true;
		protected float						m_TimeToReplayBeforeDeath = 2f;
		protected float						m_WaitingTimeAfterReplay = 3f;
		protected List<RecordedEventBase>	m_CurrentRecordedEventList = new List<RecordedEventBase>();
		#endregion
		#region Properties
		public float ReplayTime
		{
			get { return m_ReplayTime; }
		}
		/// <summary>
		/// Replay time advanced since the previous Apply, which RecordedEventSound uses as its
		/// window for sounds; a negative last time gives 0.1.
		/// </summary>
		public float ElapsedTime
		{
			get
			{
				if (m_LastReplayTime < 0f)
					return 0.1f;
				return m_ReplayTime - m_LastReplayTime;
			}
		}
		/// <summary>
		/// Pauses are counted, so playback resumes only after as many Resume calls as Pause calls,
		/// and Resume never lets the count drop below zero.
		/// </summary>
		public bool IsPaused
		{
			get { return m_SystemPaused != 0; }
		}
		#endregion
		#region Constructor
		protected ReplayManager()
		{
		}
		public static XKObject CreateInstance()
		{
			if (SingletonConstructor.ContainsInstance(typeof(ReplayManager)))
				return SingletonConstructor.GetInstanceTable(typeof(ReplayManager));

			if (!SingletonConstructor.ContainsConstructor(typeof(ReplayManager)))
			{
				XKLog.Log("Warning", "ReplayManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(ReplayManager), new SingletonConstructor.Construct(CreateInstance));
			}
			return new ReplayManager();
		}
		#endregion
		#region Override Functions
		public override void Initialize()
		{
			base.Initialize();
			Singleton<NotifierManager>.GetInstance(out m_NotifierManager);
			Singleton<RecorderManager>.GetInstance(out m_RecorderManager);
			Singleton<PauseManager>.GetInstance(out m_PauseManager);
		}
		public override void Update()
		{
			if (IsPaused)
				return;
			if (!m_ViewingReplay)
				return;
			UpdateReplayTime();
			InterpolateBetweenPrevAndNext();
		}
		public override void FixedUpdate()
		{
		}
		public override void LateUpdate()
		{
		}
		public override void Shutdown()
		{
			base.Shutdown();
			m_PauseManager = null;
			m_RecorderManager = null;
		}
		#endregion
		#region Functions
		protected void UpdateReplayTime()
		{
			// A time scale of zero or less freezes the clock; with a step of 0.02 and a scale of
			// 0.5 the clock moves 0.01.
			if (m_TimeScale <= 0f)
				return;
			m_ReplayTime += Time.deltaTime * m_TimeScale;
		}
		protected void InterpolateBetweenPrevAndNext()
		{
			if (Apply())
				StopReplay();
		}
		protected bool Apply()
		{
			float replayTime = ReplayTime;
			// Stays true only if every slot is null, meaning all chains are done.
			bool finished = true;
			for (int i = 0; i < m_CurrentRecordedEventList.Count; i++)
			{
				RecordedEventBase recordedEvent = m_CurrentRecordedEventList[i];
				if (recordedEvent == null)
					continue;

				finished = false;
				if (recordedEvent.Time <= replayTime)
				{
					// The slot moves to the next event and i-- revisits it, so all events passed
					// during one long frame are applied in order before the loop moves on.
					m_CurrentRecordedEventList[i] = recordedEvent.NextRecordedEvent;
					i--;
					recordedEvent.ApplyLastImportantAction();
					// The last event of a recorded chain is applied in full, while a manual event
					// gets its important action only if it has not been applied yet.
					if (recordedEvent.NextRecordedEvent == null && !recordedEvent.ManuallyRecorded)
						recordedEvent.ApplyAction(1f);
					if (!recordedEvent.IsActionApplied && recordedEvent.ManuallyRecorded)
						recordedEvent.ApplyImportantAction();
				}
				else if (recordedEvent.PreviousRecordedEvent != null)
				{
					// Blend between the previous event and this one: with the previous at 1.0,
					// this one at 1.5 and the replay at 1.2, ratio is 0.2 / 0.5 = 0.4. DoNotLerp
					// forces 0 instead, and an event with no previous and a future time is left
					// waiting.
					float ratio = 1f;
					if (recordedEvent.Time >= replayTime)
					{
						if (recordedEvent.DoNotLerp)
							ratio = 0f;
						else
							ratio = (replayTime - recordedEvent.PreviousRecordedEvent.Time) / (recordedEvent.Time - recordedEvent.PreviousRecordedEvent.Time);
					}
					recordedEvent.ApplyLastImportantAction();
					if (!recordedEvent.ManuallyRecorded)
						recordedEvent.ApplyAction(ratio);
					if (ratio == 1f && !recordedEvent.IsActionApplied && recordedEvent.ManuallyRecorded)
						recordedEvent.ApplyImportantAction();
				}
			}
			// Kept for ElapsedTime on the next frame.
			m_LastReplayTime = m_ReplayTime;
			return finished;
		}
		public virtual void StopReplay()
		{
			// Guard so ReplayStopped is sent once per replay.
			if (!m_ViewingReplay)
				return;
			m_ViewingReplay = false;
			m_NotifierManager.SendEvent("ReplayStopped", null);
		}
		#endregion
		#region IPausable
		public object[] Pause(object layer)
		{
			m_SystemPaused++;
			return null;
		}
		public void Resume(object[] param, object layer)
		{
			m_SystemPaused--;
			if (m_SystemPaused < 0)
				m_SystemPaused = 0;
		}
		#endregion
	}
}
