/*
 * Reactivates an AI, plays its animation and hands it on by type: rots to MoveTargetEatRot,
 * chrysalises to NewLaidState, all others to FollowPathState.
 */
using UnityEngine;
public sealed class LeavingVortexState : AIState
{
    #region Methods
    public override void Enter()
    {
        base.Enter();

        m_Owner.gameObject.SetActive(true);
        m_Owner.PlayAnimation(true);

        if(m_Owner is Rot)
            AskForNewState<MoveTargetEatRot>();
        else if(m_Owner is IChrysalis)
            AskForNewState<NewLaidState>();
        else
            AskForNewState<FollowPathState>();
    }
    #endregion Methods
}
