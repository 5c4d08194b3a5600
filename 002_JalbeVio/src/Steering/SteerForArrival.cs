/*
 * Steers a vehicle to a target point and brings it to rest there. Outside the braking radius it
 * seeks at full speed. Inside that radius the desired speed falls linearly with distance, and once
 * within the catch distance it reports Success and returns no force. The target is the assigned
 * Transform's position when one is set, otherwise the stored point.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForArrival")]
    public class SteerForArrival : Steer {

        #region Members
        [SerializeField]
		private float m_StartBrakeDistance;
		[SerializeField]
		private float m_SqrCatchDistance;
		[SerializeField]
		private Vector3 m_Target;
		[SerializeField]
		private Transform m_TargetTransform;
        #endregion

        #region Steer implementation and overrides
        protected override Vector3 CalculateForce()
        {
            Vector3 force = Target - Vehicle.Position;
            float dist = force.magnitude;

            // Beyond the braking radius the catch distance is handed to the vehicle's seek instead
            // of being tested here.
            if (dist > m_StartBrakeDistance)
                force = Vehicle.GetSeekForce(Target, m_SqrCatchDistance);
            else 
            {
                // Example: StartBrakeDistance 10, MaxSpeed 5 and dist 4 give desiredSpeed 2, so
                // the desired velocity is 2 units along the unit direction to the target.
                float desiredSpeed = Vehicle.MaxSpeed * (dist / m_StartBrakeDistance);
                if (desiredSpeed > Vehicle.MaxSpeed)
                    desiredSpeed = Vehicle.MaxSpeed;

                force = desiredSpeed * (force / dist);

                // At dist 0 the division above yields NaN, but SqrCatchDistance is at least 0.01,
                // so this branch returns zero before that value is used.
                if (dist * dist < SqrCatchDistance)
                {
                    Success();
                    return Vector3.zero;
                }
                
                force = Vehicle.GetForceToTargetVelocity(force);
            }
           
            return force;
        }

        public override void DrawGUI()
        {
            GUI.color = Color.cyan + Color.gray;
            Vector3 pos = Camera.main.WorldToScreenPoint(Target);
            // Screen points measure y from the bottom while GUI rects measure from the top, hence
            // Screen.height - pos.y.
            GUI.Label(new Rect(pos.x, Screen.height - pos.y, 250, 30), "Arrival");
            GUI.color = Color.white;
        }

        public override void DrawGizmos()
        {
            // Far from the target, draws the seek leg up to the braking point in blue and the
            // braking leg to the target in cyan-gray; near the target, draws a line that stops
            // CatchDistance short of it.
            Vector3 DesiredVelocity = Target - Vehicle.Position;
            if (DesiredVelocity.magnitude > m_StartBrakeDistance)
            {
                Gizmos.color = Color.blue;
                DesiredVelocity -= DesiredVelocity.normalized * m_StartBrakeDistance;
                Gizmos.DrawLine(Vehicle.Position, Vehicle.Position + DesiredVelocity);

                Gizmos.color = Color.cyan + Color.gray;
                Gizmos.DrawLine(Target, Target - DesiredVelocity.normalized * m_StartBrakeDistance);
                return;
            }
            Gizmos.color = Color.cyan + Color.gray;
            DesiredVelocity -= DesiredVelocity.normalized * CatchDistance;
            Gizmos.DrawLine(Vehicle.Position, Vehicle.Position + DesiredVelocity);
        }
        #endregion

        #region Properties
        public float StartBrakeDistance
        {
            get { return Mathf.Max(m_StartBrakeDistance, 0); }
            set { m_StartBrakeDistance = Mathf.Max(value, 0); }
        }

        public float SqrCatchDistance
        {
            get { return Mathf.Max( m_SqrCatchDistance, 0.01f); }
            set { m_SqrCatchDistance = Mathf.Max(value, 0.01f); }
        }

        public float CatchDistance
        {
            get { return Mathf.Sqrt( m_SqrCatchDistance); }
            // The setter stores the square, floored at 0.01, so a catch distance set here is never
            // below 0.1.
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
}
