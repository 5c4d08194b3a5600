using UnityEngine;
using JalbeVio.Graphics;
using JalbeVio.Sound;

namespace JalbeVio.Replay
{
	/// <summary>
	/// This EventRecorder enables to record manualy the display state of a shadow.
	/// e.g:
	/// 	Used ManualRecord.
	/// The event is recorded at the current time.
	/// The event is played at the time you fixed.
	/// </summary>
	public class EventRecorderShadow : EventRecorderBase
	{
		public EventRecorderShadow(ShadowScript shadowScript, RecorderManager recorderManager, ReplayManager replayManager)
			: base(recorderManager, replayManager)
		{
			m_ShadowScript					= shadowScript;
		}

		/// <summary>
		/// Record the event manualy (outside of the RecorderManager programmation loop).
		///
		/// You may also need to pain attention : you may need to prepare the Replay in Pause Mode or Round the first record to 0s
		/// </summary>
		/// <returns>The generated instance elements.</returns>
		/// <param name="data">The shadow display state (bool).</param>
		public override RecordedEventBase ManualRecord(object data)
		{
			RecordedEventShadow newAction		= m_RecorderManager.GetEvent<RecordedEventShadow>();
			newAction.ShadowScript				= m_ShadowScript;
			newAction.Active					= data;
			newAction.Time						= Time.time;
			newAction.DoNotDelete				= true;
			LinkerRecordedEvent(newAction);
			return newAction;
		}

		private	ShadowScript	m_ShadowScript;
	}
}
