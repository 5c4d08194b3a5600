/*
 * Runs an enemy's meal each frame with wander steering off. A poisoned enemy goes back to
 * MoveTargetEat, and a frozen or repelled one goes idle. Otherwise Enemy.UpdateMeal decides
 * whether it keeps eating, waits, or finishes and rests in WaitAfterDinerState. Leave switches
 * arrival steering off.
 */
using UnityEngine;

/// <summary>Eating state</summary>
public sealed class EatingState : AIState
{
    #region Fields
    /// <summary>The map.</summary>
    private static Map s_Map;
    #endregion Fields

    #region Constructors Destructors
    public EatingState()
    {
        // The map is looked up once and shared by all instances.
        if(s_Map == null)
        {
            InGameState igState = JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.GetState<InGameState>();
            s_Map = igState.MapInGame;
        }
    }
    #endregion Constructors Destructors

    #region Methods
    public override void Update()
    {
        base.Update();
        Enemy e = (Enemy) m_Owner;

        m_Owner.SteerForWander.Active = false;

        if(!e.IsPoisoned)
        {
            if(!m_Owner.IsBoolOr(AI.EAIBools.IsFrozen | AI.EAIBools.IsRepel))
            {
                Enemy.EMealState enemyMSdummy = e.UpdateMeal();
                switch(enemyMSdummy)
                {
                    case Enemy.EMealState.DishNotFinishedYet:
                        e.IsEating = true;
                        break;
                    case Enemy.EMealState.MealNotFinishedYet:
                        // OldTargetEat is the point MoveTargetEat starts its next search from.
                        e.OldTargetEat = e.TargetPosition;
                        AskForNewState<WaitState>();
                        break;
                    case Enemy.EMealState.MealFinished:

                        // Look for new target where other AIs targeted the food
                        Vector3 targetsTarget = e.RelatedSwarm.TargetSwarmToEat;
                        // The search point is moved to the owner's final depth.
                        targetsTarget.z = m_Owner.FinalPosZ;
                        // OldTargetEat only changes when a square is found; otherwise the previous
                        // one is kept.
                        if(s_Map.FindNearest(targetsTarget, Map.EGridSquareState.TargetEat_Others, Map.EGridSquareState.HasBed_Not2Chap, out targetsTarget))
                            e.OldTargetEat = targetsTarget;
                        e.IsEating = false;
                        AskForNewState<WaitAfterDinerState>();
                        break;
                }
            }
            else
                AskForNewState<IdleStateEnemy>();
        }
        else
        {
            AskForNewState<MoveTargetEat>();
        }
    }

    public override void Leave()
    {
        base.Leave();

        m_Owner.SteerArrival.Active = false;
    }
    #endregion Methods
}
