/*
 * Flies a plane sprite toward a target point with arrival steering. When released, it hands
 * control back to the AirPlaneBehaviour that spawned it. Spawn stores that behaviour, so it must
 * run before ReleaseEntity, which reparents the plane under the behaviour and calls its Finish.
 */
using JalbeVio;
using JalbeVio.Steering;
using UnityEngine;

public sealed class AirPlane : Missile
{
    private const float	c_StartBrakeDistance = 20f;
    private const float	c_CatchDistance = 10f;
    private AirPlaneBehaviour		m_AirPlaneBehaviour;

	// AirPlane
    private const string c_SpritePlaneName = "AirPlane";
	private tk2dSpriteAnimator		m_SpriteAnimator;

    public override void ReleaseEntity()
    {
        base.ReleaseEntity();

        SteerForArrival steerArrival = SteerArrival;
        steerArrival.Active = false;
        transform.parent = m_AirPlaneBehaviour.transform;
        m_AirPlaneBehaviour.Finish();
    }

    #region Abstract

    public override float BaseMaxSpeed { get { return 900f; } }
    public override float BaseHeight { get { return 25f; } }
    public override float InternalMass { get { return 0.03f; } }

    #endregion

    #region Public method

    /// <summary>
    /// The base Spawn takes position and target by reference and overwrites their z with PosZ, so
    /// the steering target set below already carries that depth.
    /// </summary>
    public void Spawn(Vector3 position, Vector3 target, AirPlaneBehaviour airPlaneB)
    {
        base.Spawn(ref position, ref target);

        m_AirPlaneBehaviour = airPlaneB;

        SteerForArrival steerArrival = SteerArrival;
        steerArrival.Active = true;
        steerArrival.StartBrakeDistance = c_StartBrakeDistance;
        steerArrival.CatchDistance = c_CatchDistance;
        steerArrival.Target = target;


		MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound(SoundConfig.EItemSound.AirPlane);
	}
    /// <summary>
    /// Hides the inherited two-argument Spawn. Because it is marked obsolete with error set, any
    /// direct call fails to compile, so callers must pass the behaviour.
    /// </summary>
    [System.Obsolete("use Spawn(Vector3 position, Vector3 target, AirPlaneBehaviour airPlaneB) instead", true)]
    public new void Spawn(Vector3 position, Vector3 target) { throw new System.ArgumentException("Spawn must be call with AirPlaneBehaviour argument"); }

    #endregion
}
