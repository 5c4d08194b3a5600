/*
 * Wagon state machine; MoveToState moves the wagon along its rail, updates its laser, and switches
 * to StartFireState when a next laser exists.
 */
using JalbeVio;
using UnityEngine;
public sealed class WagonFSM : SimpleFSM<Wagon>
{
    public WagonFSM(Wagon owner)
        : base(owner)
    {
    }
}
public sealed class MoveToState : WagonState
{
    public override void Update()
    {
        base.Update();
        m_Owner.MoveOnRail();
        m_Owner.UpdateLaser();
        if (m_Owner.NextLaser != null)
        {
            AskForNewState<StartFireState>();
        }
    }
}
