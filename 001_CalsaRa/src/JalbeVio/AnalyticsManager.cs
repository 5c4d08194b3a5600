/*
 * Singleton wrapper over Unity Analytics for the user ID, custom events and transactions. Each
 * call logs under the "Analytics" tag, sends the data, and hands the returned AnalyticsResult to
 * CheckResult, which logs failures as errors. DataBuffer exposes one reusable attribute
 * dictionary. The dictionary overload of NewEvent clears whatever dictionary it is given after
 * sending, so the buffer is empty again for the next event.
 */
using System.Collections.Generic;
using UnityEngine;
using JalbeVio;
using UnityEngine.Analytics;

namespace JalbeVio
{
    /// <summary>
    /// Analytics system integration
    /// </summary>
    public class AnalyticsManager : ManagerBase<AnalyticsManager>
    {
        private const string c_Tag = "Analytics";

        /// <summary>
        /// Initial capacity of 10. Callers share it through DataBuffer, and NewEvent empties it
        /// after each send.
        /// </summary>
        private Dictionary<string, object> m_Datas = new Dictionary<string, object>(10);

        /// <summary>
        /// Private, so instances come only through CreateInstance.
        /// </summary>
        private AnalyticsManager()
        { }

        public static XKObject CreateInstance()
        {
            // Reuses a registered instance. Otherwise it registers this method as the creator,
            // warning when it had to, and constructs a new manager.
            if(SingletonConstructor.ContainsInstance(typeof(AnalyticsManager)))
                return SingletonConstructor.GetInstanceTable(typeof(AnalyticsManager));
            if(!SingletonConstructor.ContainsConstructor(typeof(AnalyticsManager)))
            {
                XKLog.Log("Warning", "AnalyticsManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(AnalyticsManager), AnalyticsManager.CreateInstance);
            }

            return new AnalyticsManager();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

        #region GetterSetter
        public static string Tag
        {
            get
            {
                return c_Tag;
            }
        }

        // Unity
        public Dictionary<string, object> DataBuffer
        {
            get { return m_Datas; }
        }
        #endregion GetterSetter


        /// <summary>
        /// Set unique user ID
        /// </summary>
        /// <param name="id">ID</param>
        public void SetUserId(string id)
        {
            // Logged without the log-type check that the event methods use.
            XKLog.Log(c_Tag, string.Format("Setting userId to {0}", id));

            AnalyticsResult result = Analytics.SetUserId(id);
            CheckResult("SetUserId", result);
        }

        /// <summary>
        /// New custom event
        /// </summary>
        /// <param name="category">Category name</param>
        public void NewEvent(string category)
        {
            // The log-type check avoids building the message string when the tag is disabled.
            if (XKLog.IsLogTypeEnabled(c_Tag))
                XKLog.Log(c_Tag, "NewEvent " + category);

            AnalyticsResult result = Analytics.CustomEvent(category);
            CheckResult("NewEvent", result);
        }

        /// <summary>
        /// New custom event
        /// </summary>
        /// <param name="category">Category name</param>
        /// <param name="position">Event position</param>
        public void NewEvent(string category, Vector3 position)
        {
            if (XKLog.IsLogTypeEnabled(c_Tag))
                XKLog.Log(c_Tag, string.Format("NewEvent {0} {1}", category, position.ToString()));

            AnalyticsResult result = Analytics.CustomEvent(category, position);
            CheckResult("NewEvent", result);
        }

        /// <summary>
        /// New custom event
        /// </summary>
        /// <param name="category">Category name</param>
        /// <param name="datas">Custom attributes container name, value</param>
        public void NewEvent(string category, Dictionary<string, object> datas)
        {
            // A null or empty dictionary is sent as a plain category event, with a warning,
            // instead of as an attribute event.
            if ((datas == null) || (datas.Count == 0))
            {
                XKLog.Log("Warning", string.Format("call NewEvent({0}) instead", category));
                this.NewEvent(category);
                return;
            }

            if (XKLog.IsLogTypeEnabled(c_Tag))
            {
                XKLog.Log(c_Tag, "NewEvent " + category);
                XKLog.Log(c_Tag, datas);
            }

            AnalyticsResult result = Analytics.CustomEvent(category, datas);
            CheckResult("NewEvent", result);
            // Cleared after the send whatever the result, including dictionaries not obtained from
            // DataBuffer, so callers cannot rely on their entries remaining.
            datas.Clear();
        }

        public void Transaction(string productId, decimal price, string currency)
        {
            if (XKLog.IsLogTypeEnabled(c_Tag))
                XKLog.Log(c_Tag, string.Format("Transaction {0} {1} {2}", productId, price.ToString(), currency));

            // Sent without receipt data or signature.
            AnalyticsResult result = Analytics.Transaction(productId, price, currency, null, null);
            CheckResult("Transaction", result);
        }

        /// <summary>
        /// Check analytics event result
        /// </summary>
        /// <param name="method">Analytics method</param>
        /// <param name="result">Result param</param>
        private void CheckResult(string method, AnalyticsResult result)
        {
            // Any result other than Ok is logged as an error; success is logged only when the tag
            // is enabled.
            if (result != AnalyticsResult.Ok)
            {
                XKLog.Log("Error", string.Format("Analytics {0} error: {1}", method, result.ToString()));
            }
            else
            {
                if (XKLog.IsLogTypeEnabled(c_Tag))
                    XKLog.Log(c_Tag, string.Format("Analytics {0} success", method));
            }
        }
    }
}
