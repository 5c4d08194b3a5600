/*
 * Adds gameplay effects to the gas cloud. On its first Update it applies an impact push, plus
 * radius damage once when Damages exceeds 0.001. After that it applies a repulsive field until 8
 * seconds and deactivates it on every frame after that until release. On release it returns to its
 * own pool.
 */
using UnityEngine;
using JalbeVio;

public sealed class ExplosionRepulsiveWithSteer : ExplosionRepulsive
{
	private const float c_TimeOutRepulsive = 0.02f;
	private bool m_ImpactApplied;

	/// <summary>
    /// initialize parameters explosion with steer
    /// </summary>
    public override void StartAnimation(bool selfRelease, string clipName, float scale = 1.0f)
    {
        m_Sprite.transform.Rotate(0,0, Random.Range(0.0f, 50.0f)); // shuffle initial rotation
        m_ImpactApplied = false;

        base.StartAnimation(selfRelease, clipName, scale);
    }

    protected override void Update()
    {
        base.Update();

        if (!m_ImpactApplied)
        {
            m_ImpactApplied = true;
            InGame.RadiusRepulsiveAtImpact(transform.position, Radius);
            // base.Update has already added this frame's time, so forcing exactly 0.02 makes the
            // next frame land just above the threshold; continuous repulsion starts one frame
            // after impact.
            m_TimeRepulsiveIncrement = c_TimeOutRepulsive;

            if (Damages > 0.001f)
            {
                InGame.RadiusDamages(transform.position, Radius, Damages);
			}
        }
        else if (m_TimeRepulsiveIncrement > c_TimeOutRepulsive && m_TimeRepulsiveIncrement < c_StopRepulsive)
        {
            InGame.RadiusRepulsive(transform.position, SqrRadius, c_StopRepulsive);
        }
        else if (m_TimeRepulsiveIncrement > c_StopRepulsive)
        {
            // Runs on every frame between 8 seconds and the 10-second release, not only once.
            InGame.DeactivateRepulsive(transform.position, SqrRadius);
        }
    }

	public override void Release()
	{
		JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.ExplosionFact.GetFactoryOfType<ExplosionRepulsiveWithSteer>().ReleaseElement(this);
		InGame.OnReleasableReleased(this);
	}
}
