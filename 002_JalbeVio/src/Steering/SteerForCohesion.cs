using UnityEngine;

namespace JalbeVio.Steering
{
    /// <summary>
    /// SteerForCohesion.
    /// </summary>
    /// <seealso cref="SteerGroup"/>
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/SteerGroup/SteerForCohesion")]
    public class SteerForCohesion : SteerGroup
    {
        /// <summary>
        /// Calculates the other vehicle contribution.
        /// </summary>
        /// <param name="other">The other vehicle.</param>
        /// <returns>A cohesion vector</returns>
        protected override Vector3 CalculateNeighborContribution(Vehicle other)
        {
            return other.Position - Vehicle.Position;
        }
    }
}
