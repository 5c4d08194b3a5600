/*
 * Seeks a target (a point, or a transform followed each frame) at the vehicle's top speed, and
 * succeeds once the vehicle is within CatchDistance of it (DynamicEntity wires that success to
 * OnReachTarget, e.g. a guided missile hitting its enemy).
 */
using UnityEngine;

using JalbeVio.Steering;

[AddComponentMenu("FenmetraTools/Steering/Steer/SteerForSeek")]
public class SteerForSeek : Steer
{
    #region Members
    [SerializeField]
    private float m_SqrCatchDistance = 0.01f;
    [SerializeField]
    private Vector3 m_Target;
    [SerializeField]
    private Transform m_TargetTransform;
    #endregion

    #region Steer implementation and overrides
    protected override Vector3 CalculateForce()
    {
        Vector3 target = Target;
        Vector3 toTarget = Vehicle.ApplyIgnorance(target - Vehicle.Position);
        if (toTarget.sqrMagnitude <= SqrCatchDistance)
        {
            Success();
            return Vector3.zero;
        }
        return Vehicle.GetSeekForce(target, SqrCatchDistance);
    }

    public override void DrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawLine(Vehicle.Position, Target);
    }
    #endregion

    #region Properties
    public float SqrCatchDistance
    {
        get { return Mathf.Max(m_SqrCatchDistance, 0.01f); }
        set { m_SqrCatchDistance = Mathf.Max(value, 0.01f); }
    }

    public float CatchDistance
    {
        get { return Mathf.Sqrt(SqrCatchDistance); }
        set { m_SqrCatchDistance = Mathf.Clamp(value * value, 0.01f, float.MaxValue); }
    }

    public Vector3 Target
    {
        get { return m_TargetTransform != null ? m_TargetTransform.position : m_Target; }
        set { m_Target = value; }
    }

    public Transform TargetTransform
    {
        get { return m_TargetTransform; }
        set { m_TargetTransform = value; }
    }
    #endregion
}
