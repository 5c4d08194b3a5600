/*
 * Makes an enemy strike its target ally after a short warning. Enter checks that the ally is held
 * and makes it blink. Update deals Damages through InGameState once 0.2 s have passed, then
 * returns to path following. Leave clears CanAttack.
 */
using UnityEngine;

/// <summary>Hit target state.</summary>
public sealed class HitTargetState : AIState
{
    #region Constants
    /// <summary>Time given to the AlliedEntity to know this AI is going to hit it with an attack.</summary>
    const float c_TimeToHit = 0.2f;
    #endregion Constants

    #region Fields
    /// <summary>Detailled timer.</summary>
    private float m_Timer;

    /// <summary>InGame state.</summary>
    private static InGameState s_InGameState;
    #endregion Fields

    #region Methods

    #region Constructor Destructor
    public HitTargetState()
    {
        if(s_InGameState == null)
            s_InGameState = GameManager.Instance.GetState<InGameState>();
    }
    #endregion Constructor Destructor

    public override void Enter()
    {
        base.Enter();
        Enemy e = (Enemy) m_Owner;

        // Not supposed to happen.
        IAttackableAlly alliedToAttack = e.TargetAlly;
        // A missing or free ally means nothing was reserved, so the error is logged and the enemy
        // goes back to its path.
        if(alliedToAttack == null || alliedToAttack.IsFree)
        {
            JalbeVio.XKLog.Log("Error", string.Format("HitTargetState :: Enter -> A {0} has entered {1} without any reserved InterestPoint!", e.GetType(), GetType()));
            AskForNewState<FollowPathState>();
            return;
        }

        m_Timer = c_TimeToHit;
        alliedToAttack.IsBlinking = true;
    }

    public override void Update()
    {
        base.Update();

        m_Timer -= Time.deltaTime;
        if(m_Timer <= 0.0f)
        {
            Enemy e = (Enemy) m_Owner;
            s_InGameState.HitAttackableAlly(e.TargetAlly, e.Damages);
            // Clearing the target keeps FollowPathState from moving straight back to attack.
            e.TargetAlly = null;
            AskForNewState<FollowPathState>();
        }
    }

    public override void Leave()
    {
        base.Leave();

        Enemy e = (Enemy) m_Owner;
        // With CanAttack off, FollowPathState stops querying allies until the flag is set again.
        e.CanAttack = false;
    }
    #endregion Methods
}
