/*
 * Gives an enemy one chance per spawn to turn into a chrysalis of type T after a random delay.
 * Spawn rolls against ProbabilityToEvolve and, on success, arms a countdown drawn between the
 * child's minimum and maximum times. OnUpdate runs that countdown down each frame and calls Evolve
 * when it reaches zero. Evolve replaces this enemy with a T at the same position, or retries later
 * when the position is off the map. The armed state is one bit of the inherited m_BoolsMask, set
 * and cleared through SetBool.
 */
using static AI;
using System;
using UnityEngine;
using JalbeVio;

public abstract class EvolvableEnemy<T> : Enemy where T : Enemy, IChrysalis
{
    #region Statics

    /// <summary>
    /// Values start at bit 16 of the mask, so ShouldEvolve is bit 17.
    /// </summary>
    [Flags]
    public enum EEvolvableEnemyBools
    {
        None        = 0,
        ParentCount = 1 << 16,
        ShouldEvolve= ParentCount << 1,
        Count       = ShouldEvolve + 1,
    }

    /// <summary>
    /// Default evolution chance of 0.2: about one spawn in five evolves unless a child overrides
    /// ProbabilityToEvolve.
    /// </summary>
    private const float c_ChanceToEvolve = 2e-1f;

    #endregion

    #region Members

    /// <summary>
    /// Seconds left before Evolve runs; it only means something while ShouldEvolve is set.
    /// </summary>
    private float m_EvolutionTimer;           

    #endregion

    #region XK API

    protected EvolvableEnemy()
    {}

    #endregion

    #region Enemy Interface

    public override bool Spawn(ref Vector3 position)
    {
        var result = base.Spawn(ref position);

        // Random.value lies in [0,1], so a probability of 0.5 arms evolution for roughly half of
        // all spawns.
        bool shouldEvolve = UnityEngine.Random.value < ProbabilityToEvolve;
        SetBool(EEvolvableEnemyBools.ShouldEvolve, shouldEvolve);
        if (shouldEvolve)
        {
            m_EvolutionTimer = UnityEngine.Random.Range(TimeToBeginEvolutionMin, TimeToBeginEvolutionMax);
        }

        return result;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (IsBool(EEvolvableEnemyBools.ShouldEvolve))
        {
            m_EvolutionTimer -= Time.deltaTime;
            if (m_EvolutionTimer <= 0f)
            {
                Evolve();
            }
        }
    }

    #endregion

    #region To Implement In Child

    protected abstract float TimeToBeginEvolutionMin { get; }
    protected abstract float TimeToBeginEvolutionMax { get; }
    
    #endregion
    #region To Redefine In Child

    protected virtual float ProbabilityToEvolve
    { get { return c_ChanceToEvolve;}}

    #endregion
    #region Bool API

    private bool IsBool(EEvolvableEnemyBools value)
    {
        // True only when every bit of value is set, so a flag made of several bits needs all of
        // them.
        return (m_BoolsMask & (int)value) == (int)value;
    }

    private void SetBool(EEvolvableEnemyBools refEnum, bool value)
    {
        if (value)
        {
            m_BoolsMask |= (int)refEnum;
        }
        else
        {
            m_BoolsMask &= ~(int)refEnum;
        }
    }

    #endregion

    #region Implementation

    protected void Evolve()
    {
        Vector3 position = transform.position;

        if (Map.Contains(position))
        {
            bool isSpawned = SpawnChrysalisAt<T>(position);

            if (isSpawned)
            {
                ReleaseEntity();
            }
            else
            {
                XKLog.Log("Error", string.Format(   
                    @"EvolvableEnemy :: Evolve -> A {0} has attempted to evolve, but there are no {1} or no new Laid in factory",
                    SpriteType.ToString(), typeof(T)));
            }

            // Cleared whether or not the spawn worked, so a failed evolution is never retried.
            SetBool(EEvolvableEnemyBools.ShouldEvolve, false);
        }
        else
        {
            // Off the map: ShouldEvolve stays set and Evolve is tried again after the minimum
            // delay, which is 15 s for Hornet.
            m_EvolutionTimer = TimeToBeginEvolutionMin;
        }
    }

    #endregion
}
