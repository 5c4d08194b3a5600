/*
 * Dispatches events by key to EventReceiver delegates stored in m_OnNotificationTable. SendEvent
 * applies an allow-list: when m_AuthorizedEvents is non-empty, keys not in it are rejected with
 * false. ForceSendEvent skips that check. An empty allow-list lets every event through, and Clear
 * empties both the receivers and the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace JalbeVio
{
    public class NotifierManager : ManagerBase<NotifierManager>
    {
        public const string c_Tag = "Notifier";

        /// <summary>
        /// Receivers get the event's arguments as a single object array.
        /// </summary>
        public delegate void EventReceiver(params object[] parameters);

        private Hashtable m_OnNotificationTable = new Hashtable();
        private List<object> m_AuthorizedEvents = new List<object>();

		#region Constructors
		private NotifierManager() 
        { 
        }

        public static XKObject CreateInstance()
		{
			if(SingletonConstructor.ContainsInstance(typeof(NotifierManager)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(NotifierManager));
			}

			if(SingletonConstructor.ContainsConstructor(typeof(NotifierManager)) == false)
			{
				XKLog.Log("Warning", "NotifierManager.CreateInstance() was called without being defined " + 
                          "in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(NotifierManager), new SingletonConstructor.Construct(CreateInstance));
			}

			return new NotifierManager();
		}
		#endregion

		/// <summary>
		/// Only a null key throws. An unregistered key, or an entry that is not an EventReceiver,
		/// still returns true with nothing invoked.
		/// </summary>
		public bool ForceSendEvent(object eventRef, params object[] parameters)
        {
            if (eventRef == null)
            {
                throw new ArgumentException("eventRef is null");
            }

            if (m_OnNotificationTable.ContainsKey(eventRef))
            {
                XKLog.Log(c_Tag, "Sending event: " + eventRef);
                EventReceiver eventReceiver = m_OnNotificationTable[eventRef] as EventReceiver;

                if (eventReceiver != null)
                {
                    // A multicast delegate calls each subscriber in order, and an exception from
                    // one of them propagates out and skips the rest.
                    eventReceiver(parameters);
                }
            }

            return true;
        }

        public bool SendEvent(object eventRef, params object[] parameters)
        {
            if (eventRef == null)
            {
                throw new ArgumentException("eventRef is null");
            }

            // For example, with an allow-list of {A}, SendEvent(B) returns false and SendEvent(A)
            // dispatches. With an empty list both dispatch.
            if (m_AuthorizedEvents.Count > 0 && !m_AuthorizedEvents.Contains(eventRef))
            {
                return false;
            }

            return ForceSendEvent(eventRef, parameters);
        }

        /// <summary>
        /// After clearing, every event passes SendEvent.
        /// </summary>
        public void ClearAuthorizedList()
        {
            m_AuthorizedEvents.Clear();
        }

        public override void Clear()
        {
            m_OnNotificationTable.Clear();
            ClearAuthorizedList();
            base.Clear();
        }
    }
}
