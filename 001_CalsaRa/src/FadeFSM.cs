/*
 * Extends SimpleFSM so that each state change happens behind a full-screen fade. A request only
 * records the target and starts fading the fader in. The old state is left and the new one entered
 * while the screen is covered, and the fade out starts once the new state reports EnterFinished.
 * UpdateFSM advances this fade-phase machine by one step per frame. The current state's own
 * Update, LateUpdate and gizmos run only in the idle EndFadeOut phase.
 */
using UnityEngine;
using JalbeVio;

//==================================================
public abstract class FadeFSM<O,F> : SimpleFSM<O> where O : IFSMOwner<O> where F : IFadable
{
    public enum EFadeState : byte
    {
        FadingIn = 0,
        WaitFadeIn,
        EndFadeIn,

        FadingOut,
        WaitFadeOut,
        EndFadeOut
    }

    private readonly F m_Fader = default(F);
    
    /// <summary>
    /// EndFadeOut is the idle phase, and it is the only phase in which a new fade can start.
    /// </summary>
    private EFadeState m_FadeState = EFadeState.EndFadeOut;

    private float m_Timer = 0;
    
    /// <summary>
    /// Every request overwrites this. The value read at WaitFadeIn is the one entered, so a request
    /// made after WaitFadeIn is not entered by the current fade.
    /// </summary>
    protected BaseState<O> m_NextState = null;
    
    private bool m_NeedActivity = false;

    //-----------
    public F Fader {
        get {
            return m_Fader;
        }
    }
    
    //-----------
    public bool NeedActivity
    {
        set {
            m_NeedActivity = value;
        }
    }

    //-----------
    protected FadeFSM(O owner, F fader) : base(owner)
    {
        m_Fader = fader;
    }
    
    //-----------
    public override void UpdateFSM()
    {
        // The timer counts down only while it is non-negative. After a fade ends it stays below
        // zero until ChangeStateInternal or EndFadeIn resets it.
        if(m_Timer >= 0){
            m_Timer -= Time.deltaTime;
        }

        switch(m_FadeState)
        {
            case EFadeState.FadingIn:
            if(m_Timer < 0){
                this.SetState(EFadeState.WaitFadeIn);

                m_Fader.Alpha = 1;
                m_Fader.EndFadingIn();

                OnStartChangeState();
            }else{
                // Alpha rises from 0 to 1 as the timer runs out. For example, with FadeDuration
                // 0.5 and 0.2 s left, alpha is 1 - 0.4 = 0.6.
                m_Fader.Alpha = 1 - m_Timer / this.FadeDuration;
            }
            break;

            case EFadeState.WaitFadeIn:
            this.SetState(EFadeState.EndFadeIn);
            
            // ProcessChangeState calls AfterChangeState, which this class leaves empty.
            // ChangingState therefore stays true until WaitFadeOut.
            this.ProcessChangeState(m_NextState);
            break;

            case EFadeState.EndFadeIn:
            // The screen stays black for as many frames as the new state needs.
            if (m_CurrentState.EnterFinished()){
                OnEndChangeState();

                this.SetState(EFadeState.FadingOut);
                m_Timer = this.FadeDuration;

                m_Fader.StartFadingOut();
            }
            break;

            case EFadeState.FadingOut:
            if(m_Timer < 0){
                this.SetState(EFadeState.WaitFadeOut);

                m_Fader.Alpha = 0;
                m_Fader.EndFadingOut();
            }else{
                m_Fader.Alpha = m_Timer / this.FadeDuration;
            }
            break;

            case EFadeState.WaitFadeOut:
            // SimpleFSM's version clears ChangingState, which the empty override here skips.
            base.AfterChangeState();

            this.SetState(EFadeState.EndFadeOut);
            m_CurrentState.OnEndFadeOut();
            break;

            case EFadeState.EndFadeOut:
            base.UpdateFSM();
            break;
        }
    }
    
    //-----------
    public override void LateUpdateFSM()
    {
        if(m_FadeState == EFadeState.EndFadeOut){
            base.LateUpdateFSM();
        }
    }

    //-----------
    public override void DrawGizmos()
    {
        if(m_FadeState == EFadeState.EndFadeOut){
            base.DrawGizmos();
        }
    }

    //-----------
    protected override void ChangeStateInternal(BaseState<O> newState)
    {
        m_NextState = newState;
        
        // If a fade is already running, only m_NextState changes and no new fade starts.
        if(m_FadeState == EFadeState.EndFadeOut)
        {
            this.SetState(EFadeState.FadingIn);

            m_Timer = this.FadeDuration;
            
            m_Fader.Alpha = 0;
            
            m_Fader.StartFadingIn();
        }
    }
    
    //-----------
    protected override void AfterChangeState()
    {}

    //-----------
    protected virtual void OnStartChangeState()
    {
        if(m_NeedActivity){
            Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
            Handheld.StartActivityIndicator();
        }
    }
    
    //-----------
    protected virtual void OnEndChangeState()
    {
        // The flag is cleared here, so NeedActivity must be set again for each change.
        if(m_NeedActivity){
            m_NeedActivity = false;
            Handheld.StopActivityIndicator();
        }
    }
    
    //-----------
    private void SetState(EFadeState state)
    {
        XKLog.Log("State", string.Format("{0} {1} -> {2}", GetType(), m_FadeState.ToString(), state.ToString()));

        //-----
        m_FadeState = state;
    }

    //-----------
    protected abstract float FadeDuration { get;}
}
