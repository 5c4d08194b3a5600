/*
 * Routes received network messages through a base FSM state for context handling, according to
 * each message's direction. Messages bound for the server are validated on the local server and
 * sent again to clients. Messages bound for clients are passed to the user context they came from.
 * Enter and AskForExit keep m_IsOver up to date.
 */
using UnityEngine;
using JalbeVio.AdvancedFSM;
using JalbeVio.Context;
using JalbeVio.Context.Message;
using JalbeVio.Context.Const;

namespace JalbeVio.Context.State.Context
{
    public abstract class ContextBaseState : FSMState
    {
        protected ContextManager m_ContextManager;
        protected UserContext m_UserContext;


        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Shutdown()
        {
            base.Shutdown();
            m_UserContext = null;
        }

        
        public override void Enter()
        {
            base.Enter();
            m_IsOver = false;
        }

        public override void Exit()
        {
            base.Exit();
        }


        /// <summary>
        /// Returns false only for an unknown direction. A ClientToServer message that is rejected,
        /// or that arrives where the user is not the local server, is dropped but still returns
        /// true.
        /// </summary>
        public virtual bool OnNetMessage(MessageBase msg, UserContext from)
        {
            bool ok = true;

            switch (msg.NetDirection)
            {
                case ENetDirection.ClientToServer:
                    // Ok, this message was just received from the client, the server checks integrity 
                    if (m_UserContext.IsLocalServer && ValidateAction(msg, true)) // = If the msg has not been rejected
                    {
                        // The direction is flipped before resending, so receivers take the
                        // ServerToClient path and deliver the message instead of validating it
                        // again.
                        msg.NetDirection = ENetDirection.ServerToClient;
                        m_ContextManager.SendMessage(msg);
                    }
                    break;

                case ENetDirection.ServerToClient:
                case ENetDirection.ClientToClient:
                case ENetDirection.ClientToAll:
                    if (from != null)
                    {
                        from.ReceiveMessage(msg);
                    }
                    break;

                default:
                    XKLog.Log("Error", "Unhandled NetDirection: " + msg.NetDirection);
                    ok = false;
                    break;
            }

            return ok;
        }

        private bool ValidateAction(MessageBase msg, bool isServer)
        {
            bool ok = msg.CheckValidity(isServer);

            return ok;
        }


        public override void AskForExit(FSMState nextState)
        {
            base.AskForExit(nextState);
            // Asking to exit with no next state leaves m_IsOver false.
            m_IsOver = nextState != null;
        }
    }
}
