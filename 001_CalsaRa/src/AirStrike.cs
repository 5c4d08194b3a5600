/*
 * Drops a bomb that steers to a target point and shrinks while in flight. On arrival it explodes
 * with the AirStrike weapon's radius and damage, then returns itself and its optional target
 * marker to their factories. The two factories are static and are filled lazily by the first
 * instance's Start, so every instance shares them. m_Weapon is also read in Start and used on
 * arrival.
 */
using JalbeVio;
using UnityEngine;
using JalbeVio.Steering;

public sealed class AirStrike : Missile
{
    private const float	c_ScaleDownCoef = 0.6f;
    private const float	c_StartBrakeDistance = 20f;
    private const float	c_CatchDistance = 2f;
	/// <summary>
	/// Added to the base depth, which puts the bomb at 6 + 0.5 = 6.5.
	/// </summary>
	private const float c_DifferenceZBtwPlaneNBomb = 0.5f;

    private static FactoryBase<AirStrike>	s_AirStrikeFactory;
    private static FactoryBase<Transform>	s_TargetFactory;

	// Target Strike
    private Transform m_TargetDraw;

    private Weapon  m_Weapon;

    #region Abstract
    [System.Obsolete("use Spawn(Vector3 position,Vector3 target, Transform targetDraw) instead", true)]
	public new void Spawn(Vector3 position, Vector3 target) { throw new System.ArgumentException("Spawn must be call only with targetDraw argument");  }
    /// <summary>
    /// ScaleValue is reset to 1 on each spawn because OnUpdate keeps lowering it during flight.
    /// targetDraw may be null.
    /// </summary>
    public void Spawn(Vector3 position, Vector3 target, Transform targetDraw)
    {
        Spawn(ref position, ref target);
        ScaleValue = 1f;
        m_TargetDraw = targetDraw;
        SteerForArrival steerArrival = SteerArrival;
        steerArrival.Active = true;
        steerArrival.StartBrakeDistance = c_StartBrakeDistance;
        steerArrival.CatchDistance = c_CatchDistance;
        steerArrival.Target = target;

        MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound(SoundConfig.EItemSound.AirPlane_Strike);
    }

    protected override float PosZ
    {
        get { return base.PosZ + c_DifferenceZBtwPlaneNBomb; }
    }

    protected override void Start()
    {
        base.Start();

        if (s_AirStrikeFactory == null)
            s_AirStrikeFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<AirStrike>();
        
        if (s_TargetFactory == null)
            s_TargetFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<Transform>();

        m_Weapon = MonoBehaviourPersistantSingleton<GameManager>.Instance.Equipments.GetWeapon(Weapon.EWeaponType.AirStrike);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Shrinks by 0.6 per second, so after one second of flight the scale is 1 - 0.6 = 0.4.
        ScaleValue -= c_ScaleDownCoef * Time.deltaTime;
    }


    protected override void OnReachTarget()
    {
        base.OnReachTarget();

        // m_TargetPosition was stored by Missile.Spawn with its z already forced to PosZ. The
        // field is still set even though the base call above has already released the bomb.
        InGame.ExplosionAt(m_TargetPosition,
            m_Weapon.ItemDatas.Radius,
            m_Weapon.ItemDatas.Damages,
            Explosion.EType.AirStrike,
			0f);
    }

    public override void ReleaseEntity()
    {
        base.ReleaseEntity();

        SteerForArrival steerArrival = SteerArrival;
        steerArrival.Active = false;

        s_AirStrikeFactory.ReleaseElement(this);
		// A marker is returned to the target pool only if one was passed to Spawn.
		if (m_TargetDraw != null)
	        s_TargetFactory.ReleaseElement(m_TargetDraw);
	}

    public override float BaseMaxSpeed { get { return 200f; } }
    public override float BaseHeight { get { return c_StartBrakeDistance; } }
    public override float InternalMass { get { return 1f; } }

    #endregion
}
