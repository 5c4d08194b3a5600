/*
 * A hornet that never evolves. It reads its depth, height and nibble values from Hornet's
 * constants so both hornets stay in step. It uses the same spawn sound and the same rule that a
 * fire laser above level 2 sends it to BurnTilDieState. Released entities go back to the
 * SimpleHornet pool.
 */
using static AI;
using UnityEngine;
using JalbeVio;

public sealed class SimpleHornet : Enemy
{
    public override ESpriteType SpriteType
    { get { return ESpriteType.SimpleHornet; } }

    public override void ReleaseEntity()
    {
        base.ReleaseEntity();
        MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<SimpleHornet>().ReleaseElement(this);
    }

    /// <summary>
    /// Hornet does not override ScaleNibble, so only this class uses the zero value.
    /// </summary>
    public override float ScaleNibble
    { get { return Hornet.c_HornetScaleNibble; } }

    protected override float PosZ
    { get { return Hornet.c_PosZ; } }

    protected override void ApplyLaserEffects()
    {
        base.ApplyLaserEffects();

        if (m_LaserAttackers != null)
        {
            for (int i = 0; i < m_LaserAttackers.Length; ++i)
            {
                Laser l = m_LaserAttackers[i].Laser;
                if (l.LaserType == Laser.ELaserType.LaserFire)
                {
                    if (l.Datas.CurrentLevel > 2)
                    {
                        // Returning here means that several qualifying fire lasers still cause
                        // only one state change per call.
                        m_AIFSM.ChangeState<BurnTilDieState>();
                        return;
                    }
                }
            }
        }
    }

    public override float BaseHeight
    { get { return Hornet.c_HornetBaseHeight; } }

    protected override object SpawnSoundRef
    { get { return SoundConfig.EEnemySound.Hornet; } }
}
