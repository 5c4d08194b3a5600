/*
 * Polls the signed-in user and controller state once a second through two endless coroutines
 * started in Initialize, and turns each change into one of its static callbacks. Controller events
 * fire only on a transition between connected and disconnected. User tracking runs only while the
 * user is both monitored and engaged. A sign-in or a switch to another user creates a new
 * SessionId.
 */
namespace JalbeVio
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System;

    using UnityEngine;

    //////////////////////////////////////////////////////////////////////////
    // SessionManager Class
    //////////////////////////////////////////////////////////////////////////
    public sealed class SessionManager : ManagerBase<SessionManager>
    {
        //////////////////////////////////////////////////////////////////////////
        // Subtypes
        //////////////////////////////////////////////////////////////////////////
        public delegate void SessionDlg();

      
        public static SessionDlg OnUserLoggedOut;
        public static SessionDlg OnUserLoggedIn;
        public static SessionDlg OnUserChanged;

        public static SessionDlg OnHardwareMenuOpened;
        public static SessionDlg OnHardwareMenuClosed;

        public static SessionDlg OnControllerDisconnected;
        public static SessionDlg OnControllerReconnected;

        public static SessionDlg OnGameSuspended;
        public static SessionDlg OnGameResumed;

        private bool m_userEngaged = false;
        private bool m_monitorUser = false;

        
        private bool m_signingIn = false;
        private bool m_signingInAborted = false;

        /// <summary>
        /// -1 means no user, and each poll compares against this value.
        /// </summary>
        private int m_userId = -1;
        /// <summary>
        /// Starts true, so the first poll that finds no controller raises OnControllerDisconnected.
        /// </summary>
        private bool m_controllerConnected = true;

        /// <summary>
        /// Guid.Empty until the first sign-in or user change.
        /// </summary>
        public Guid SessionId = Guid.Empty;

        public string lastStatus = "";

        private SessionManager()
        {
        }


        public static new XKObject CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(SessionManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(SessionManager));
            }

            if (!SingletonConstructor.ContainsConstructor(typeof(SessionManager)))
            {
                XKLog.Log("Warning", "SessionManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(SessionManager), new SingletonConstructor.Construct(SessionManager.CreateInstance));
            }

            return new SessionManager();
        }

        public override void Initialize()
        {
            base.Initialize();

            // Each coroutine waits one second before its first check, then repeats.
            CoroutineManager.Instance.StartCoroutine(asyncUserUpdate());
            CoroutineManager.Instance.StartCoroutine(asyncControllerUpdate());
        }


        public override void Shutdown()
        {
            base.Shutdown();
        }


        public override void Update()
        {
            base.Update();
            HandleHomeButton();
        }

        public void DisengageUser()
        { 
            // Clearing engagement also stops UpdateUserId's checks until engagement is set again.
            m_userEngaged = false;
            SendGameSessionEnd();
        }

        public void SendGameSessionEnd()
        {
        }


        public void HandleHomeButton()
        {
        }
        
        IEnumerator asyncUserUpdate()
        {
            while (true)
            {
                yield return new WaitForSeconds(1.0f);
                UpdateUserId();
            }
        }

        IEnumerator asyncControllerUpdate()
        {
            while (true)
            {
                yield return new WaitForSeconds(1.0f);
                CheckControllerConnextion();
            }
        }

        private void CheckControllerConnextion()
        {
            bool controllerConnected = isControllerConnected(0);

            // Example: previous true and current false fires OnControllerDisconnected; false then
            // true fires OnControllerReconnected; an unchanged state fires nothing.
            if(!controllerConnected && m_controllerConnected)
            {
                if(OnControllerDisconnected != null)
                    OnControllerDisconnected();
            }
            else if (controllerConnected && !m_controllerConnected)
            {
                if (OnControllerReconnected != null)
                    OnControllerReconnected();
            }

            // Stored after the comparison so the next poll compares against this state.
            m_controllerConnected = controllerConnected;
        }
        
        private void UpdateUserId()
        {
            if (m_monitorUser && m_userEngaged)
            {
                int userId = m_userId;

                m_userId = _getActiveUserId();
            
                // Example: -1 to 1 is a sign-in, any id to -1 is a sign-out, 1 to 2 is a user
                // change.
                if(m_userId != userId)
                {
                    if (m_userId == -1)
                    {
                        if (OnUserLoggedOut != null)
                        {
                            OnUserLoggedOut();
                            // The user is disengaged here only when a sign-out handler is
                            // subscribed.
                            DisengageUser();
                        }
                    }
                    else if (userId == -1)
                    {
                        // The new id is made before OnUserLoggedIn runs, so handlers see it.
                        GenerateNewSessionId();

                        if (OnUserLoggedIn != null)
                            OnUserLoggedIn();
                    }
                    else
                    {
                        GenerateNewSessionId();

                        if (OnUserChanged != null)
                        {
                            OnUserChanged();
                            DisengageUser();
                        }
                    }
                }
            }
        }

        private bool isControllerConnected(int channel)
        {
            return true;
        }

        private void GenerateNewSessionId()
        {
            SessionId = Guid.NewGuid();
        }

        int _getActiveUserId()
        {
            return 1; // dummy userid
        }
    }
}
