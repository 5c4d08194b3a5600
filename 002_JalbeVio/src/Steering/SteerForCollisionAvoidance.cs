/*
 * Supplies the per-neighbour contribution that SteerGroup averages, pushing the vehicle away from
 * vehicles it is predicted to come close to. For a moving neighbour, both future positions are
 * predicted over PredictionTime. When the squared proximity from Matht.GetSqrDistance falls below
 * the safety threshold, the offset between the two predicted positions is returned. A stationary
 * neighbour is fled from directly, and a stationary vehicle contributes nothing.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [AddComponentMenu("FenmetraTools/Steering/SteerGroup/SteerForCollisionAvoidance")]
    [RequireComponent(typeof(Vehicle))]
    public class SteerForCollisionAvoidance : SteerGroup {

        #region Members
        [SerializeField]
        private float m_PredictionTime;
        [SerializeField]
        private float m_SqrMinSafeDistance;
        [SerializeField]
        private float m_MinSafeDistance;
        #endregion

        #region Steer implementation and overrides
        protected override Vector3 CalculateNeighborContribution(Vehicle other)
        {
            Vector3 force = Vector3.zero;
            if (Vehicle.Velocity != Vector3.zero)
            {
                bool parallel; float time; Vector3 CPA;
                Vector3 myFuturePosition = Vehicle.PredictFuturePosition(m_PredictionTime);
                if (other.Velocity != Vector3.zero)
                {
                    Vector3 otherFuturePosition = other.PredictFuturePosition(m_PredictionTime);
                    float sqrProximity = Matht.GetSqrDistance(Vehicle.Position, myFuturePosition, otherFuturePosition, out parallel, out time, out CPA);
                    // The threshold is the larger of the squared safe distance and the sum of both
                    // squared radii; for example, radii 1 and 2 with safe distance 2 give max(4,
                    // 5) = 5.
                    float sqrDistance = Mathf.Max(m_SqrMinSafeDistance, Vehicle.Radius * Vehicle.Radius + other.Radius * other.Radius);
                    if (sqrProximity < sqrDistance)
                    force = myFuturePosition - otherFuturePosition;
                }
                else
                {
                    float sqrDistance = Mathf.Max(m_SqrMinSafeDistance, Vehicle.Radius * Vehicle.Radius + other.Radius * other.Radius);
                    force = Vehicle.GetFleeForce(other.Position, sqrDistance);
                }
            }
            return force;
        }
        #endregion

        #region Properties
        public float PredictionTime {
			get { return m_PredictionTime; }
			set { m_PredictionTime = value; }
        }

        public float SafeDistance {
            get { return m_MinSafeDistance; }
            set {
                // Floors the distance at the vehicle's radius and keeps the squared field in step;
                // the two fields are synchronised only through this setter.
                m_MinSafeDistance = Mathf.Clamp(value, Vehicle.Radius, float.MaxValue);
                m_SqrMinSafeDistance = m_MinSafeDistance * m_MinSafeDistance;
            }
        }
        #endregion
    }
}
