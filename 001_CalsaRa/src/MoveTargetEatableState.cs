/*
 * Sends an AI to a map square near a random screen point and switches to WaitUndergroundState on
 * arrival; arrival steering runs from Enter until Leave.
 */
using UnityEngine;
using JalbeVio.Steering;

/// <summary>Move on target.</summary>
public sealed class MoveTargetEatableState : AIState
{
    #region Constants
    private const float c_StartBrakeDistance = 20f;
    private const float c_CatchDistance = 10f;
    private const float c_UnreachTimeOut = 30f;
    #endregion Constants

    #region Fields
    /// <summary>The map.</summary>
    private static Map s_Map;
    #endregion Fields

    #region Constructors Destructors
    public MoveTargetEatableState()
    {
        if(s_Map == null)
        {
            InGameState igState = JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
            s_Map = igState.MapInGame;
        }
    }
    #endregion Constructors Destructors

    #region Methods
    public override void Enter()
    {
        base.Enter();

        m_Owner.ResetReachTarget();
        SteerForArrival sfa = m_Owner.SteerArrival;
        sfa.StartBrakeDistance = c_StartBrakeDistance;
        sfa.CatchDistance = c_CatchDistance;
        sfa.Active = true;

        // Random position on screen
        Vector3 targetNeighbor;
        // Random point in a 1024 × 768 area at depth 31, snapped to a nearby square, which is then
        // reserved.
        Vector3 randomTarget1 = new Vector3(UnityEngine.Random.Range(0f, 1024f), UnityEngine.Random.Range(0f, 768f), 31f);
        s_Map.FindNearest(randomTarget1, Map.EGridSquareState.TargetEat_Others, Map.EGridSquareState.HasBed_Not2Chap, out targetNeighbor);
        m_Owner.ReserveTargetPosition(targetNeighbor);

        // Only the square's XY is kept: depth is 31 while underground and 21 otherwise.
        if(m_Owner.IsUnderground)
            sfa.Target = new Vector3(targetNeighbor.x, targetNeighbor.y, 31f);
        else
            sfa.Target = new Vector3(targetNeighbor.x, targetNeighbor.y, 21f);
    }

    public override void Update()
    {
        base.Update();

        if(m_Owner.HasReachedTarget())
            AskForNewState<WaitUndergroundState>();
    }

    public override void Leave()
    {
        base.Leave();

        m_Owner.SteerArrival.Active = false;
    }
    #endregion Methods
}
