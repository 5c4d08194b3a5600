/*
 * Launches from the screen corner and seeks a live Enemy's transform. On arrival it removes that
 * enemy's health with a nuclear explosion. Each frame it moves a child "Target" marker onto the
 * enemy's hit center. If the enemy dies first, it detonates where it is instead, with a delay
 * taken from the weapon's special effect. Spawn(Enemy) must run before updates, because OnUpdate
 * reads m_TargetEnemy and ReleaseEntity clears it.
 */
using JalbeVio;
using JalbeVio.Steering;
using UnityEngine;

public sealed class GuidedMissile : MissileIndependant
{
    private const float c_MaxSpeed = 1800f;
    private const float c_CatchDistance = 25f;
    private const float c_Radius = 100f;

    private const float c_TargetPosZ = 4f;
    private const string c_TargetName = "Target";
    private Transform m_Target;
    private Enemy m_TargetEnemy;

    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        // The seek behaviour is created inactive and is only switched on by Spawn once a target
        // transform is known.
        SteerForSeek steerSeek = CreateSteerSeek(false);
        steerSeek.CatchDistance = c_CatchDistance;
        steerSeek.Active = false;

        m_Target = Finder.FindInChildren(transform, c_TargetName);
        m_Target.IsValid(c_TargetName);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        Vector3 position = m_TargetEnemy.HitableCenter;
        // The marker gets a fixed depth of 4, independent of the missile's own z.
        position.z = c_TargetPosZ;
        m_Target.position = position;
        
        if (!m_TargetEnemy.IsAlive())
            OnReachTarget();
    }

    #endregion

    protected override void OnReachTarget()
    {
        Weapon weapon = MonoBehaviourPersistantSingleton<GameManager>.Instance.Equipments.GetWeapon(Weapon.EWeaponType.GuidedMissile);

        if(m_TargetEnemy.IsAlive())
        {
            // Damage equals the enemy's own HealthPoints, so one hit removes all of it regardless
            // of the weapon's damage value.
            m_TargetEnemy.TakeDamages(m_TargetEnemy.HealthPoints);

            InGame.ExplosionAt(m_TargetEnemy.transform.position,
                weapon.ItemDatas.Radius,
                weapon.ItemDatas.SpecialEffect,
                Explosion.EType.Nuclear,
                -1f);
        }
        else
        {
            // SpecialEffect is scaled by 0.01 to give the delay, so a value of 150 becomes 1.5.
            float delay =  weapon.ItemDatas.SpecialEffect * 0.01f;
            InGame.ExplosionAt(transform.position,
                weapon.ItemDatas.Radius,
                weapon.ItemDatas.SpecialEffect,
                Explosion.EType.Nuclear,
                delay);
        }

		// Called last because the base releases the missile, and the release clears the
		// m_TargetEnemy used above.
		base.OnReachTarget();
    }
    #region Abstract

    public override void ReleaseEntity()
    {
        base.ReleaseEntity();

        SteerForSeek steerSeek = SteerForSeek;
        steerSeek.TargetTransform = null;
        steerSeek.Active = false;

        m_TargetEnemy = null;

        MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<GuidedMissile>().ReleaseElement(this);
    }
    public override float InternalMass { get { return 0.1f; } }
    public override float BaseMaxSpeed { get { return c_MaxSpeed; } }

    #endregion

    #region Public method

    public void Spawn(Enemy targetEnemy)
    {
        Vector3 position = targetEnemy.Position;
        Spawn(ref position);

        m_TargetEnemy = targetEnemy;

        SteerForSeek steerSeek = SteerForSeek;
        steerSeek.TargetTransform = targetEnemy.transform;
        steerSeek.Active = true;
    }
    [System.Obsolete("use Spawn(Enemy targetEnemy) instead", true)]
    public new void Spawn(Vector3 target) { throw new System.ArgumentException("Spawn must be call only with Enemy argument"); }

    #endregion
}
