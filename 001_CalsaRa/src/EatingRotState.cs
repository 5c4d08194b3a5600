/*
 * Each frame lets an enemy eat; when Eat returns true it releases its reserved position and moves
 * to MoveTargetEatRot.
 */
using UnityEngine;

/// <summary>Eating rot state</summary>
public sealed class EatingRotState : AIState
{
    #region Methods
    public override void Update()
    {
        base.Update();
        Enemy e = (Enemy) m_Owner;

        if(e.Eat())
        {
            m_Owner.UnreserveTargetPosition();
            AskForNewState<MoveTargetEatRot>();
        }
    }
    #endregion Methods
}
