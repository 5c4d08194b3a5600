using UnityEngine;
using JalbeVio.Sound;

namespace JalbeVio.Replay
{
	/// <summary>
	/// This EventRecorder enable to call manualy a RecorderedSound.
	/// I preconise to use it to play sound in synchronisation with the replay process (beginning at the record for exemple )
	/// e.g:
	/// 	Used ManualRecord.
	/// The event is recorded at the current time.
	/// 	For a 100% replay means that you won't have wait (applied at 0s of the replay)
	/// 		Remember is already recorded so you have to Pause() the record.
	/// The event is played at the time you fixed.
	/// </summary>
	public class EventRecorderSound : EventRecorderBase
	{
		protected AudioElement		m_AudioElement;
		protected SoundManager		m_SoundManager;

		public EventRecorderSound(AudioElement element, SoundManager soundManager,
								  RecorderManager recorderManager, ReplayManager replayManager)
			: base(recorderManager, replayManager)
		{
			m_AudioElement				= element;
			m_SoundManager				= soundManager;
		}

		/// <summary>
		/// Record the event manualy (outside of the RecorderManager programmation loop).
		///
		/// You may also need to pain attention : you may need to prepare the Replay in Pause Mode or Round the first record to 0s
		/// </summary>
		/// <returns>The generated instance elements.</returns>
		/// <param name="data">The event type (play, stop) or pitch, volume (float)</param>
		public override RecordedEventBase ManualRecord(object data)
		{
			if (m_AudioElement == false)
				return null;
			
			RecordedEventSound newAction			= m_RecorderManager.GetEvent<RecordedEventSound>();
			newAction.SoundManager					= m_SoundManager;
			newAction.Group							= m_AudioElement.Group;
			newAction.Clip							= m_AudioElement.Clip;
			newAction.Reference						= m_AudioElement.Reference;
			newAction.DestroySourceOnStop			= m_AudioElement.DestroySourceOnStop;
			newAction.FadeIn						= m_AudioElement.FadeInDuration;
			newAction.FadeOut						= m_AudioElement.FadeOutDuration;
			newAction.Loop							= m_AudioElement.Loop;
			newAction.Pitch							= m_AudioElement.Pitch;
			newAction.Priority						= m_AudioElement.Priority;
			newAction.UnloadClipOnStop				= m_AudioElement.UnloadClipOnStop;
			newAction.Volume						= m_AudioElement.Volume;
			newAction.FadeOnceDuration				= m_AudioElement.FadeOnceDuration;
			newAction.ChangeVolumeDuration			= m_AudioElement.ChangeVolumeDuration;
			newAction.ApplyInTimelessMode			= m_AudioElement.PlayInTimelessReplay;
			
			if (m_AudioElement.GameObject)
				newAction.Parent					= m_AudioElement.GameObject.transform.parent;
			if (m_AudioElement.Source)
			{
				newAction.SourceMaxDistance			= m_AudioElement.Source.maxDistance;
				newAction.SourceMinDistance			= m_AudioElement.Source.minDistance;
			}

			newAction.DoNotDelete					= newAction.ApplyInTimelessMode;
			newAction.DoNotLerp						= true;
			newAction.Time							= Time.time;
			if (data is RecordedEventSound.EAction)
				newAction.Action			= (RecordedEventSound.EAction)data;
			LinkerRecordedEvent(newAction);
			return newAction;
		}
	}
}
