/*
 * Supplies the per-neighbour contribution for SteerGroup. It pushes the vehicle directly away from
 * neighbours closer than a separation distance, and pushes harder the closer they are.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/SteerGroup/SteerForSeparation")]
    public class SteerForSeparation : SteerGroup {

        #region Members
        private float m_SeparationDist;
        #endregion

        #region Steer implementation and overrides
        protected override Vector3 CalculateNeighborContribution(Vehicle other)
        {
            float sufficient = Mathf.Max(m_SeparationDist, Vehicle.Radius + other.Radius);
            Vector3 ToAgent = Vehicle.Position - other.Position;
            // The gap is normalised by the larger of SeparationDistance and the summed radii; for
            // example, a sufficient distance of 2 and a gap of 0.5 give 0.25, so the push is 0.75
            // along the away direction.
            float Distance = ToAgent.magnitude / sufficient;

            if (Distance < 1.0f)
                return ToAgent.normalized * (1.0f - Distance);

            return Vector3.zero;
        }
        #endregion

        #region Properties
        public float SeparationDistance
        {
            get { return m_SeparationDist; }
            set { m_SeparationDist = value; }
        }
        #endregion
    }
}
