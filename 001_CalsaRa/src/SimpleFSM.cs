/*
 * Generic finite-state machine that keeps one instance per state type, creating and initializing
 * each with the owner on first use. A change request is checked, flagged as in progress and handed
 * to ChangeStateInternal. Here that switches at once by leaving the old state, entering the new
 * one and clearing the flag; subclasses can delay the switch or hook in between. The owner drives
 * the machine through UpdateFSM, LateUpdateFSM and DrawGizmos, which forward to the current state.
 */
using System;
using System.Collections.Generic;
using JalbeVio;

//==================================================
public abstract class SimpleFSM<O> where O : IFSMOwner<O>
{
    protected readonly O m_Owner = default(O);
    protected BaseState<O> m_CurrentState = null;
    
    //-----
    private bool m_ChangingState = false;

    //-----
    private readonly Dictionary<Type,BaseState<O>> m_PossibleStates = new Dictionary<Type,BaseState<O>>();

    //-----------
    public BaseState<O> CurrentState {
        get {
            return m_CurrentState;
        }
    }
    
    //-----------
    public bool ChangingState {
        get {
            return m_ChangingState;
        }
    }

    //-----------
    protected SimpleFSM(O owner)
    {
        m_Owner = owner;
    }
    
    //-----------
    public void ChangeState<S>() where S : BaseState<O>, new()
    {
        S newState = GetOrCreateState<S>();

        //-----
        if(CheckChangeState(newState))
        {
            // The flag is set before the switch, so CheckChangeState notices a request made while
            // this one is still under way.
            m_ChangingState = true;

            ChangeStateInternal(newState);
        }
    }
    
    //-----------
    public virtual void UpdateFSM()
    {
        if(m_CurrentState != null){
            m_CurrentState.Update();
        }
    }
    
    //-----------
    public virtual void LateUpdateFSM()
    {
        if(m_CurrentState != null){
            m_CurrentState.LateUpdate();
        }
    }

    //-----------
    public virtual void DrawGizmos()
    {
        if(m_CurrentState == null){
            return;
        }

        m_CurrentState.DrawGizmos();
    }
    
    //-----------
    public void InitializeFSM(params BaseState<O>[] states)
    {
        if(states == null){
            return;
        }

        //-----
        for(int i=0;i<states.Length;i++)
        {
            BaseState<O> state = states[i];
            state.Initialize(m_Owner);

            Type type = state.GetType();
            // Dictionary.Add throws ArgumentException if a state of the same type is already
            // registered.
            m_PossibleStates.Add(type, state);
        }
    }
    
    //-----------
    public void InitializeFSM<S>(params BaseState<O>[] states) where S : BaseState<O>, new()
    {
        this.InitializeFSM(states);
        // If S was not among the given states, it is created here. It is then entered directly
        // through ProcessChangeState, skipping CheckChangeState and ChangeStateInternal, so
        // FadeFSM does not fade for the first state.
        S state = GetOrCreateState<S>();

        //------
        if(m_CurrentState != null)
        {
            XKLog.LogYellow("Error", string.Format("SimpleFSM :: InitializeFSM -> You have already initialized your SimpleFSM {0}. CurrentState is {1} on {2}", GetType(), m_CurrentState.GetType(), m_Owner.GetType()));
            return;
        }
        
        //-----
        ProcessChangeState(state);
    }

    //-----------
    public virtual void Shutdown()
    {
        if(m_CurrentState != null)
        {
            // Only the current state is left. The cached state instances stay registered.
            m_CurrentState.Leave();
            m_CurrentState = null;
        }
    }
    
    //-----------
    public S GetState<S>() where S : BaseState<O>
    {
        Type type = typeof(S);
        
        //-----
        if (!m_PossibleStates.ContainsKey(type)){
            // This is only logged. The indexer below then throws KeyNotFoundException.
            XKLog.Log("Error", string.Format("{0} doesn't exist in FSM", type));
        }
        
        //-----
        return (S)m_PossibleStates[type];
    }
    
    //-----------
    public bool IsInState<S>() where S : BaseState<O>
    {
        // This uses is, so a state derived from S also counts.
        return m_CurrentState != null && m_CurrentState is S;
    }
    
    //-----------
    protected virtual void ChangeStateInternal(BaseState<O> newState)
    {
        this.ProcessChangeState(newState);
    }
    
    //-----------
    protected void ProcessChangeState(BaseState<O> newState)
    {
        if(newState == null){
            throw new ArgumentNullException("newState", "You cannot change a FSM state to a null state");
        }

        string prevStateString = "";

        if(m_CurrentState != null)
        {
            // Leave runs while m_CurrentState still points at the old state.
            m_CurrentState.Leave();

            prevStateString = m_CurrentState.GetType().ToString();
            
            //------
            this.BetweenState();
        }
        else
        {
            prevStateString = "null";
        }
        
        //-----
        XKLog.Log("State", string.Format("{0} :: ChangeStateInternal -> From {1} to {2}", GetType(), prevStateString, newState.GetType()));
        
        //-----
        m_CurrentState = newState;
        
        // m_CurrentState already holds the new state when Enter runs, so a change requested inside
        // Enter starts from it.
        m_CurrentState.Enter();
        
        //-----
        this.AfterChangeState();
    }
    
    //-----------
    protected virtual void BetweenState()
    {}

    //-----------
    protected virtual void AfterChangeState()
    {
        // FadeFSM replaces this with an empty override and calls this base version itself once its
        // fade out ends.
        m_ChangingState = false;
    }
    
    //-----------
    protected S GetOrCreateState<S>() where S : BaseState<O>, new()
    {
        S state;

        //-----
        Type type = typeof(S);

        if(m_PossibleStates.ContainsKey(type))
        {
            state = (S)m_PossibleStates[type];
        }
        else
        {
            state = new S();
            // A state created on demand is initialized with the owner once and cached. Later
            // requests reuse the same instance and its fields.
            state.Initialize(m_Owner);

            //------
            m_PossibleStates.Add(type, state);
        }

        return state;
    }

    //-----------
    protected bool CheckChangeState<S>(S newState) where S : BaseState<O>, new()
    {
        if(m_CurrentState == null){
            // With no current state, the change is allowed without the other checks.
            return true;
        }
        
        //------
        if(newState == null)
        {
            XKLog.Log("Error", "newState is null");
            return false;
        }
        
        //------
        if(m_ChangingState)
        {
            // This is only a warning. A change during another change still goes ahead.
            XKLog.Log("Warning", string.Format("Ask switch from {0} to {1}. State is already changing. Maybe AskForNewState() has been called in State.Enter()", m_CurrentState.GetType(), newState.GetType()));
        }
        
        //------
        if(!m_CurrentState.CanGoToState(newState))
        {
            XKLog.Log("Error", string.Format("Cannot switch from {0} to {1}", m_CurrentState.GetType(), newState.GetType()));
            return false;
        }
        
        return true;
    }
}
