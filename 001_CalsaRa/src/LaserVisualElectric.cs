using UnityEngine;
using JalbeVio;
using JalbeVio.Asset;

/// <summary>
/// Gathers graphic management for electric laser behaviour (Front finger laser).
/// </summary>
public class LaserVisualElectric : LaserVisual
{
    #region fields

    /// <summary>
    /// Const randomize shift start for first frame.
    /// </summary>
    private const float c_RandomizedShiftStart = 10;
    /// <summary>
    /// Const randomize shift start for real frame wanted.
    /// </summary>
    private const float c_RandomizedShiftRealStart = 100;
    /// <summary>
    /// Last increment value to know if laser was just newly allocated.
    /// </summary>
    private static float m_LastDecrement = -1;
    /// <summary>
    /// Sound timer.
    /// </summary>
    private static float m_SoundTimer = 0;

    #endregion

    #region methods

    #region initialization / shutdown

    /// <summary>
    /// Constructor, called by the laser class.
    /// </summary>
    /// <param name="laser">Laser associated to the graphic laser.</param>
    public LaserVisualElectric(Laser laser) : base(laser, ETransition.None, EStart.Lock, ERun.Idle)
    {
    }

    /// <summary>
    /// Initialization.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        UpdateSound();
    }

    #endregion

    #region visual / display stuff

    /// <summary>
    /// Starting at end for building.
    /// </summary>
    protected override bool BoundsPartEnds
    {
        get { return true; }
    }

    /// <summary>
    /// Const randomize shift start for first frame.
    /// </summary>
    protected override float RandomizedShiftStart
    {
        get { return c_RandomizedShiftRealStart; }
    }

    #region sound

    /// <summary>
    /// UpdateSound manager.
    /// </summary>
    private static void UpdateSound()
    {
        if (m_LastDecrement < 0)
        { m_SoundTimer -= Time.deltaTime; }
        else
        { m_SoundTimer -= Time.time - m_LastDecrement; }
        m_LastDecrement = Time.time;

        if (m_SoundTimer < 0)
        {
            m_SoundTimer = 0.8f;
            MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound(SoundConfig.EWeaponSound.ElectricBow);
        }
    }

    #endregion

    #endregion

    #endregion

}
