/*
 * Flies a drone back to its TargetInitial with a speed boost. On arrival it dies if QuantityRepair
 * is zero, or otherwise goes looking for another repair.
 */
using UnityEngine;
using JalbeVio.Steering;

/// <summary>Call by state machine.</summary>
public sealed class TurnOffDroneState: AIState
{
    #region Constants
    private const float c_StartBrakeDistance = 30f;
    private const float c_CatchDistance = 10f;
    #endregion Constants

    #region Methods
    public override void Enter()
    {
        base.Enter();

        Drone drone = (Drone) m_Owner;
        m_Owner.ResetReachTarget();

        SteerForArrival sa = m_Owner.SteerArrival;
        sa.Active = true;
        sa.StartBrakeDistance = c_StartBrakeDistance;
        sa.CatchDistance = c_CatchDistance;
        sa.Target = drone.TargetInitial;
        // The +250 is added to the current MaxSpeed. Leave undoes it by resetting MaxSpeed to
        // BaseMaxSpeed, not by subtracting.
        m_Owner.MaxSpeed = m_Owner.MaxSpeed + 250f;
    }

    public override void Update()
    {
        base.Update();

        if(m_Owner.HasReachedTarget())
        {
            Drone drone = (Drone) m_Owner;

            if(drone.QuantityRepair == 0)
                drone.Die();
            else
                AskForNewState<MoveTargetRepairState>();

            return;
        }
    }

    public override void Leave()
    {
        base.Leave();

        m_Owner.SteerArrival.Active = false;
        m_Owner.MaxSpeed = m_Owner.BaseMaxSpeed;
    }
    #endregion Methods
}
