/*
 * Steers an enemy to a map square that Map.FindNearest returns near its last eating target, and
 * hands over to EatingState on arrival. Enter releases any previous reservation, then finds and
 * reserves the square. It records the starting squared distance and height, so Update can lower
 * the enemy as it closes in. Update re-runs Enter after a movement timeout or poison, and drops to
 * IdleStateEnemy while frozen.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Steering;

/// <summary>Move to eat target state.</summary>
public sealed class MoveTargetEat : AIState
{
    #region Constants
    private const float c_StartBrakeDistance = 20f;
    private const float c_CatchDistance = 10f;
    private const float c_UnreachTimeOut = 30f;
    #endregion Constants

    #region Fields
    /// <summary>The map.</summary>
    private static Map s_Map;

    /// <summary>1.0f / Dist(AIEntity, target)</summary>
    private float m_DistBetweenTargetAndHimReverse;

    /// <summary>The target neighbor.</summary>
    private Vector3 m_TargetNeighbor;

    /// <summary>Height between AI and targetNeighbour.</summary>
    private float m_CurrentHeight;
    #endregion Fields

    #region Constructors Destructors
    public MoveTargetEat()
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
        m_Owner.SteerForWander.Active = false;
        Enemy e = (Enemy) m_Owner;
        m_Owner.ResetReachTarget();
        m_Owner.UnreserveTargetPosition();

        SteerForArrival sfa = m_Owner.SteerArrival;
        sfa.StartBrakeDistance = c_StartBrakeDistance;
        sfa.CatchDistance = c_CatchDistance;
        sfa.Active = true;

        // If no square is found, the enemy goes back to its path.
        if(!s_Map.FindNearest(e.OldTargetEat, Map.EGridSquareState.TargetEat_Others, Map.EGridSquareState.HasBed_Not2Chap, out m_TargetNeighbor))
        {
            AskForNewState<FollowPathState>();
            return;
        }

        m_Owner.ReserveTargetPosition(m_TargetNeighbor);
        // Squared XY distance, so height falls with the square of the remaining distance.
        m_DistBetweenTargetAndHimReverse = 1f / Matht.SquareDistXY(m_Owner.Position, m_TargetNeighbor);

        sfa.Target = m_TargetNeighbor;

        m_CurrentHeight = m_Owner.Height;
    }

    public override void Update()
    {
        base.Update();
        Enemy e = (Enemy) m_Owner;

        // Hauteur de la fourmi corrigée en fonction de la distance au sol
        if(!e.IsOnTheGround)
        {
            float dist = Matht.SquareDistXY(m_Owner.Position, m_TargetNeighbor);
            // Height is the start height times current over starting squared distance. Starting 20
            // units away at height 10, it is 2.5 at 10 units and lands once below 2, about 8.9
            // units out.
            m_Owner.Height = dist * m_CurrentHeight * m_DistBetweenTargetAndHimReverse;

            if(m_Owner.Height < 2.0f)
                e.IsOnTheGround = true;
        }

        if(m_Owner.IsFrozen)
        {
            AskForNewState<IdleStateEnemy>();
            return;
        }

        if(!e.IsPoisoned)
        {
            if(m_Owner.HasReachedTarget())
            {
                AskForNewState<EatingState>();
                return;
            }

            // Check if target is progressing.
            if(m_Owner.UpdateMovingToTarget(c_UnreachTimeOut))
            {
                // Time Out we must to refresh the movement.
                m_Owner.UnreserveTargetPosition();
                // Enter is reused to find and reserve a fresh square and reset the reach tracking.
                Enter();
            }
        }
        else// Réinitialise le state
        {
            // Poison is consumed here: the flag is cleared and the search restarts from
            // OldTargetEat.
            e.IsPoisoned = false;
            Enter();
        }
    }

    public override void Leave()
    {
        base.Leave();

        m_Owner.SteerArrival.Active = false;
    }
    #endregion Methods
}
