using UnityEngine;
using JalbeVio.Graphics;

namespace JalbeVio.Replay
{
	/// <summary>
	/// This class enables to record the display state of a shadow.
	/// </summary>
	public class RecordedEventShadow : RecordedEventBase
	{
		private ShadowScript	m_ShadowScript;
		private object			m_Active;

		public object Active
		{
			set
			{
				m_Active = value;
			}
		}

		public ShadowScript ShadowScript
		{
			set
			{
				m_ShadowScript = value;
			}
		}

		public RecordedEventShadow()
		{
			// time is already reset
		}

		/// <summary>
		/// Refresh method of the recycling process. Alternate to the (forbidden) constructor  method.
		/// </summary>
		public override void	RecycleEvent()
		{
			base.RecycleEvent();
			m_Active			= null;
			m_ShadowScript		= null;
		}

		#region Replay Implementation
		/// <summary>
		/// This methods is called when the replay process is at the time where this event occured.
		/// It is called only once during an event record.
		/// </summary>
		public override void ApplyImportantAction()
		{
			base.ApplyImportantAction();
			if (m_Active != null)
				m_ShadowScript.DisplayShadow((bool)m_Active);
		}
		/// <summary>
		/// This method is called by Replay manager just before starting replay to process.
		/// You may implement your own initialisation method in this method.
		/// </summary>
		public override void PrepareFirstRecord()
		{
			base.PrepareFirstRecord();
			m_ShadowScript.RecordEventForReplay = false;
			m_ShadowScript.transform.localRotation = Quaternion.identity;
		}
		#endregion
	}
}
