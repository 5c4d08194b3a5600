/*
 * Queues HTTP POST requests in a persisted list and sends them through CoroutineManager.
 * Initialize fetches CoroutineManager and SaveManager, registers the "PendingRequests" save file,
 * reloads the pending list from it and wraps each stored hashtable as a WWWRequest. Because
 * s_PostOnStart is true, it then starts one coroutine per pending request. Each PostCoroutine
 * sends its request's Data as JSON, reports progress, success or failure through optional
 * delegates, removes the request on success or after the fifth failure, and saves the list
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalbeVio.Data;

namespace JalbeVio
{
    //-------------------------------------------------------------------------

    public class RequestManager : ManagerBase<RequestManager>
    {
        #region Constants

        public const string c_Tag = "Request";

        /// <summary>
        /// Number of failed posts allowed for a request; when Attempt reaches this value the
        /// request is dropped.
        /// </summary>
        private const int c_MaxAttempts = 5;
        #endregion

        #region Delegates

        public delegate void OnProgressDlg(string requestRef, float progress);
        public delegate void OnSuccessDlg(string requestRef, string resText);
        public delegate void OnFailureDlg(string requestRef, string error);

        #endregion

        #region Variables

        private CoroutineManager m_CoroutineManager;
        private SaveManager m_SaveManager;
        private OnProgressDlg m_OnProgressDlg = null;
        private OnSuccessDlg m_OnSuccessDlg = null;
        private OnFailureDlg m_OnFailureDlg = null;

        private SaveFile m_SaveFile = new SaveFile("PendingRequests", SaveFile.EOutputMode.Json, 3);
        /// <summary>
        /// Holds WWWRequest items at run time, but plain Hashtables right after loading until
        /// RecreatePendingZoneRequests wraps them.
        /// </summary>
        private ArrayList m_PendingZone = new ArrayList();
        private static bool s_PostOnStart = true;
        #endregion

        #region Constructors

        private RequestManager()
        {
        }

        public static XKObject CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(RequestManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(RequestManager));
            }
            else
            {
                if (SingletonConstructor.ContainsConstructor(typeof(RequestManager)) == false)
                {
                    XKLog.Log("Warning", "RequestManager.CreateInstance() was called without being defined " +
                              "in SingletonCreator tables. This function is not meant to be used directly!");
                    SingletonConstructor.PushCreatorTable(typeof(RequestManager), new SingletonConstructor.Construct(CreateInstance));
                }

                return new RequestManager();
            }
        }

        /// <summary>
        /// Order matters: SaveManager must be fetched before RegisterSaveFile uses it, and
        /// CoroutineManager before Post starts coroutines.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            Singleton<CoroutineManager>.GetInstance(out m_CoroutineManager);
            Singleton<SaveManager>.GetInstance(out m_SaveManager);

            RegisterSaveFile();

            if (s_PostOnStart == true)
            {
                Post(false, true);
            }
        }

        #endregion

        #region Private Methods

        private void RegisterSaveFile()
        {
            m_SaveFile.AddPatternEntry("PendingZone", m_PendingZone, 0);
            m_SaveManager.RegisterSave("PendingRequests", m_SaveFile);

            // The list is replaced by the one read from the save file, so requests saved earlier
            // come back.
            m_PendingZone = (ArrayList)m_SaveFile.GetValue("PendingZone");

            RecreatePendingZoneRequests();
        }

        private void RecreatePendingZoneRequests()
        {
            for (int i = 0; i < m_PendingZone.Count; ++i)
            {
                // Items are wrapped in place. The cast throws if a stored item is not a Hashtable.
                m_PendingZone[i] = new WWWRequest((Hashtable)m_PendingZone[i]);
            }
        }

        private void Save()
        {
            m_SaveFile.SetValue("PendingZone", m_PendingZone);
            m_SaveFile.WriteSave();
        }

        private void Post(bool isDirty, bool postImmediate)
        {
            // The non-short-circuit & still gives the same result as && for bools. Posting and
            // saving exclusive of each other here: each coroutine saves when it finishes, so the
            // save happens only when nothing is posted. Initialize's call Post(false, true) on an
            // empty list therefore does nothing.
            if (m_PendingZone.Count > 0 & postImmediate == true)
            {
                for (int i = 0; i < m_PendingZone.Count; ++i)
                {
                    // All coroutines use a null reference and clearCoroutines false, so they share
                    // one ToString key without stopping one another.
                    m_CoroutineManager.StartCoroutine(PostCoroutine((WWWRequest)m_PendingZone[i]));
                }
            }
            else if (isDirty == true)
            {
                Save();
            }
        }

        private IEnumerator PostCoroutine(WWWRequest request)
        {
            // Requests with empty Data end at once and are neither removed nor saved by this
            // coroutine.
            if (request.Data.Count == 0)
            {
                yield break;
            }

            // Waits one frame first. Every later removal from m_PendingZone therefore happens
            // after Post's loop has finished.
            yield return null;

            string data = CollectionSerializer.ToJson(request.Data, true);
            string url = request.Url;
            string requestRef = request.Reference;

            XKLog.Log(c_Tag, "Request url: " + url);
            XKLog.Log(c_Tag, "Request data: " + data);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");

            // Passing a body makes WWW send a POST, with a header that marks the body as JSON. The
            // using block disposes the WWW when the coroutine ends.
            using (WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(data), headers))
            {
                while (!www.isDone)
                {
                    yield return null;

                    // Progress is reported only after a frame has passed and only once it is above
                    // zero.
                    if (m_OnProgressDlg != null && www.progress > 0.0f)
                    {
                        m_OnProgressDlg(requestRef, www.progress);
                    }
                }

                if (string.IsNullOrEmpty(www.error))
                {
                    XKLog.Log("Post", "Status: " + CollectionSerializer.ToJson(www.responseHeaders, true));
                    XKLog.Log("Post", "Message: " + www.text);

                    if (m_OnSuccessDlg != null)
                    {
                        m_OnSuccessDlg(requestRef, www.text);
                    }

                    m_PendingZone.Remove(request);
                }
                else
                {
                    XKLog.Log("Error", "Request failed - error: " + www.error);

                    if (m_OnFailureDlg != null)
                    {
                        m_OnFailureDlg(requestRef, www.error);
                    }

                    // The pre-increment means failures 1 to 4 keep the request for a later Post,
                    // and the fifth sets Attempt to 5 and drops it. This coroutine never retries
                    // on its own.
                    if (++request.Attempt == c_MaxAttempts)
                    {
                        XKLog.Log("Error", "Request could not be sent after " + request.Attempt + " attemps, request is cancelled");
                        m_PendingZone.Remove(request);
                    }
                }
            }

            // Saving after both outcomes stores the updated list and Attempt values.
            Save();
        }
        #endregion
    }

    //-------------------------------------------------------------------------
}
