/*
 * Runs a stack of FSMState objects, with the top state at index 0 of m_StateStack. Queued changes
 * wait in m_NextStates as CState entries, each pairing a state with its stack, exit and queue
 * options. Each Update passes at most the head of the queue through ProceedStateChanges: lock, ask
 * displaced states to exit, drop dead or finished states, check CanMoveTo, push, recompute indices
 * and the top, then unlock. After that, every active stacked state is ticked from top to bottom.
 * Exceptions thrown in Enter or Exit are caught, mark the state dead and are passed to the static
 * ExceptionThown handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Profiling;

namespace JalbeVio.AdvancedFSM
{
	public class FSM : XKObject
	{
		/// <summary>
		/// Static handler shared by all FSM instances; it receives each exception caught from a
		/// state's Enter or Exit.
		/// </summary>
		public delegate void ExceptionThrownDlg(Exception e);
		public static ExceptionThrownDlg ExceptionThown;
		public enum EStack
		{
			Clear,			//Clear stack then Push state
			Replace,		//Replace top state then Push state
			Push,			//Push state to the top of stack
		}

		public enum EExit
		{
			DoNothing,		//Do nothing with the stopping state
			Unregister,		//Unregister the stopping state
		}

		public enum EQueue
		{
			Clear,			//Clear alll the next states queued then add that one
			Push,			//Queue that next state
		}

		public enum EMode
		{
			Immediate,			//The next state is initialized Immediately when the FSM GOES IN LIMBO (no more states to process)
			OneFrameDelay,		//The next state is initialized on the NEXT FRAME
		}

		/// <summary>
		/// Queue entry and stack slot: an FSMState plus the options that decide how it enters the
		/// stack and what happens when it leaves.
		/// </summary>
		public class CState : XKObject
		{
			private FSMState m_State;
			public FSMState State
			{
				get
				{
					return m_State;
				}
				set
				{
					// Keeps the serialized m_StateName in step with the state; assigning null
					// stores an empty string.
					m_State = value;
					m_StateName = value == null ? "" : m_State.Name;
				}
			}

			[UnityEngine.SerializeField]
			private string m_StateName = "";
			[UnityEngine.SerializeField]
			public EStack Stack;
			[UnityEngine.SerializeField]
			public EExit Exit;
			[UnityEngine.SerializeField]
			public EQueue Queue = EQueue.Push;
			/// <summary>
			/// When true and the stack is not empty, PushStateToStack inserts the state at index 0;
			/// otherwise the state is appended at the bottom.
			/// </summary>
			[UnityEngine.SerializeField]
			public bool PushOnTop = true;
		}

		public delegate void OnEnterStateDlg(FSMState state);
		public delegate void OnExitStateDlg(FSMState state);
		public delegate void OnTopStateChangedDlg(FSMState formerTopState, FSMState newTopState);
		/// <summary>
		/// These static delegates are shared by all FSM instances and are invoked after a state
		/// enters, after it exits, and when the top state changes.
		/// </summary>
		private static OnEnterStateDlg s_OnEnterState;
		private static OnExitStateDlg s_OnExitState;
		private static OnTopStateChangedDlg s_OnTopStateChanged;
		public static OnEnterStateDlg OnEnterState { get { return s_OnEnterState; } }
		public static OnExitStateDlg OnExitState { get { return s_OnExitState; } }
		public static OnTopStateChangedDlg OnTopStateChanged { get { return s_OnTopStateChanged; } }

		private string m_Name = "";
		private CState m_DefaultChange = new CState();
		private EMode m_StateChangeMode = EMode.OneFrameDelay;
		/// <summary>
		/// Registered states keyed by their reference object; UnregisterState and ClearStates(true)
		/// shut them down and remove them.
		/// </summary>
		private Hashtable m_States = new Hashtable();
		/// <summary>
		/// The update loops dereference State on each entry without a null check, so every entry
		/// must hold a state while it is listed.
		/// </summary>
		private List<CState> m_StateStack = new List<CState>();
		private List<CState> m_DeadStates = new List<CState>();
		/// <summary>
		/// Pending changes, taken first-in first-out, one per ProceedStateChanges call.
		/// </summary>
		private List<CState> m_NextStates = new List<CState>();
		private object m_Reference;
		private FSMState m_TopState;
		private bool m_ExecuteBackgroundUpdates;
		private bool m_ProcessBackgroundStateChanges = true;
		private FSMState m_Parent;
		/// <summary>
		/// Non-null only while ProceedStateChanges runs; its value is printed in the error logged
		/// for a nested call.
		/// </summary>
		private object m_ProceedingStateChanges;

		public const string c_Tag = "FSM";
		public const string c_TagDump = "FSMDump";

		public FSM(object reference, string name)
		{
			m_Name = name;
			m_Reference = reference;
			m_Reference.IsValid("FSM must have a non null reference identifier");
		}

		public FSM(object reference)
			: this(reference, reference.ToString())
		{ }

		public override void Initialize()
		{
			base.Initialize();
		}

		public override void Update()
		{
			base.Update();

			// Changes are processed only when there is no parent state, when the parent is top in
			// its hierarchy, or when both background flags are set; the stack is ticked either
			// way.
			if ((m_Parent == null) || m_Parent.IsTopStateInHierarchy ||
				(m_ExecuteBackgroundUpdates && m_ProcessBackgroundStateChanges))
			{
				ProceedStateChanges();
			}

			// update the state stack
			for (int i = 0; i < m_StateStack.Count; ++i)
			{
				if (Profiler.enabled)
				{
					BeginProfilerSample(m_StateStack[i].State.GetType() + ".Update");
				}
				// States whose XKActive is false stay on the stack but are not ticked.
				if (m_StateStack[i].State.XKActive)
					m_StateStack[i].State.Update();
				if (Profiler.enabled)
				{
					EndProfilerSample();
				}
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// update the state stack
			for (int i = 0; i < m_StateStack.Count; ++i)
			{
				if (Profiler.enabled)
				{
					BeginProfilerSample(m_StateStack[i].State.GetType() + ".FixedUpdate");
				}
				if (m_StateStack[i].State.XKActive)
					m_StateStack[i].State.FixedUpdate();
				if (Profiler.enabled)
				{
					EndProfilerSample();
				}
			}
		}

		public override void LateUpdate()
		{
			base.LateUpdate();

			// update the state stack
			for (int i = 0; i < m_StateStack.Count; ++i)
			{
				if (Profiler.enabled)
				{
					BeginProfilerSample(m_StateStack[i].State.GetType() + ".LateUpdate");
				}
				if (m_StateStack[i].State.XKActive)
					m_StateStack[i].State.LateUpdate();
				if (Profiler.enabled)
				{
					EndProfilerSample();
				}
			}
		}

		public override void OnGUI()
		{
			base.OnGUI();
			// update the state stack
			for (int i = 0; i < m_StateStack.Count; ++i)
			{
				// Unlike the update loops, the GUI and gizmo calls reach every stacked state
				// whatever its XKActive value.
				m_StateStack[i].State.OnGUI();
			}
		}

		public override void OnDrawGizmos()
		{
			base.OnDrawGizmos();
			// update the state stack
			for (int i = 0; i < m_StateStack.Count; ++i)
			{
				m_StateStack[i].State.OnDrawGizmos();
			}
		}

		public override void Shutdown()
		{
			base.Shutdown();
			ClearStates(true);
			m_Parent = null;
		}

		/// <summary>
		/// These hooks have empty bodies and are called only when Profiler.enabled is true, so a
		/// derived class can override them to open and close samples.
		/// </summary>
		protected virtual void BeginProfilerSample(string sample)
		{ }

		protected virtual void EndProfilerSample()
		{ }

		public void SetDefaultOption(EQueue queue)
		{
			m_DefaultChange.Queue = queue;
		}

		public void SetDefaultOption(EStack stack)
		{
			m_DefaultChange.Stack = stack;
		}

		public void SetDefaultOption(EExit exit)
		{
			m_DefaultChange.Exit = exit;
		}

		/// <summary>
		/// Peeks at the head of the queue without removing it; returns null when nothing is queued.
		/// </summary>
		private CState GetNextInternalState()
		{
			CState nextState = null;
			if (m_NextStates.Count > 0)
				nextState = m_NextStates[0];
			return nextState;
		}

		//Remove dead states from the queue, calling their Exit() method
		private void RemoveDeadStates()
		{
			if (m_StateStack.Count == 0)
				return;

			// for each dying state
			for (int i = 0; i < m_StateStack.Count; ++i)
			{
				CState currentState = m_StateStack[i];
				// A state counts as dead when IsDead is set or IsOver() returns true.
				if (currentState.State.IsDead || currentState.State.IsOver())
				{
					m_DeadStates.Add(currentState);
				}
			}

			// Dead entries leave the stack before any notification, so only the surviving states
			// receive OnStateWillExit and OnStateHasExited.
			for (int i = 0; i < m_DeadStates.Count; ++i)
			{
				CState state = m_DeadStates[i];
				m_StateStack.Remove(state);
			}

			for (int i = 0; i < m_DeadStates.Count; ++i)
			{
				CState deadState = m_DeadStates[i];
				for (int j = 0; j < m_StateStack.Count; ++j) //notify others we'll be exiting
				{
					m_StateStack[j].State.OnStateWillExit(deadState.State);
				}
				// With forceShutdown false, the state is unregistered only when its Exit option is
				// Unregister.
				ExitState(deadState, false);
				for (int j = 0; j < m_StateStack.Count; ++j) //idem
				{
					m_StateStack[j].State.OnStateHasExited(deadState.State);
				}

				if (OnExitState != null)
				{
					OnExitState(deadState.State);
				}

				// kill the state
				deadState.State = null;
			}
			m_DeadStates.Clear();
		}

		/// <summary>
		/// Sends AskForExit, naming the incoming state, to the states it would displace: every
		/// stacked state for Clear, only the top one for Replace, none for Push.
		/// </summary>
		private bool ManageAskForExit(CState next)
		{
			bool nextChanged = false;
			if (next != null)
			{
				switch (next.Stack)
				{
					case EStack.Clear:
						for (int i = 0; i < m_StateStack.Count; ++i)
						{
							m_StateStack[i].State.AskForExit(next.State);
						}
						break;
					case EStack.Replace:
						if (m_StateStack.Count > 0)
							m_StateStack[0].State.AskForExit(next.State);
						break;
				}
				nextChanged = true;
			}
			return nextChanged;
		}

		/// <summary>
		/// An empty stack or a Push change always passes; otherwise every stacked state must return
		/// true from CanMoveTo. For example, with three stacked states and one answering false, the
		/// entry stays queued for a later Update. When nothing is queued, each state is asked
		/// CanMoveTo(null).
		/// </summary>
		private bool MoveToNextState(CState next)
		{
			if (m_StateStack.Count == 0)
				return true;

			if (next != null && next.Stack == EStack.Push)
				return true;

			bool next_state_is_free = true;
			FSMState next_state = next == null ? null : next.State;
			for (int i = 0; i < m_StateStack.Count; ++i)
			{
				next_state_is_free &= m_StateStack[i].State.CanMoveTo(next_state);
			}
			return next_state_is_free;
		}

		private void PushStateToStack(CState next)
		{
			FSMState state = next.State;
			// A state already active is refused, and the stack dump is logged instead.
			if (state.Active)
			{
				XKLog.LBError("Error", "AdvancedFSM.PushStateToStack failed (" + m_Reference
					+ ") - " + state.Reference + " is already active in stack(" + state.StackIndex + ")!");
				LogStack();
				return;
			}

			RemoveDeadStates();

			for (int i = 0; i < m_StateStack.Count; ++i) //notify others we'll be entering
			{
				m_StateStack[i].State.OnStateWillEnter(next.State);
			}

			// On an empty stack both branches give index 0, so the new state becomes the top
			// either way.
			if ((m_StateStack.Count > 0) && (next.PushOnTop == true))
				m_StateStack.Insert(0, next);
			else
				m_StateStack.Add(next);

			if (Profiler.enabled)
			{
				BeginProfilerSample(state.GetType() + ".Enter");
			}

			try
			{
				state.OnInternalEnter();
			}
			catch (Exception e)
			{
				// A state that crashes in Enter stays stacked but marked dead; the
				// RemoveDeadStates call that follows the push in ProceedStateChanges removes it.
				XKLog.LBError("Error", state.Reference + " has crashed on Enter()\n" + e.Message + "\n" + e.StackTrace);
				state.IsDead = true;
				if (ExceptionThown != null)
				{
					ExceptionThown(e);
				}
			}

			if (Profiler.enabled)
			{
				EndProfilerSample();
			}
			// OnStateWillEnter reached only the states stacked before the push; this loop also
			// reaches the new state itself.
			for (int i = 0; i < m_StateStack.Count; ++i) //idem
			{
				m_StateStack[i].State.OnStateHasEntered(next.State);
			}

			if (OnEnterState != null)
			{
				OnEnterState(next.State);
			}
		}

		//calculate each state's stack index based stack positions / states
		private void ResetStateIndices()
		{
			// For example, a stack [A, B, C] gives A index 0, B 1 and C 2, all with top A.
			for (int i = 0; i < m_StateStack.Count; ++i)
			{
				m_StateStack[i].State.SetStackIndex(i, m_StateStack[0].State);
			}

			if (m_StateStack.Count == 0)
			{
				m_TopState = null;
			}

			// Notifications fire only when the top differs, by Equals, from the one last recorded;
			// an emptied stack clears m_TopState without notifying anyone.
			if ((m_StateStack.Count > 0) && (!m_StateStack[0].State.Equals(m_TopState)))
			{
				FSMState oldTopState = m_TopState;
				m_TopState = m_StateStack[0].State;

				if (m_Parent != null)
				{
					m_Parent.OnSubStateChanged(m_StateStack[0].State);
				}

				for (int i = 0; i < m_StateStack.Count; ++i)
				{
					m_StateStack[i].State.OnInternalTopStateChanged(m_StateStack[0].State);
				}

				if (OnTopStateChanged != null)
				{
					OnTopStateChanged(oldTopState, m_TopState);
				}
			}
		}

		private void ProceedStateChanges()
		{
			// A nested call made during a running pass is logged and rejected, so the queued
			// change waits for the next Update.
			if (m_ProceedingStateChanges != null)
			{
				XKLog.LBError("Error", "You're trying to change the state at a forbidden time (AskForExit(), IsOver() "
					+ "or Exit() for instance). The new state should be processed on next Update. - ",
					m_ProceedingStateChanges);
				return;
			}
			CState next = GetNextInternalState();
			LockStateChange(next);

			ManageAskForExit(next);
			// Because this runs after AskForExit, states that become dead or over in response are
			// removed in the same pass.
			RemoveDeadStates();

			if (MoveToNextState(next))		//if can move to next state, process state changes
			{
				// The entry leaves the queue once allowed, even if the duplicate check below
				// refuses it.
				m_NextStates.Remove(next);
				if (m_StateStack.Contains(next))
				{
					XKLog.LBError("Error", "The State Stack already contains the next state: ",
						next.State.Name);
				}
				else if (next != null)
				{
					PushStateToStack(next);
					ResetStateIndices();
					RemoveDeadStates();		//remove possible new dead states
				}
			}
			ResetStateIndices();

			UnlockStateChange();
		}

		private void LockStateChange(CState next)
		{
			if (next != null)
			{
				m_ProceedingStateChanges = next.State.Reference;
			}
			else
			{
				// With nothing queued, the lock holds the top state's reference, or a boxed true
				// on an empty stack, so the guard is non-null throughout a pass.
				m_ProceedingStateChanges = TopStateReference;
				if (m_ProceedingStateChanges == null)
				{
					m_ProceedingStateChanges = true;
				}
			}
		}

		private void UnlockStateChange()
		{
			m_ProceedingStateChanges = null;
		}

		/// <summary>
		/// Exceptions from the state's exit are logged and mark the state dead; the state is then
		/// unregistered when its Exit option is Unregister or forceShutdown is true.
		/// </summary>
		private void ExitState(CState state, bool forceShutdown)
		{
			if (Profiler.enabled)
			{
				BeginProfilerSample(state.State.GetType() + ".Exit");
			}

			try
			{
				state.State.OnInternalExit();
			}
			catch (Exception e)
			{
				XKLog.LBError("Error", state.State.Reference + " has crashed on Exit()\n" + e.Message + "\n" + e.StackTrace);
				state.State.IsDead = true;
				if (ExceptionThown != null)
				{
					ExceptionThown(e);
				}
			}

			if (Profiler.enabled)
			{
				EndProfilerSample();
			}

			switch (state.Exit)
			{
				case EExit.Unregister:
					UnregisterState(state.State.Reference);
					break;
				default:
					if (forceShutdown)
						UnregisterState(state.State.Reference);
					break;
			}
		}

		public void UnregisterState(object reference)
		{
			UnregisterState(reference, true);
		}

		public void UnregisterState(object reference, bool log)
		{
			// An unknown reference is only logged: under Error when log is true, otherwise under
			// c_Tag.
			if (m_States.Contains(reference))
			{
				FSMState state = (FSMState)m_States[reference];
				state.Fsm = null;

				if (Profiler.enabled)
				{
					BeginProfilerSample(state.GetType() + ".Shutdown");
				}

				state.Shutdown();

				if (Profiler.enabled)
				{
					EndProfilerSample();
				}

				m_States.Remove(reference);
			}
			else
			{
				XKLog.LB(log ? "Error" : c_Tag, "FSM - Reference object is not registered: ", reference);
			}
		}

		private void ClearStateList(List<CState> lst)
		{
			for (int i = 0; i < lst.Count; ++i)
			{
				lst[i].State = null;
			}

			lst.Clear();
		}

		/// <summary>
		/// Exits stacked states top first without forcing unregistration, then empties the stack,
		/// queue and dead list. When shutdown is true, every state still registered is also shut
		/// down and the table is cleared.
		/// </summary>
		public void ClearStates(bool shutdown)
		{
			for (int i = 0; i < m_StateStack.Count; ++i)
			{
				ExitState(m_StateStack[i], false);
				m_StateStack[i].State = null;
			}

			ClearStateList(m_StateStack);
			ClearStateList(m_NextStates);
			ClearStateList(m_DeadStates);

			if (shutdown)
			{
				// States unregistered by their Unregister exit above are already gone from
				// m_States, so none is shut down twice here.
				foreach (FSMState state in m_States.Values)
				{
					if (Profiler.enabled)
					{
						BeginProfilerSample(state.GetType() + ".Shutdown");
					}

					state.Shutdown();

					if (Profiler.enabled)
					{
						EndProfilerSample();
					}
				}
				m_States.Clear();
			}
		}

		public object Reference
		{
			get { return m_Reference; }
		}

		public List<CState> StateStack
		{
			get { return m_StateStack; }
		}

		//	returns the reference of the top state, which is its identifier
		public object TopStateReference
		{
			get
			{
				if (m_StateStack.Count > 0)
					return m_StateStack[0].State.Reference;
				return null;
			}
		}

		//	returns true if no states are left in the state machine
		public bool IsOver
		{
			get
			{
				return m_StateStack.Count == 0 && m_NextStates.Count == 0;
			}
		}

		//	returns the parent state of this FSM instance
		public FSMState Parent
		{
			get
			{
				return m_Parent;
			}
		}

		//	sets how state changes are done internally in the FSM
		public EMode StateChangeMode
		{
			set
			{
				m_StateChangeMode = value;
			}
		}

		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		public bool ExecuteBackgroundUpdates
		{
			get
			{
				return m_ExecuteBackgroundUpdates;
			}
		}

		public void LogStack()
		{
			// Builds the dump only when the FSMDump log type is enabled; for example, the second
			// stacked state is written as its reference followed by "at 1 - in Stack".
			if (!XKLog.IsLogTypeEnabled(c_TagDump))
				return;

			StringBuilder stream = new StringBuilder();
			for (int i = 0; i < m_StateStack.Count; ++i)
			{
				FSMState state = m_StateStack[i].State;
				stream.AppendFormat("{0} at {1} - in Stack\n", state.Reference.ToString(), i.ToString());
			}
			for (int i = 0; i < m_NextStates.Count; ++i)
			{
				FSMState state = m_NextStates[i].State;
				stream.AppendFormat("{0} at {1} - in Next\n", state.Reference.ToString(), i.ToString());
			}
			for (int i = 0; i < m_DeadStates.Count; ++i)
			{
				FSMState state = m_DeadStates[i].State;
				stream.AppendFormat("{0} at {1} - in Dead\n", state.Reference.ToString(), i.ToString());
			}
			stream.AppendFormat("FSM: {0} - Name: {1} \n", Reference.ToString(), m_Name);
			XKLog.LB(c_TagDump, stream.ToString());
		}

		/// <summary>
		/// Forwards the call to every stacked state from top to bottom, as BackToFrontInternal does
		/// for its own call.
		/// </summary>
		internal void FrontToBackInternal()
		{
			for (int i = 0; i < m_StateStack.Count; i++)
			{
				m_StateStack[i].State.FrontToBackInternal();
			}
		}

		internal void BackToFrontInternal()
		{
			for (int i = 0; i < m_StateStack.Count; i++)
			{
				m_StateStack[i].State.BackToFrontInternal();
			}
		}
	}
}
