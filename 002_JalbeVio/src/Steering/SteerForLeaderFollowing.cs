/*
 * Keeps the vehicle following a leader vehicle, which must be assigned. In the leader's local
 * frame, a follower that is ahead of the leader (local z between 0 and the leader's MaxSpeed) and
 * within FollowDistance sideways is pushed further sideways at full speed. Otherwise it steers to
 * a point just behind the leader and slows as it nears that point. The vehicle turns the desired
 * velocity into a force.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForLeaderFollowing")]
    [RequireComponent(typeof(Vehicle))]
    public class SteerForLeaderFollowing : Steer 
    {
        #region Members
        [SerializeField]
        private Vehicle m_Leader;
        [SerializeField]
        private float m_FollowDistance;
        #endregion

        #region Steer implementation and overrides
        protected override Vector3 CalculateForce()
        {
            Vector3 followDir = Vector3.zero;
            bool followBehind = true;
            Vector3 localPos = m_Leader.transform.worldToLocalMatrix.MultiplyPoint(Vehicle.Position);
            if (localPos.z > 0 && localPos.z < m_Leader.MaxSpeed)
            {
                localPos.z = 0;
                if (localPos.sqrMagnitude < m_FollowDistance * m_FollowDistance)
                {
                    followDir = localPos;
                    // Multiplying by a Matrix4x4 widens the Vector3 with w 0, so only the leader's
                    // rotation and scale apply, not its position.
                    followDir = m_Leader.transform.localToWorldMatrix * followDir;
                    followDir = followDir.normalized * Vehicle.MaxSpeed;
                    followBehind = false;
                
                }
            }
            if (followBehind)
            {
                Vector3 behindLeadPos = m_Leader.Position - (m_Leader.transform.forward * (m_Leader.Radius + Vehicle.Radius));
                behindLeadPos -= Vehicle.Position;
                float leaderDistance = behindLeadPos.magnitude;

                // Example: FollowDistance 4, MaxSpeed 6 and 2 units to the point behind the leader
                // give speed 3 along that direction; at 4 units or more the speed is capped at 6.
                followDir = Mathf.Min(Vehicle.MaxSpeed * (leaderDistance / m_FollowDistance), Vehicle.MaxSpeed) / leaderDistance * behindLeadPos;
            }


            Vector3 target = Vehicle.GetForceToTargetVelocity(followDir);
            return target;
        }
        #endregion

        #region Properties
        public float FollowDistance
        {
            get { return Mathf.Max(m_FollowDistance, 0.1f); }
            set { m_FollowDistance = value; }
        }

        public Vehicle Leader
        {
            get { return m_Leader; }
            set { m_Leader = value; }
        }
        #endregion
    }
}
