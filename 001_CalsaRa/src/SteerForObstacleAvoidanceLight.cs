/*
 * Keeps the vehicle out of a circular obstacle (a repulsive zone of the map): while the vehicle,
 * or the point it will reach soon, lies inside the circle, it steers away from the circle's centre
 * at top speed. Only the XY plane counts.
 */
using UnityEngine;

using JalbeVio.Steering;

[AddComponentMenu("FenmetraTools/Steering/Steer/SteerForObstacleAvoidanceLight")]
public class SteerForObstacleAvoidanceLight : Steer
{
    #region Members
    [SerializeField]
    private Vector3 m_Obstacle;
    [SerializeField]
    private float m_SqrRadiusObstacle;
    /// <summary>
    /// How far ahead (in seconds of motion) the vehicle looks for the obstacle.
    /// </summary>
    [SerializeField]
    private float m_PredictionTime = 0.5f;
    #endregion

    #region Steer implementation and overrides
    protected override Vector3 CalculateForce()
    {
        Vector3 position = Vehicle.Position;
        Vector3 future = Vehicle.PredictFuturePosition(m_PredictionTime);

        Vector3 fromObstacle = new Vector3(position.x - m_Obstacle.x, position.y - m_Obstacle.y, 0.0f);
        Vector3 futureFromObstacle = new Vector3(future.x - m_Obstacle.x, future.y - m_Obstacle.y, 0.0f);

        bool inside = fromObstacle.sqrMagnitude < m_SqrRadiusObstacle;
        if (!inside && futureFromObstacle.sqrMagnitude >= m_SqrRadiusObstacle)
            return Vector3.zero;

        // Away from the centre; when the vehicle is on it, sideways to its heading.
        Vector3 away = inside ? fromObstacle : futureFromObstacle;
        if (away.sqrMagnitude < 0.000001f)
        {
            Vector3 heading = Vehicle.Velocity.sqrMagnitude > 0.000001f ? Vehicle.Velocity : transform.up;
            away = new Vector3(heading.y, -heading.x, 0.0f);
            if (away.sqrMagnitude < 0.000001f)
                away = Vector3.right;
        }

        return Vehicle.GetForceToTargetVelocity(away.normalized * Vehicle.MaxSpeed);
    }

    public override void DrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(m_Obstacle, Mathf.Sqrt(m_SqrRadiusObstacle));
    }
    #endregion

    #region Properties
    public Vector3 Obstacle
    {
        get { return m_Obstacle; }
        set { m_Obstacle = value; }
    }

    public float SqrRadiusObstacle
    {
        get { return m_SqrRadiusObstacle; }
        set { m_SqrRadiusObstacle = Mathf.Max(value, 0.0f); }
    }
    #endregion
}
