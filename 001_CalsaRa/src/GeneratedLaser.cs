/*
 * Creates a set of clones of one laser for a laser generator and drives them together. The
 * constructor fetches the shared laser factory once and asks it for a free-element count for the
 * generator's requested number. It then clones the original laser that many times. Update ticks
 * every clone after the base update, and Shutdown stops each one.
 */
using UnityEngine;

using JalbeVio;


public sealed class GeneratedLaser : XKObject {
    private static FactoryBase<LaserBehaviour>  s_LaserFactory;

    private readonly Laser                      m_OriginalLaser;

    private readonly Laser[]                    m_GeneratedLasers;
    public GeneratedLaser( ILaserGenerator laserGenerator, Laser originalLaser ) {

        m_OriginalLaser = originalLaser;

        // The factory is static, so it is fetched on the first construction and reused by every
        // later instance.
        if (s_LaserFactory == null)
            s_LaserFactory = GameManager.Instance.EquipmentFact.GetFactoryOfType<LaserBehaviour>();

        // The array length is whatever the factory returns for the requested count, and Update and
        // Shutdown both loop over that length.
        int count = s_LaserFactory.GetFreeElementsCount(laserGenerator.GeneratedLaserCount);
        m_GeneratedLasers = new Laser[count];
        for (int i = 0; i < count; ++i) {
            m_GeneratedLasers[i] = m_OriginalLaser.Clone(laserGenerator);
        }
    }

    public override void Shutdown() {
        for (int i = 0; i < m_GeneratedLasers.Length; ++i) {
            m_GeneratedLasers[i].StopLaser();
        }
    }
    public override void Update() {
        base.Update();

        for (int i = 0; i < m_GeneratedLasers.Length; ++i) {
            m_GeneratedLasers[i].Update();
        }
    }

    public Laser OriginalLaser { get { return m_OriginalLaser; } }
    public Laser[] GeneratedLasers { get { return m_GeneratedLasers; } }

}
