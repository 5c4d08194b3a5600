/*
 * Sends a drone to the nearest map square found from its TargetInitial, and starts RepairState on
 * arrival. The search runs in Enter and is retried every frame while nothing is found. Steering is
 * only activated once a square is found, and Leave switches it off.
 */
using UnityEngine;
using JalbeVio.Steering;

public sealed class MoveTargetRepairState : AIState
{
    private const float c_StartBrakeDistance = 30f;
    private const float c_CatchDistance = 10f;
    private static Map s_Map;
    /// <summary>
    /// 1 once a target square was found, 0 otherwise.
    /// </summary>
    private byte m_TargetFound;

    public MoveTargetRepairState()
    {
        if(s_Map == null)
        {
            InGameState igState = JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
            s_Map = igState.MapInGame;
        }
    }

    public override void Enter()
    {
        base.Enter();

        Drone drone = (Drone) m_Owner;
        m_Owner.ResetReachTarget();
        FindTarget(drone);
    }

    public override void Update()
    {
        base.Update();

        if(m_TargetFound == 0)
        {
            Drone drone = (Drone) m_Owner;
            FindTarget(drone);
        }
        else if(m_Owner.HasReachedTarget())
        {
            AskForNewState<RepairState>();
        }
    }

    public override void Leave()
    {
        base.Leave();

        m_Owner.SteerArrival.Active = false;
    }

    private void FindTarget(Drone d)
    {
        Vector3 target;
        Map.EGridSquareState hasSpark01 = Map.EGridSquareState.HasSpark01;
        Map.EGridSquareState hasSpark = Map.EGridSquareState.HasSpark;
        bool found = s_Map.FindNearest(d.TargetInitial, hasSpark01, hasSpark, out target);
        m_TargetFound = found ? (byte)1: (byte)0;

        if(found)
        {
            // The square is set HasSpark on the map when it is chosen, before the drone gets
            // there.
            s_Map.SetState(target, Map.EGridSquareState.HasSpark, true);

            SteerForArrival sa = d.SteerArrival;
            sa.Target = target;
            sa.Active = true;
            sa.StartBrakeDistance = c_StartBrakeDistance;
            sa.CatchDistance = c_CatchDistance;
        }
    }
}
