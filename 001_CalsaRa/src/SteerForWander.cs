/*
 * Wanders: a point runs at random around a circle of WanderRadius held WanderDistance ahead of
 * the vehicle, and the vehicle seeks that point. A large radius close ahead gives erratic turns
 * (a burning enemy), a small radius far ahead gives a gentle drift.
 */
using UnityEngine;

using JalbeVio.Steering;

[AddComponentMenu("FenmetraTools/Steering/Steer/SteerForWander")]
public class SteerForWander : Steer
{
    #region Members
    [SerializeField]
    private float m_WanderDistance = 50.0f;
    [SerializeField]
    private float m_WanderRadius = 25.0f;
    /// <summary>
    /// Largest change of the wander angle, in radians per second.
    /// </summary>
    [SerializeField]
    private float m_WanderJitter = 6.0f;
    private float m_WanderAngle;
    #endregion

    #region Init
    protected override void Awake()
    {
        base.Awake();
        m_WanderAngle = Random.Range(0.0f, 2.0f * Mathf.PI);
    }
    #endregion

    #region Steer implementation and overrides
    protected override Vector3 CalculateForce()
    {
        m_WanderAngle += Random.Range(-1.0f, 1.0f) * m_WanderJitter * Time.deltaTime;

        Vector3 heading = Vehicle.ApplyIgnorance(Vehicle.Velocity);
        if (heading.sqrMagnitude < 0.000001f)
            heading = Vehicle.ApplyIgnorance(transform.up);
        if (heading.sqrMagnitude < 0.000001f)
            heading = Vector3.up;
        heading.Normalize();

        Vector3 onCircle = new Vector3(Mathf.Cos(m_WanderAngle), Mathf.Sin(m_WanderAngle), 0.0f) * m_WanderRadius;
        return Vehicle.GetSeekForce(Vehicle.Position + heading * m_WanderDistance + onCircle, 0.0f);
    }

    public override void DrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Vector3 heading = Vehicle.Velocity.sqrMagnitude > 0.000001f ? Vehicle.Velocity.normalized : transform.up;
        Gizmos.DrawLine(Vehicle.Position, Vehicle.Position + heading * m_WanderDistance);
    }
    #endregion

    #region Properties
    public float WanderDistance
    {
        get { return m_WanderDistance; }
        set { m_WanderDistance = Mathf.Max(value, 0.0f); }
    }

    public float WanderRadius
    {
        get { return m_WanderRadius; }
        set { m_WanderRadius = Mathf.Max(value, 0.0f); }
    }
    #endregion
}
