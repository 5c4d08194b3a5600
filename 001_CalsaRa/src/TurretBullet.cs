/*
 * A homing turret projectile. Spawn stores the owning turret, places the missile and turns on
 * arrival steering toward a fixed target point, then registers with the in-game state as a target
 * seeker. On contact, OnTouchEnemy runs the reach-target handling and returns a fixed 80 damage.
 * ReleaseEntity undoes Spawn in reverse: it turns steering off, unregisters the seeker, resets
 * scale and turret, and hands the bullet back to a pooled factory.
 */
using JalbeVio;
using JalbeVio.Steering;
using UnityEngine;
using ITowerOfBabel.IG;

public sealed class TurretBullet : Missile, ITargetSeeker
{
	private const short c_Damages = 80;
	private const float c_Threshold = 20.0f;
	/// <summary>
	/// Squared so it can be compared with squared distances without a square root; 20 gives 400.
	/// </summary>
	private const float c_SqrThreshold = c_Threshold * c_Threshold;
	private const float c_StartBrakeDistance = 20.0f;
	private const float c_CatchDistance = 10.0f;

//= Static Members ================================================================================

	private static FactoryBase<TurretBullet> s_TurretBulletFactory = null;

//= Members =======================================================================================

	private Turret m_Turret = null;

//= Instance ======================================================================================

	public TurretBullet() {}

	protected override float PosZ
	{
		// Depth follows the owning turret plus a small fixed offset, so this needs m_Turret set
		// and is only meaningful between Spawn and ReleaseEntity.
		get { return m_Turret.FinalPosZ + 0.018518519f;}
	}

//= Base Highlanders ==============================================================================

	public override void ReleaseEntity()
	{
		base.ReleaseEntity();

		SteerForArrival steer = SteerArrival;
		steer.Active = false;
		DynamicEntity.InGame.UnregisterTargetSeeker(this);

		ScaleValue = 1.0f;
		m_Turret   = null;

		if(null == s_TurretBulletFactory)
		{
			// The factory is looked up on the first release and then cached for all bullets.
			s_TurretBulletFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipBehFact.GetFactoryOfType<TurretBullet>();
		}
		s_TurretBulletFactory.ReleaseElement(this);
	}

	public override float BaseMaxSpeed
	{
		get { return 1500.0f; }
	}

	public override float BaseHeight
	{
 		get { return 30.0f; }
	}

	public float SqrThreshold
	{
		get { return c_SqrThreshold; }
	}

	public int OnTouchEnemy()
	{
		OnReachTarget();
		return c_Damages;
	}

	public override float InternalMass
	{
		get { return (0.03f); }
	}

	public void Spawn(Vector3 position, Vector3 target, Turret turret)
	{
		m_Turret = turret;
		// The turret is stored before the base Spawn runs, so PosZ already has a turret to read
		// from.
		Spawn(ref position, ref target);

		SteerForArrival steer = SteerArrival;
		steer.Active           = true;
		steer.StartBrakeDistance = c_StartBrakeDistance;
		steer.CatchDistance      = c_CatchDistance;
		steer.Target            = target;
		DynamicEntity.InGame.RegisterTargetSeeker(this);
	}

	/// <summary>
	/// Marked obsolete as an error, so a call to this overload does not compile; the throw covers
	/// any call that reaches it another way.
	/// </summary>
	[System.Obsolete("use Spawn(Vector3 position, Vector3 target, Turret turret) instead", true)]
	public void Spawn(Vector3 position, Vector3 target)
	{
		throw new System.ArgumentException("Spawn must be call with Turret argument");
	}	

	Vector3 ITargetSeeker.Position
	{
		get { return Position; }
	}
}
