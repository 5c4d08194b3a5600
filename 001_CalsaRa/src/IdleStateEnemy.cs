using UnityEngine;

/// <summary>Idle state, waits until the AI may look for food again.</summary>
public sealed class IdleStateEnemy : AIState
{
    #region Methods
    public override void Update()
    {
        base.Update();

        if(!m_Owner.IsBoolOr(AI.EAIBools.IsFrozen | AI.EAIBools.IsRepel))
        {
            if(m_Owner is Rot)
                AskForNewState<MoveTargetEatRot>();
            else
                AskForNewState<MoveTargetEat>();
        }
    }
    #endregion Methods
}
