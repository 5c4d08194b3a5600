/*
 * Base for the states run by SimpleFSM. Each state keeps the owner it was initialized with and
 * logs its own Enter and Leave. It asks for a transition by fetching the owner's FSM and calling
 * ChangeState on it. FadeFSM checks EnterFinished and calls OnEndFadeOut around its fade.
 */
using JalbeVio;

//==================================================
public abstract class BaseState<O> : XKObject where O : IFSMOwner<O>
{
    protected O m_Owner;
    
    //-----------
    protected BaseState()
    {}
    
    //-----------
    public void Initialize(O owner)
    {
        // This is set before the parameterless Initialize call, so code run by that call can
        // already read m_Owner.
        m_Owner = owner;
        
        //-----
        this.Initialize();
    }

    //-----------
    public virtual void Enter()
    {
        XKLog.Log("State", string.Format("{0} :: Enter", GetType()));
    }
    
    //-----------
    public virtual void Leave()
    {
        XKLog.Log("State", string.Format("{0} :: Leave", GetType()));
    }

    //-----------
    public virtual void OnEndFadeOut()
    {}

    //-----------
    public virtual void DrawGizmos()
    {}

    //-----------
    public virtual void OnPause(bool paused)
    {}
    
    //-----------
    public virtual bool EnterFinished()
    {
        // FadeFSM keeps the screen covered until this returns true. The default lets the fade out
        // start on the next update.
        return true;
    }
    
    //-----------
    public bool CanGoToState(BaseState<O> state)
    {
        // This is not virtual and returns true for every target, so CheckChangeState never refuses
        // a change on this test.
        return true;
    }
    
    //-----------
    public bool Is<S>() where S : BaseState<O>
    {
        // This is an exact type match. Unlike SimpleFSM.IsInState, a subclass of S gives false
        // here.
        return GetType() == typeof(S);
    }

    //-----------
    public virtual string DebugText()
    {
        return GetType().ToString();
    }

    //-----------
    protected virtual void AskForNewState<S>() where S : BaseState<O>, new()
    {
        XKLog.Log("State", string.Format("{0} :: AskForNewState {1}", GetType(), typeof(S)));
 
        //-----
        SimpleFSM<O> fsm = m_Owner.GetFSM();
        fsm.ChangeState<S>();
    }
}
