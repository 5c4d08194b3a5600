/*
 * Flies a gas missile to a target point with a size curve that peaks at the midpoint. On arrival
 * it releases itself, takes a repulsive explosion from its pool at the target, and plays a
 * head-impact effect at the missile's position. Its child "Target" animator marks the impact point
 * while it sits under the missile's parent, and it returns under the missile on release. Both
 * factories are static and are filled by the first instance's Start.
 */
using JalbeVio;
using JalbeVio.Steering;
using UnityEngine;

public sealed class RepulsiveGazMissile : MissileIndependant
{
	#region Static
	private static FactoryBase<RepulsiveGazMissile> s_RepulsiveGazMissileFactory;
	private static FactoryBase<ExplosionRepulsiveWithSteer>	s_RepulsiveExplosionFactory;
	#endregion

	private const float c_HeadExplosionScale = 0.7f;
	private const float	c_StartBrakeDistance = 20f;
	private const float	c_CatchDistance = 10f;
    
    private const float c_MaxSize = 1f;
    private const float c_MinSize = 0.3f;
	
	private Vector3		m_HighestSizePosition;
	/// <summary>
	/// Holds 1 divided by the squared XY distance from start to midpoint, which turns the squared
	/// distance in OnUpdate into a 0..1 lerp factor.
	/// </summary>
	private float		m_DistBetweenHighSizeAndTargetReverse;

	#region Target

	private const float c_TargetPosZ = 4f;
    private const string CTargetName = "Target";

    private tk2dSpriteAnimator		m_TargetAnimator;
	#endregion

	#region Abstract

	protected override void Spawn(ref Vector3 position, ref Vector3 target)
	{
		base.Spawn(ref position, ref target);

		SteerForArrival steerArrival = SteerArrival;
		steerArrival.Active = true;
		steerArrival.StartBrakeDistance = c_StartBrakeDistance;
		steerArrival.CatchDistance = c_CatchDistance;
		steerArrival.Target = target;

        Vector3 dirFromPosToTarget = target - position;
        m_HighestSizePosition = position + (dirFromPosToTarget * 0.5f);
        m_HighestSizePosition.z = 0f;

        // For a start at (0,0) and a target at (0,40), the midpoint is (0,20) and this value is
        // 1/400.
        m_DistBetweenHighSizeAndTargetReverse = 1f / position.SquareDistXY(m_HighestSizePosition);

        Transform animTransform = m_TargetAnimator.transform;
        animTransform.parent = transform.parent;

        Vector3 targetWithPosZ = target;
        targetWithPosZ.z = c_TargetPosZ;
        animTransform.position = targetWithPosZ;
        
        m_TargetAnimator.Play();
	}

	protected override void Awake()
	{
		base.Awake();
		
        Transform targetTf = transform.FindInChildren(CTargetName);
        if(targetTf.IsValid(CTargetName))
        {
            m_TargetAnimator = targetTf.GetComponent<tk2dSpriteAnimator>();
            m_TargetAnimator.IsValid(CTargetName);
        }
	}

	protected override void Start()
	{
		base.Start();

		if (s_RepulsiveGazMissileFactory == null)
			s_RepulsiveGazMissileFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<RepulsiveGazMissile>();
		if (s_RepulsiveExplosionFactory == null)
			s_RepulsiveExplosionFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.ExplosionFact.GetFactoryOfType<ExplosionRepulsiveWithSteer>();
	}

    protected override void OnUpdate()
    {
        base.OnUpdate();

        float currentDistance = transform.position.SquareDistXY(m_HighestSizePosition);
        // On that path at (0,30), the squared distance to the midpoint is 100 and t is 0.25, so
        // the size is 0.825 and Height is 15*0.825 = 12.375.
        float newSize = Mathf.Lerp(c_MaxSize, c_MinSize, (currentDistance * m_DistBetweenHighSizeAndTargetReverse));

        Height = BaseHeight * newSize;
        ScaleValue = newSize;
    }

    protected override void OnReachTarget()
	{
		base.OnReachTarget();
		
		ExplosionRepulsiveWithSteer repulsiveExplosion = s_RepulsiveExplosionFactory.GetElement();
		// If the pool returns null, neither the explosion nor the head effect is shown, although
		// the missile has already been released.
		if(repulsiveExplosion != null)
		{
			repulsiveExplosion.InitialPosition = m_TargetPosition;
			repulsiveExplosion.PositionTarget = m_TargetPosition;
			repulsiveExplosion.StartAnimation(false, null, 1f);
		
			InGame.ExplosionDestructionAt(transform, c_HeadExplosionScale, "ImpactMissileRepulsiveHead");
		}
	}

	public override void ReleaseEntity()
	{
		base.ReleaseEntity();

		SteerForArrival steerArrival = SteerArrival;
		steerArrival.Active = false;

        // The marker goes back under the missile so it is pooled with it.
        m_TargetAnimator.transform.parent = transform;
        m_TargetAnimator.Stop();

        s_RepulsiveGazMissileFactory.ReleaseElement(this);
	}

	public override float BaseMaxSpeed { get { return 800f; } }
	public override float BaseHeight { get { return 15f; } }
	public override float InternalMass { get { return 0.01f; } }

    #endregion
}
