/*
 * Records gameplay as time-stamped events that a replay can play back later. Registered
 * EventRecorderBase objects are polled from LateUpdate or FixedUpdate, matching their
 * IsFixedUpdate flag, and each event they return is stored with the accumulated pause time
 * removed. With memory management on, events go into a ring of lists, each covering m_RecordTime /
 * (m_ListCount - 1) seconds. Entering a list hands its old events to per-type pools that GetEvent
 * draws from. StopRecording then unlinks events older than the rolling window start, and
 * Initialize must run first because it builds the lists and fetches the PauseManager that Register
 * calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio.Pause;

namespace JalbeVio.Replay
{
	public class RecorderManager : ManagerBase<RecorderManager>, IPausable
	{
		#region Enums
		public enum ERecordStatus
		{
			Stopped = 1,
			Paused = 2,
			Recording = 3,
		}
		#endregion
		#region Fields
		private int							m_RecordCounter;
		private int							m_FixedRecordCounter;
		protected ERecordStatus				m_RecordStatus;
		/// <summary>
		/// m_RecordStart marks the start of the rolling window and moves forward once the recording
		/// is longer than m_RecordTime, while m_StartedRecordingAt stays put and drives list
		/// switching.
		/// </summary>
		protected float						m_RecordStart;
		protected float						m_StartedRecordingAt;
		protected float						m_TimePaused;
		protected float						m_PausedAt;
		protected float						m_StoppedAtLength;
		protected int						m_IndexDoNotDelete;
		protected List<RecordedEventBase>	m_EventListGlobal;
		protected List<RecordedEventBase>[]	m_EventLists;
		protected List<RecordedEventBase>	m_EventListCurrent;
		protected Hashtable					m_EventRecycling;
		protected List<RecordedEventBase>	m_DoNotDeleteEventList;
		protected PauseManager				m_PauseManager;
		protected bool						m_SystemPaused;
		protected int						m_CurrentEventListIndex;
		protected float						m_TimeBeforeListSwitch;
		protected float						m_LastRecordTime;
		private ReplayManager				m_ReplayManager;
		/// <summary>
		/// Initial capacity of each ring list; the 600000 below is used for the single list when
		/// memory management is off from the start.
		/// </summary>
		private int							c_SplitListCapacity = 25000;
		private int							c_GlobalListCapacity = 600000;
		protected float						m_RecordTime = 7f;
		protected bool						m_AuthorizedRecord = true;
		/// <summary>
		/// Records on every Nth call of each update loop; 1 records every frame.
		/// </summary>
		protected int						m_RecordFreq = 1;
		protected List<ElementToResetForReplay>	m_ResetList = new List<ElementToResetForReplay>();
		protected List<EventRecorderBase>	m_RecorderList = new List<EventRecorderBase>();
		protected bool						m_ManageMemory = true;
		protected int						m_ListCount = 8;
		#endregion
		#region Constructor
		protected RecorderManager()
		{
		}
		public static XKObject CreateInstance()
		{
			if (SingletonConstructor.ContainsInstance(typeof(RecorderManager)))
				return SingletonConstructor.GetInstanceTable(typeof(RecorderManager));

			if (!SingletonConstructor.ContainsConstructor(typeof(RecorderManager)))
			{
				XKLog.Log("Warning", "RecorderManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(RecorderManager), new SingletonConstructor.Construct(CreateInstance));
			}
			return new RecorderManager();
		}
		#endregion
		#region Override Functions
		public override void Initialize()
		{
			// Both singletons are fetched before Register, which calls into m_PauseManager.
			Singleton<PauseManager>.GetInstance(out m_PauseManager);
			Singleton<ReplayManager>.GetInstance(out m_ReplayManager);
			Register(PauseManager.ELayer.Game);

			if (m_ManageMemory)
			{
				m_EventRecycling = new Hashtable();
				m_EventLists = new List<RecordedEventBase>[m_ListCount];
				for (int i = 0; i < m_ListCount; i++)
				{
					m_EventLists[i] = new List<RecordedEventBase>();
					m_EventLists[i].Capacity = c_SplitListCapacity;
				}
				// With fewer than two lists the ring cannot rotate and the switch interval below
				// would divide by zero, so recording falls back to one growing list.
				if (m_ListCount < 2)
				{
					m_ManageMemory = false;
					m_EventListGlobal = new List<RecordedEventBase>();
					return;
				}
				// With the defaults of 7 seconds and 8 lists, each list covers 7 / 7 = 1 second,
				// so the ring holds one second beyond the window.
				m_TimeBeforeListSwitch = m_RecordTime / (m_ListCount - 1);
				m_EventListCurrent = m_EventLists[0];
				m_DoNotDeleteEventList = new List<RecordedEventBase>();
			}
			else
			{
				m_EventListGlobal = new List<RecordedEventBase>();
				m_EventListGlobal.Capacity = c_GlobalListCapacity;
			}
		}
		public override void Update()
		{
			// Paused time is summed here and subtracted from the record times and event stamps.
			if (m_SystemPaused)
				m_TimePaused += Time.deltaTime;
		}
		public override void LateUpdate()
		{
			if (!IsRecording())
				return;
			if (!CanRecord())
			{
				StopRecording();
				return;
			}
			if (m_SystemPaused)
				return;
			// Polls frame-rate recorders only; FixedUpdate handles the fixed-step ones.
			RecordAction(false);
		}
		public override void FixedUpdate()
		{
			if (!IsRecording())
				return;
			if (!CanRecord())
			{
				StopRecording();
				return;
			}
			if (m_SystemPaused)
				return;

			// Once the recording is longer than the window, the window start advances by the step
			// length, which keeps RecordTime near m_RecordTime.
			if (RecordTime() > m_RecordTime)
				m_RecordStart += Time.deltaTime;

			if (m_ManageMemory)
			{
				// A switch happens when the position within the interval wraps: with a 1 second
				// interval, 2.98 gives 0.98, and the next step at 3.02 gives 0.02, which is
				// smaller, so the next list is entered.
				float timeInList = FullRecordTime() % m_TimeBeforeListSwitch;
				if (timeInList < m_LastRecordTime)
					SwitchEventList();
				m_LastRecordTime = timeInList;
			}
			RecordAction(true);
		}
		public override void Shutdown()
		{
			base.Shutdown();
			m_PauseManager = null;
		}
		#endregion
		#region Functions
		/// <summary>
		/// Length of the rolling window, measured from m_RecordStart minus paused time; logs an
		/// error and returns 0 when not recording.
		/// </summary>
		public float RecordTime()
		{
			if (m_RecordStatus != ERecordStatus.Recording)
			{
				XKLog.Log("Error", "There is no recording time, because the manager is not in recording state.");
				return 0f;
			}
			return Time.time - m_RecordStart - m_TimePaused;
		}
		public float FullRecordTime()
		{
			if (m_RecordStatus != ERecordStatus.Recording)
			{
				XKLog.Log("Error", "There is no recording time, because the manager is not in recording state.");
				return 0f;
			}
			// Measured from m_StartedRecordingAt, so unlike RecordTime it keeps growing after the
			// window starts to slide.
			return Time.time - m_StartedRecordingAt - m_TimePaused;
		}
		public float GetRecordStartTime()
		{
			return m_RecordStart;
		}
		public bool IsRecording()
		{
			return m_RecordStatus == ERecordStatus.Recording;
		}
		/// <summary>
		/// Hands out an event of type T, reusing a pooled one when memory management is on. Pools
		/// are keyed by exact runtime type, and the search runs from the end, stepping past entries
		/// that test false. A reused event is removed from its pool and reset with RecycleEvent.
		/// New events get both manager references, while reused ones keep those they already have.
		/// </summary>
		public T GetEvent<T>() where T : RecordedEventBase, new()
		{
			T recordedEvent = default(T);
			if (m_ManageMemory && m_EventRecycling[typeof(T)] is List<RecordedEventBase>)
			{
				List<RecordedEventBase> recycled = (List<RecordedEventBase>)m_EventRecycling[typeof(T)];
				if (recycled != null && recycled.Count > 0)
				{
					int index = recycled.Count - 1;
					while (index >= 0 && recordedEvent == null)
					{
						if (recycled[index])
							recordedEvent = recycled[index] as T;
						else
							index--;
					}
					if (recordedEvent != null)
					{
						recycled.RemoveAt(index);
						recordedEvent.RecycleEvent();
					}
				}
			}
			if (recordedEvent == null)
			{
				recordedEvent = new T();
				recordedEvent.RecorderManager = this;
				recordedEvent.ReplayManager = m_ReplayManager;
			}
			return recordedEvent;
		}
		private void RecordAction(bool isFixedUpdate)
		{
			// Each loop keeps its own counter, so with m_RecordFreq 3 the first and second calls
			// return early and the third records and resets the counter to zero.
			if (isFixedUpdate)
			{
				m_FixedRecordCounter++;
				if (m_FixedRecordCounter % m_RecordFreq != 0)
					return;
				m_FixedRecordCounter = 0;
			}
			else
			{
				m_RecordCounter++;
				if (m_RecordCounter % m_RecordFreq != 0)
					return;
				m_RecordCounter = 0;
			}

			for (int i = 0; i < m_RecorderList.Count; i++)
			{
				// Only recorders whose IsFixedUpdate matches the calling loop are polled; null
				// entries are skipped.
				if (m_RecorderList[i] != null && isFixedUpdate == m_RecorderList[i].IsFixedUpdate)
					RecordAction(m_RecorderList[i], false, null);
			}
		}
		private void RecordAction(EventRecorderBase eventRecorder, bool isManualRecord, object data)
		{
			if (eventRecorder == null)
				return;

			RecordedEventBase recordedEvent = null;
			if (isManualRecord)
				recordedEvent = eventRecorder.ManualRecord(data);
			else
				recordedEvent = eventRecorder.Record();

			if (recordedEvent != null)
			{
				// ReplayManager treats manual events as one-off important actions instead of
				// interpolating them.
				recordedEvent.ManuallyRecorded = isManualRecord;
				// Removes the pause total accumulated so far, the same amount RecordTime
				// subtracts, so paused stretches leave no gap between stamps.
				recordedEvent.Time -= m_TimePaused;
				if (m_ManageMemory)
				{
					// DoNotDelete events go to their own list, which SwitchEventList never
					// recycles.
					if (recordedEvent.DoNotDelete)
						m_DoNotDeleteEventList.Add(recordedEvent);
					else
						m_EventListCurrent.Add(recordedEvent);
				}
				else
				{
					m_EventListGlobal.Add(recordedEvent);
				}
			}
		}
		private void SwitchEventList()
		{
			// The list entered is the one filled m_ListCount - 1 switches ago, so its events fall
			// before the window. They are moved into per-type pools keyed by GetType, and the list
			// is emptied for reuse.
			m_CurrentEventListIndex = (m_CurrentEventListIndex + 1) % m_ListCount;
			m_EventListCurrent = m_EventLists[m_CurrentEventListIndex];
			for (int i = 0; i < m_EventListCurrent.Count; i++)
			{
				if (m_EventListCurrent[i])
				{
					List<RecordedEventBase> recycled = (List<RecordedEventBase>)m_EventRecycling[m_EventListCurrent[i].GetType()];
					if (recycled == null)
					{
						recycled = new List<RecordedEventBase>();
						m_EventRecycling[m_EventListCurrent[i].GetType()] = recycled;
					}
					recycled.Add(m_EventListCurrent[i]);
				}
			}
			m_EventListCurrent.Clear();
		}
		/// <summary>
		/// Walks from the front while entries are null or stamped at or before m_RecordStart, and
		/// stops at the first newer live event, so it relies on the list being in time order. Each
		/// old event is unlinked by joining its neighbours, and its slot is set to null rather than
		/// removed, so Count does not change. DoNotDelete events are stepped over and left in
		/// place.
		/// </summary>
		private void RemoveUnusedEvents(ref List<RecordedEventBase> eventList)
		{
			int index = 0;
			while (index < eventList.Count && (!eventList[index] || eventList[index].Time <= m_RecordStart))
			{
				RecordedEventBase recordedEvent = eventList[index];
				if (!recordedEvent || recordedEvent.DoNotDelete)
				{
					index++;
				}
				else
				{
					RecordedEventBase nextEvent = recordedEvent.NextRecordedEvent;
					RecordedEventBase previousEvent = recordedEvent.PreviousRecordedEvent;
					if (nextEvent != null)
						nextEvent.PreviousRecordedEvent = null;
					if (previousEvent != null)
					{
						previousEvent.NextRecordedEvent = nextEvent;
						if (nextEvent != null)
							nextEvent.PreviousRecordedEvent = previousEvent;
					}
					eventList[index] = null;
					index++;
				}
			}
		}
		public void Add(EventRecorderBase eventRecorder)
		{
			// Null and already registered recorders are ignored.
			if (eventRecorder && !m_RecorderList.Contains(eventRecorder))
				m_RecorderList.Add(eventRecorder);
		}
		public void StopRecording()
		{
			if (m_RecordStatus != ERecordStatus.Recording)
			{
				XKLog.Log("Error", "Unable to stop recording.");
				return;
			}
			// Measured from the window start without removing pause time.
			m_StoppedAtLength = Time.time - m_RecordStart;
			m_RecordStatus = ERecordStatus.Stopped;
			if (m_ManageMemory)
			{
				for (int i = 0; i < m_EventLists.Length; i++)
					RemoveUnusedEvents(ref m_EventLists[i]);
			}
			else
			{
				RemoveUnusedEvents(ref m_EventListGlobal);
			}
		}
		public void DoManualRecord(EventRecorderBase eventRecorder, object data)
		{
			RecordAction(eventRecorder, true, data);
		}
		/// <summary>
		/// Checked every frame while recording; returning false stops the recording at once.
		/// </summary>
		protected virtual bool CanRecord()
		{
			return m_AuthorizedRecord;
		}
		#endregion
		#region IPausable
		public object[] Pause(object layer)
		{
			// A single flag, so one Resume ends any number of Pause calls; no state is returned.
			m_SystemPaused = true;
			return null;
		}
		public void Register(object layer)
		{
			m_PauseManager.RegisterObject(this, layer);
		}
		public void Resume(object[] param, object layer)
		{
			m_SystemPaused = false;
		}
		#endregion
	}
}
