using UnityEngine;

namespace JalbeVio.Replay
{
	/// <summary>
	/// Event recorder base. Contains basic functions to record an event in function of current time.
	/// It also contain a linker to make links between different event instanciated.
	/// Warning: this link may be broken at runtime because of the recycling event process.
	/// </summary>
	public class EventRecorderBase : XKObject
	{
		protected RecordedEventBase		m_PreviousRecordedEvent;
		protected RecorderManager		m_RecorderManager;
		protected ReplayManager			m_ReplayManager;

		/// <summary>
		/// Gets a value indicating whether this instance is fixed update.
		/// Do not modify this value at runtime, it is designed to be modified in the constructor.
		/// </summary>
		/// <value><c>true</c> if this instance is fixed update; otherwise, <c>false</c>.</value>
		protected bool					m_IsFixedUpdate	= true;
		public bool						IsFixedUpdate
		{
			get
			{
				return m_IsFixedUpdate;
			}
		}

		// implicit conversion to bool
        public static implicit operator bool(EventRecorderBase exists)
        {
            return exists != null;
        }

		public EventRecorderBase(RecorderManager recorderManager, ReplayManager replayManager)
		{
			m_PreviousRecordedEvent		= null;
			m_RecorderManager			= recorderManager;
			m_ReplayManager				= replayManager;
		}

		/// <summary>
		/// Link the event given to the previous recorded one by the current linker.
		/// Warning: this link may be broken at runtime because of the recycling event process.
		/// </summary>
		/// <param name="newRecordedEvent">New recorded event.</param>
		public virtual void	LinkerRecordedEvent(RecordedEventBase newRecordedEvent)
		{
			if (m_PreviousRecordedEvent != null && m_PreviousRecordedEvent.Time <= m_RecorderManager.GetRecordStartTime() && m_PreviousRecordedEvent.DoNotDelete == false)
				m_PreviousRecordedEvent	= null;
			newRecordedEvent.PreviousRecordedEvent	= m_PreviousRecordedEvent;
			if (m_PreviousRecordedEvent != null)
				m_PreviousRecordedEvent.NextRecordedEvent	= newRecordedEvent;
			m_PreviousRecordedEvent					= newRecordedEvent;
		}

		/// <summary>
		/// Record this instance.
		/// It is the automatic method called via the RecorderManager.
		/// </summary>
		/// <returns>The generated instance elements.</returns>
		public virtual RecordedEventBase Record()
		{
			RecordedEventBase newAction		= m_RecorderManager.GetEvent<RecordedEventBase>();
			BaseRecord(newAction);
			return newAction;
		}

		/// <summary>
		/// Record the event manualy (outside of the RecorderManager programmation loop).
		///
		/// You may also need to pain attention : you may need to prepare the Replay in Pause Mode or Round the first record to 0s
		/// </summary>
		/// <returns>The generated instance elements.</returns>
		/// <param name="data">Data.</param>
		public virtual RecordedEventBase ManualRecord(object data)
		{
			return Record();
		}
		
		/// <summary>
		/// Bases the record.
		/// It override the method lowly (remove links of recorded event)
		/// </summary>
		/// <param name="newAction">New action.</param>
		public virtual void BaseRecord(RecordedEventBase newAction)
		{
			newAction.Time			= Time.time;
			LinkerRecordedEvent(newAction);
		}
	}
}
