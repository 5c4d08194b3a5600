/*
 * Lands a drone. Enter puts it at its spawn point and plays its animation. When that animation
 * completes, the drone body is shown and the state moves to TurnOffDroneState.
 */
using UnityEngine;
using JalbeVio.Steering;

/// <summary>Call by state machine.</summary>
public sealed class LandingDroneState : AIState
{
    #region Constants
    private const float c_StartBrakeDistance = 30f;
    private const float c_CatchDistance = 10f;
    #endregion Constants

    #region Methods
    public override void Enter()
    {
        base.Enter();

        m_Owner.transform.position = m_Owner.SpawnPoint;

        m_Owner.PlayAnimation();
    }

    /// <summary>
    /// Reached through the animation callback that AIState wires up on entry.
    /// </summary>
    protected override void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        base.OnAnimationCompleted(animator, clip);

        Drone drone = (Drone) m_Owner;

        drone.DroneBody.gameObject.SetActive(true);
        AskForNewState<TurnOffDroneState>();
    }
    #endregion Methods
}
