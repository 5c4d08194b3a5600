/*
 * Sweeps a sphere of the vehicle's radius forward, up to PredictionDistance, against TestedLayers.
 * On a hit it steers sideways away from the struck object. No hit yields no force, and Success is
 * never reported.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForObstacleAvoidance")]
    [RequireComponent(typeof(Vehicle))]
    public class SteerForObstacleAvoidance: Steer 
    {
        #region Members
        [SerializeField]
        private float m_PredictionDistance;
        [SerializeField]
        private LayerMask m_TestedLayers;
        #endregion

        #region Steer implementation and overrides
        protected override Vector3 CalculateForce()
        {
            Vector3 localPos = Vector3.zero;
            RaycastHit rayHit;
            if (UnityEngine.Physics.SphereCast(new Ray(Vehicle.Position, transform.forward), Vehicle.Radius, out rayHit, m_PredictionDistance, m_TestedLayers))
            {
                // Uses the struck object's transform position, not the contact point, then drops
                // its forward component to keep only the lateral offset.
                localPos = transform.worldToLocalMatrix.MultiplyPoint(rayHit.transform.position);
                localPos.z = 0;
                // The negated offset is transformed as a direction (w 0) and scaled by MaxSpeed
                // without normalising; on a unit-scale transform, an obstacle at local x 2 gives a
                // desired velocity of length 2·MaxSpeed towards local −x.
                localPos = transform.localToWorldMatrix * (-localPos) * Vehicle.MaxSpeed;
            }
            else
            {
                return Vector3.zero;
            }

            return Vehicle.GetForceToTargetVelocity(localPos);
        }
        #endregion

        #region Properties
        public LayerMask TestedLayers
        {
            get { return m_TestedLayers; }
            set { m_TestedLayers = value; }
        }

        public float PredictionDistance
        {
            get { return m_PredictionDistance; }
            set { m_PredictionDistance = value; }
        }
        #endregion
    }
}
