/*
 * A hornet that, on spawn, may be chosen to evolve into a HornetMotherChrysalis. Half of all
 * spawns are armed, each with a delay drawn between 15 and 37 seconds. A fire laser above level 2
 * among its laser attackers switches its AI to BurnTilDieState. Its height, nibble and depth
 * constants are public so SimpleHornet uses the same values.
 */
using static AI;
using UnityEngine;
using ITowerOfBabel.IG.AI;
using JalbeVio;

public sealed class Hornet : EvolvableEnemy<HornetMotherChrysalis>
{
    #region Statics

    public const float c_HornetBaseHeight = 20f;
    public const float c_HornetScaleNibble = 0f;
    public const float c_PosZ = 17.0f;

    private const float c_TimeToBeginEvolutionMin = 1.5e1f;
    private const float c_TimeToBeginEvolutionMax = 37f;
    /// <summary>
    /// Overrides the 0.2 default from EvolvableEnemy.
    /// </summary>
    private const float c_ProbabilityToEvolve = 5e-1f;

    #endregion

    #region Enemy Interface

    public override ESpriteType SpriteType
    { get { return ESpriteType.Hornet; } }
    public override void ReleaseEntity()
    {
        base.ReleaseEntity();
        MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<Hornet>().ReleaseElement(this);
    }

    protected override float PosZ
    { get { return c_PosZ; } }

    #endregion
    #region EvolvableEnemy Interface

    protected override float TimeToBeginEvolutionMin
    { get { return c_TimeToBeginEvolutionMin; } }
    protected override float TimeToBeginEvolutionMax
    { get { return c_TimeToBeginEvolutionMax; } }

    protected override void ApplyLaserEffects()
    {
        base.ApplyLaserEffects();

        // This check is needed because m_LaserAttackers can be null.
        if(m_LaserAttackers != null)
        {
            for(int i = 0; i < m_LaserAttackers.Length; ++i)
            {
                Laser l = m_LaserAttackers[i].Laser;
                if(l.LaserType == Laser.ELaserType.LaserFire)
                {
                    // Levels 3 and up trigger the switch. Returning after the first match changes
                    // the state at most once per call.
                    if(l.Datas.CurrentLevel > 2)
                    {
                        m_AIFSM.ChangeState<BurnTilDieState>();
                        return;
                    }
                }
            }
        }
    }

    #endregion
    #region Enemy Redefine
    public override float BaseHeight
    { get { return c_HornetBaseHeight; } }
    protected override float ProbabilityToEvolve
    { get { return c_ProbabilityToEvolve; } }

    protected override object SpawnSoundRef
    { get { return SoundConfig.EEnemySound.Hornet; } }
    
    #endregion
}
