using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.AdvancedFSM
{
  public class FSMState : XKObject
  {
    public new const string c_Tag = "FSMState";
    private static Hashtable s_ExchangeTable = new Hashtable();
    
    protected string m_Name;
    private object m_Reference;
    private int m_StackIndex;
    private bool m_Active;
    // If true, will ask the fsm to move to a next state.
    protected bool m_IsOver;
    protected bool m_NeedToExit;

    // Fsm link - First initialized when it is added in a FSM object
    private FSM m_Fsm;
    // Sub Fsm - Used to store and access the fsm by its reference
    private Dictionary<object, FSM> m_SubFsm = new Dictionary<object, FSM>();
    // Sub Fsm - Used to ease the iterations udpates automatically
    private List<FSM> m_SubFsmList = new List<FSM>();
    private float m_StateTime;
    private bool m_IsDead;


    //----------------------------- Public methods -------------

    //
    // Inherited xkobject method.
    //
    public override void Initialize()
    {
      base.Initialize();
      
      m_Reference.IsValid("FSMState.Reference");
      m_Name = GetType() + " - " + m_Reference.GetType() + "." + m_Reference;
    }
    
    //
    // Inherited from xkobject, can be overrided.
    //
    public override void Shutdown()
    {
      ClearSubFsms(true);
      m_Fsm = null;
      base.Shutdown();

      XKLog.LB(c_Tag, "Shutdown: ", m_Name);
    }
    
    //
    // Clear the state
    //
    public override void Reset()
    {
      base.Reset();

      XKLog.LB(c_Tag, "Reset: ", m_Name);
    }
    
    //
    // Never called on a background state, unless it is sent to front.
    //
    public virtual void Enter()
    {
      XKLog.LB(c_Tag, "Enter: ", m_Name);
      LoadDataFromExchangeTable();
    }

    //
    //  Never called on a background state, unless it is sent to front.
    //
    public virtual void Exit()
    {
      XKLog.LB(c_Tag, "Exit: ", m_Name);
      UnloadDataFromExchangeTable();
    }
    
    //
    // Called when a new state is comming to the top of the stack.
    // This new state can be this one (!), or a sub-state.
    //
    public virtual void OnStateWillEnter(FSMState enteringState)
    {
    }
    
    //
    // Called when a new state has already comme to the top of the stack.
    // This new state can be this one (!), or a sub-state, and it has passed
    // the construction and Enter() method.
    //
    public virtual void OnStateHasEntered(FSMState enteringState)
    {
    }

	  public virtual void OnStateWillExit(FSMState exitingState)
	  {
	  }

    public virtual void OnStateHasExited(FSMState exitingState)
    {
    }

    //
    // Force to leave a state.
    //
    public virtual void AskForExit(FSMState nextState)
    {
      XKLog.LB(c_Tag, "AskForExit: ", m_Name, "\nnextState: ", (nextState == null) ? "null" : nextState.Name);
      m_NeedToExit = true;
    }
    
    public virtual bool CanMoveTo(FSMState nextState)
    {
      return nextState != null;
    }

    public virtual bool IsOver()
    {
      return m_IsOver;
    }
    
    //
    // Inherited method
    //
    public override void Update()
    {
      base.Update();

      bool isTopState = (IsTopStateInHierarchy == true);
      m_StateTime += Time.deltaTime;

      if (isTopState == true)
      {
        FrontUpdate();
      }
      else
      {
        BackgroundUpdate();
      }
      
      // Actives sub-fsm we want
      for (int i = 0; i < m_SubFsmList.Count; ++i)
      {
        // On and we need it?
        if (m_SubFsmList[i].XKActive == true)
        {
          if (isTopState == true || m_SubFsmList[i].ExecuteBackgroundUpdates == true)
          {
            m_SubFsmList[i].Update();
          }
        }
      }
    }
    
    //
    // Inherited method
    //
    public override void FixedUpdate()
    {
      base.FixedUpdate();

      bool isTopState = (IsTopStateInHierarchy == true);
      if (isTopState == true)
      {
        FrontFixedUpdate();
      }
      else
      {
        BackgroundFixedUpdate();
      }
      
      // Actives sub-fsm we want
      for (int i = 0; i < m_SubFsmList.Count; ++i)
      {
        // On and we need it?
        if (m_SubFsmList[i].XKActive == true)
        {
          if (isTopState == true || m_SubFsmList[i].ExecuteBackgroundUpdates == true)
          {
            m_SubFsmList[i].FixedUpdate();
          }
        }
      }
    }
    
    //
    // Inherited method
    //
    public override void LateUpdate()
    {
      base.LateUpdate();

      bool isTopState = (IsTopStateInHierarchy == true);
      if (isTopState == true)
      {
        FrontLateUpdate();
      }
      else
      {
        BackgroundLateUpdate();
      }
      
      // Actives sub-fsm we want
      for (int i = 0; i < m_SubFsmList.Count; ++i)
      {
        // On and we need it?
        if (m_SubFsmList[i].XKActive == true)
        {
          if (isTopState == true || m_SubFsmList[i].ExecuteBackgroundUpdates == true)
          {
            m_SubFsmList[i].LateUpdate();
          }
        }
      }
    }
    
    //
    // Specific update when the state is on top of the stack
    //
    public virtual void FrontUpdate()
    {
    }
    
    //
    // Specific update when the state is on top of the stack
    //
    public virtual void FrontFixedUpdate()
    {
    }
    
    //
    // Specific update when the state is on top of the stack
    //
    public virtual void FrontLateUpdate()
    {
    }
    
    //
    // Specific update when the state is not on top of the stack
    //
    public virtual void BackgroundUpdate()
    {
    }
    
    //
    // Specific update when the state is not on top of the stack
    //
    public virtual void BackgroundFixedUpdate()
    {
    }
    
    //
    // Specific update when the state is not on top of the stack
    //
    public virtual void BackgroundLateUpdate()
    {
    }
    
    public override void OnGUI()
    {
      base.OnGUI();

      for (int i = 0; i < m_SubFsmList.Count; ++i)
      {
        m_SubFsmList[i].OnGUI();
      }
    }
    
    public override void OnDrawGizmos()
    {
      base.OnDrawGizmos();

      for (int i = 0; i < m_SubFsmList.Count; ++i)
      {
        m_SubFsmList[i].OnDrawGizmos();
      }
    }

    //
    // Write a value to the general exchange table.
    //
    public static void WriteValue(object key, object value)
    {
      s_ExchangeTable[key] = value;
    }

    //
    // Effacer les fsm
    //
    protected void ClearSubFsms(bool shutdown)
    {
      if (shutdown == true)
      {
        for (int i = 0; i < m_SubFsmList.Count; ++i)
        {
          m_SubFsmList[i].Shutdown();
        }
      }

      m_SubFsm.Clear();
      m_SubFsmList.Clear();

      XKLog.LB(c_Tag, "ClearSubFsms: ", m_Name);
    }
    
    protected virtual void LoadDataFromExchangeTable()
    {
    }
    
    protected virtual void UnloadDataFromExchangeTable()
    {
    }

    
    //----------------------- Internal methods ------------------------------
    // Seules les FSM ont le droit de toucher a ces variables
    // ,en principe
    internal FSM Fsm { set { m_Fsm = value; } }

    public int StackIndex { get { return m_StackIndex; } }

    public bool IsTopStateInHierarchy { get { return m_StackIndex == 0 && (m_Fsm.Parent == null || m_Fsm.Parent.IsTopStateInHierarchy); } }

    public object Reference { get { return m_Reference; } }
    public bool Active { get { return m_Active; } }

    //
    // This is an internal method that can be called by the fsm only.
    //
    internal void SetStackIndex(int newStackIndex, FSMState topState)
    {
      // Pas de changement, on arrete tout ici!
      if (newStackIndex == m_StackIndex)
      {
        return;
      }

      if (m_StackIndex != -1 && newStackIndex != -1)
      {
        // This state will go in background, fire FrontToBack()
        if (m_StackIndex == 0)
        {
          FrontToBackInternal();
        }
        // This state will go to foreground, fire BackToFront()
        else if (newStackIndex == 0)
        {
          BackToFrontInternal();
        }
      }

      m_StackIndex = newStackIndex;
    }
    
    internal void OnInternalEnter()
    {
      m_Active      = true;
      m_IsOver      = false;
      m_IsDead      = false;
      
      m_StateTime   = 0.0f;

      Enter();
    }
    
    internal void OnInternalExit()
    {
      Exit();
      
      m_Active       = false;
      m_NeedToExit   = false;
      m_StackIndex   = -1;
    }
    
    //
    // Method called when the top state of the fsm has changed.
    //
    internal void OnInternalTopStateChanged(FSMState topState)
    {
      OnTopStateChanged(topState);
    }

    internal string Name { get { return m_Name; } }

    internal bool IsDead
    {
      get { return m_IsDead; }
      set { m_IsDead = value; }
    }
    //
    // Called when the state goes to background.
    //
    protected virtual void FrontToBack()
    {
      XKLog.LB(c_Tag, "FrontToBack: ", m_Name);
    }
    
    //
    // Called when the state goes to foreground.
    //
    protected virtual void BackToFront()
    {
      XKLog.LB(c_Tag, "BackToFront: ", m_Name);
    }
    
    //
    // Event called when the state at the top of the hierarchy has changed.
    //
    protected virtual void OnTopStateChanged(FSMState topState)
    {
      XKLog.LB(c_Tag, "OnTopStateChanged: ", m_Name, "\ntopState: ", (topState == null) ? "null" : topState.Name);
    }
    
    public virtual void OnSubStateChanged(FSMState topState)
    {
      if(m_Fsm.Parent != null)
        m_Fsm.Parent.OnSubStateChanged(topState);
    }
    
    // Internal method, called by a parent state when it goes to background
    internal void FrontToBackInternal()
    {
      FrontToBack();
      
      if (m_SubFsmList != null)
      {
        for (int i = 0; i < m_SubFsmList.Count; ++i)
        {
          m_SubFsmList[i].FrontToBackInternal();
        }
      }
    }
    
    // Internal method, called by a parent state when it goes to foreground
    internal void BackToFrontInternal()
    {
      BackToFront();
      
      if (m_SubFsmList != null)
      {
        for (int i = 0; i < m_SubFsmList.Count; ++i)
        {
          m_SubFsmList[i].BackToFrontInternal();
        }
      }
    }
  }
}
