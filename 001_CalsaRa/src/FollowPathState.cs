/*
 * Moves an enemy along its path with arrival steering, after first lifting it off the ground. It
 * leaves to attack when an ally is targeted, or to seek food once it has flown longer than its
 * HungryDuration. Arrival steering is switched on in Enter and off in Leave.
 */
using UnityEngine;
using JalbeVio.Steering;

/// <summary>Follow path to VoidFrame state.</summary>
public sealed class FollowPathState : AIState
{
    #region Constants
    private const float c_StartBrakeDistance = 10f;
    private const float c_CatchDistance = 10.0f;
    private const float c_SpeedUpShadows = 4.0f;
    private const float c_HeightThreshold = 0.8f;
    #endregion Constants

    #region Fields
    /// <summary> Couldown before the AI will go to 'eating state'.</summary>
    private float m_HungryTimer;

    /// <summary>InGame state.</summary>
    private static InGameState s_InGameState;
    #endregion Fields

    #region Methods

    #region Constructor Destructor
    public FollowPathState()
    {
        // The InGameState lookup is done once and shared by all instances.
        if(s_InGameState == null)
            s_InGameState = GameManager.Instance.GetState<InGameState>();
    }
    #endregion Constructor Destructor

    public override void Enter()
    {
        base.Enter();

        SteerForArrival sfa = m_Owner.SteerArrival;
        m_Owner.ResetReachTarget();
        sfa.Active = true;
        sfa.StartBrakeDistance = c_StartBrakeDistance;
        sfa.CatchDistance = c_CatchDistance;
        m_HungryTimer = 0.0f;
    }

    public override void Update()
    {
        base.Update();

        Enemy e = (Enemy) m_Owner;

        // Path on void
        SteerForArrival sfa = m_Owner.SteerArrival;
        // Set every frame, so a moving TargetPath is followed.
        sfa.Target = e.TargetPath;

        // Initial rising.
        if(e.IsOnTheGround)
        {
            // Height rises at 4 per second until it passes 80% of BaseHeight. With BaseHeight 10,
            // the enemy leaves the ground above 8, about 2 s after starting from 0.
            m_Owner.Height += c_SpeedUpShadows * Time.deltaTime;
            if(m_Owner.Height > m_Owner.BaseHeight * c_HeightThreshold)
                e.IsOnTheGround = false;
        }

        // Handling attack
        if(e.CanAttack)
            e.TargetAlly = s_InGameState.CheckAttackableAllies(e);
        // Allies are only queried while CanAttack is set, but a TargetAlly that is already set
        // still triggers the attack move.
        if(e.TargetAlly != null)
            AskForNewState<MoveToAttackableTargetState>();
        else
        {
            // The hunger timer only advances while no ally is targeted.
            m_HungryTimer += Time.deltaTime;
            if(m_HungryTimer > e.HungryDuration)
            {
                m_HungryTimer = 0.0f;
                // The integer Random.Range excludes its upper bound, so the enemy wants 4 or 5
                // dishes.
                e.DishCount = UnityEngine.Random.Range(4, 6);
                e.ResetEatState();
                AskForNewState<MoveTargetEat>();
            }
        }
    }

    public override void Leave()
    {
        base.Leave();

        m_Owner.SteerArrival.Active = false;
    }
    #endregion Methods
}
