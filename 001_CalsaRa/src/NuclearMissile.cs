/*
 * Flies a missile to a target point with arrival steering. It is largest at the midpoint of its
 * path and shrinks toward either end, then triggers a delayed nuclear explosion at the target with
 * the weapon's radius and damage. A child target animator is detached to mark the impact point
 * during flight and is reattached on release. It hides itself when its clip finishes, and Spawn
 * reactivates it.
 */
using JalbeVio.Steering;
using JalbeVio;
using UnityEngine;

public sealed class NuclearMissile : MissileIndependant
{
    private const float c_MaxSize = 1f;
    private const float c_MinSize = 0.3f;

    private static FactoryBase<NuclearMissile>	s_NuclearMissileFactory;

    // Aspect
    private Vector3     m_HighestSizePosition;
    /// <summary>
    /// Holds the reciprocal of the squared start-to-midpoint distance, so multiplying a squared
    /// distance by it gives 1 at the start and 0 at the midpoint.
    /// </summary>
    private float       m_DistBetweenHighSizeAndTargetReverse;

    private const float	c_StartBrakeDistance = 20f;
    private const float	c_CatchDistance = 10f;

    private const float c_TargetPosZ = 4f;
    private const string c_TargetName = "Target";
	private tk2dSpriteAnimator		m_TargetAnimator;
	private Weapon					m_Weapon;

    #region Abstract


    protected override void Spawn(ref Vector3 position, ref Vector3 target)
    {
        base.Spawn(ref position, ref target);

        SteerForArrival steerArrival = SteerArrival;
        steerArrival.Active = true;
        steerArrival.StartBrakeDistance = c_StartBrakeDistance;
        steerArrival.CatchDistance = c_CatchDistance;
        steerArrival.Target = target;

        // By this point the base Spawn has set position.z to PosZ. The midpoint's z is then zeroed
        // because only XY distances are measured.
        Vector3 dirFromPosToTarget = target - position;
        m_HighestSizePosition = position + (dirFromPosToTarget * 0.5f);
        m_HighestSizePosition.z = 0f;
        
        // Example: a start at (0,0) and a target at (100,0) give a midpoint of (50,0) and a value
        // of 1/2500.
        m_DistBetweenHighSizeAndTargetReverse = 1f / position.SquareDistXY(m_HighestSizePosition);

        Transform animTransform = m_TargetAnimator.transform;
        // Moving the marker under the missile's parent keeps it fixed at the target instead of
        // following the missile.
        animTransform.parent = transform.parent;

        Vector3 targetWithPosZ = target;
        targetWithPosZ.z = c_TargetPosZ;
        animTransform.position = targetWithPosZ;
        m_TargetAnimator.gameObject.SetActive(true);
        
        m_TargetAnimator.Play();
    }

    protected override void Awake()
	{
		base.Awake();

        m_TargetAnimator = transform.FindComponent<tk2dSpriteAnimator>(c_TargetName);
        if (m_TargetAnimator.IsValid())
        {
            m_TargetAnimator.AnimationCompleted = OnAnimationCompleted;
        }
	}

	protected override void Start()
	{
		base.Start();

		if (s_NuclearMissileFactory == null)
			s_NuclearMissileFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<NuclearMissile>();

		m_Weapon = MonoBehaviourPersistantSingleton<GameManager>.Instance.Equipments.GetWeapon(Weapon.EWeaponType.NuclearMissile);
	}

	protected override void OnUpdate()
    {
        base.OnUpdate();

        float currentDistance = transform.position.SquareDistXY(m_HighestSizePosition);
        // Mathf.Lerp clamps t to 0..1. On the example path at (25,0), t is 625/2500 = 0.25, so the
        // size is 1 - 0.7*0.25 = 0.825 and Height is 12*0.825 = 9.9.
        float newSize = Mathf.Lerp(c_MaxSize, c_MinSize, (currentDistance * m_DistBetweenHighSizeAndTargetReverse));

        Height = BaseHeight * newSize;
        ScaleValue = newSize;
    }

    protected override void OnReachTarget()
    {
        base.OnReachTarget();

        // A SpecialEffect of 150 gives a delay of 1.5.
        float delay =  m_Weapon.ItemDatas.SpecialEffect * 0.01f;
		InGame.ExplosionAt(m_TargetPosition,
			m_Weapon.ItemDatas.Radius,
            m_Weapon.ItemDatas.Damages,
			Explosion.EType.Nuclear,
            delay);
    }

    public override void ReleaseEntity()
    {
        base.ReleaseEntity();

        SteerForArrival steerArrival = SteerArrival;
        steerArrival.Active = false;

        // Reattached so the marker goes back into the pool together with this missile.
        m_TargetAnimator.transform.parent = transform;
        m_TargetAnimator.Stop();

        s_NuclearMissileFactory.ReleaseElement(this);
    }

    public override float BaseMaxSpeed { get { return 750f; } }
    public override float BaseHeight { get { return 12f; } }
    public override float InternalMass { get { return 0.01f; } }

    private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (m_TargetAnimator.gameObject.activeSelf)
        {
            m_TargetAnimator.gameObject.SetActive(false);
        }
    }

    #endregion
}
