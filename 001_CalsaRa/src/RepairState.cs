/*
 * Keeps a drone's three sparks shown and animating for 0.3 s, then calls Repair and moves to
 * WaitDroneState.
 */
using UnityEngine;
using JalbeVio.Steering;

public sealed class RepairState : AIState
{
    private const float c_StartBrakeDistance = 10f;
    private const float c_CatchDistance = 10f;
    private const float c_TimeOutRepair = 0.3f;

    private float m_TimeRepairIncrement;

    public override void Enter()
    {
        base.Enter();

        Drone drone = (Drone) m_Owner;
        m_TimeRepairIncrement = c_TimeOutRepair;

        // Show Spark
        drone.Spark01.gameObject.SetActive(true);
        drone.Spark02.gameObject.SetActive(true);
        drone.Spark03.gameObject.SetActive(true);

        // Play Animation
        drone.StartAnimationsSpark();
    }

    public override void Update()
    {
        base.Update();
        Drone drone = (Drone) m_Owner;

        // Relance le script
        if(!drone.SparkIsPlaying())
            drone.StartAnimationsSpark();

        m_TimeRepairIncrement -= Time.deltaTime;

        // Repair happens on the first frame the timer goes below zero.
        if(m_TimeRepairIncrement < 0f)
        {
            drone.Repair();
            AskForNewState<WaitDroneState>();
        }
    }
}
