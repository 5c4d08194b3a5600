/*
 * Holds a drone until the map is no longer dirty and its spark animation has stopped, restarting
 * the sparks while the map stays dirty. It then frees its reserved position and either turns the
 * drone off when no repairs remain or sends it to repair again. Leave hides the sparks.
 */
using UnityEngine;

public sealed class WaitDroneState : AIState
{
    private static Map s_Map;

    public WaitDroneState()
    {
        if(s_Map == null)
        {
            InGameState igState = JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
            s_Map = igState.MapInGame;
        }
    }

    public override void Update()
    {
        base.Update();

        Drone drone = (Drone) m_Owner;
        // If the map is clean but sparks are still playing, nothing happens this frame; the
        // restart below applies only while the map is dirty.
        if(!s_Map.Dirty && !drone.SparkIsPlaying())
        {
            drone.UnreserveTargetPosition();
            // Check if the drone has repair all possible block
            if(drone.QuantityRepair == 0)
            {
                drone.ResetTargetPosition();
                AskForNewState<TurnOffDroneState>();
            }
            // else : keep looking for possible target
            else
            {
                AskForNewState<MoveTargetRepairState>();
            }
            return;
        }
        else if(!drone.SparkIsPlaying())
            drone.StartAnimationsSpark();
    }

    public override void Leave()
    {
        base.Leave();
        Drone drone = (Drone) m_Owner;
        drone.ShowSparks(false);
    }
}
