using UnityEngine;

namespace JalbeVio.Replay
{
	/// <summary>
	/// This class is the main class for recorded event.
	/// </summary>
public class RecordedEventBase : XKObject
	{
		protected float					m_Time;
		protected bool					m_IsActionApplied			= false;
		protected bool					m_ManuallyRecorded			= false;		// Pausing is a Manual Record but with an "ImportantAction" by default
		// optimisation:
		// 		- important linked RecordedEvents,
		// 		- linked to destroyed instance only.
		protected RecordedEventBase		m_PreviousRecordedEvent;				// Breaks too.
		protected RecordedEventBase		m_NextRecordedEvent;					// Breaks too.
		protected bool					m_DoNotDelete				= false;		// Keep last event even if it is oldest than RecordStartTime.
		protected bool					m_DoNotLerp					= false;

		protected RecorderManager		m_RecorderManager;
		protected ReplayManager			m_ReplayManager;

		/// <summary>
		/// Gets the time from the beginning of replay (when this event will be processed).
		/// </summary>
		/// <value>The time.</value>
		public float					Time
		{
			get
			{
				return m_Time;
			}
			set
			{
				m_Time				= value;
			}
		}

		public bool					IsActionApplied
		{
			get
			{
				return m_IsActionApplied;
			}
		}

		public RecordedEventBase	PreviousRecordedEvent
		{
			get
			{
				return m_PreviousRecordedEvent;
			}
			set
			{
				m_PreviousRecordedEvent = value;
			}
		}
		public RecordedEventBase	NextRecordedEvent
		{
			get
			{
				return m_NextRecordedEvent;
			}
			set
			{
				m_NextRecordedEvent = value;
			}
		}
		public bool					DoNotDelete
		{
			get
			{
				return m_DoNotDelete;
			}
			set
			{
				m_DoNotDelete = value;
			}
		}
		public bool					DoNotLerp
		{
			get
			{
				return m_DoNotLerp;
			}
			set
			{
				m_DoNotLerp = value;
			}
		}
		public bool					ManuallyRecorded
		{
			get
			{
				return m_ManuallyRecorded;
			}
			set
			{
				m_ManuallyRecorded = value;
			}
		}
		public RecorderManager		RecorderManager
		{
			set
			{
				m_RecorderManager	= value;
			}
		}

		public ReplayManager		ReplayManager
		{
			set
			{
				m_ReplayManager		= value;
			}
		}

		// implicit conversion to bool
        public static implicit operator bool(RecordedEventBase exists)
        {
            return exists != null;
        }

		public RecordedEventBase()
		{
			// do nothing.
		}

		/// <summary>
		/// Refresh method of the recycling process. Alternate to the (forbidden) constructor  method.
		/// </summary>
		public virtual void	RecycleEvent()
		{
			m_Time						= 0f;
			m_IsActionApplied			= false;
			m_ManuallyRecorded			= false;
			m_PreviousRecordedEvent		= null;
			if (m_NextRecordedEvent)
				m_NextRecordedEvent.PreviousRecordedEvent		= null;
			m_NextRecordedEvent			= null;
			m_DoNotDelete				= false;
			m_DoNotLerp					= false;
		}

		/// <summary>
		/// Gets the index in the Linked List. Only for debugging.
		/// This method parse the linked list until the first element.
		/// </summary>
		/// <returns>The index.</returns>
		public int GetIndex()
		{
			int	i	= 0;
			RecordedEventBase step = this;
			while (step != null)
			{
				step = step.m_PreviousRecordedEvent;
				++i;
			}
			return --i;
		}

		/// <summary>
		/// If Timeless mode is on, you have just to activate the last important action (where DoNotDelete is true) of each elements..
		/// You will only have the last state for a selected element.
		///
		/// Try to use manuals records such as Pause Replay, Recorded Sound...
		/// </summary>
		/// <param name="t">Percentage of replay processed.</param>
		public virtual void	ApplyAction(float t)
		{
			// Do nothing if the current replay time is not between this item in the linked list
			// Or if current replay time is not reached this event.
		}

		public virtual void	ApplyImportantAction()
		{
			m_IsActionApplied			= true;
		}
		public virtual void	ApplyLastImportantAction()
		{
			if (m_PreviousRecordedEvent != null && m_PreviousRecordedEvent.m_IsActionApplied == false)
			{
				m_PreviousRecordedEvent.ApplyLastImportantAction();
				if (m_PreviousRecordedEvent.m_ManuallyRecorded)
					m_PreviousRecordedEvent.ApplyImportantAction();
			}
		}

		public virtual void	PrepareFirstRecord()
		{

		}
		public virtual void	PrepareLastRecord()
		{
				
		}

		/// <summary>
		/// This method is called by Replay manager just before starting replay to process.
		/// You may implement your own initialisation method in this method.
		/// </summary>
		public virtual void PrepareForReplay()
		{

		}

		/// <summary>
		/// This method is called by Replay manager after replay process.
		/// You may implement your own flush method in this method.
		/// </summary>
		public virtual void PostReplay()
		{

		}

		public virtual void	ResetImportantAction()
		{
			m_IsActionApplied = false;
		}

		public bool ApplyInTimelessMode
		{
			get
			{
				return m_ApplyInTimelessMode;
			}
			set
			{
				m_ApplyInTimelessMode	= value;
			}
		}

		protected bool	m_ApplyInTimelessMode	= true;
	}
}
