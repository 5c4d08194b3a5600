using UnityEngine;

namespace JalbeVio.Steering
{
    /// <summary>
    /// SteerForAlignment
    /// </summary>
    /// <seealso cref="SteerGroup"/>
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/SteerGroup/SteerForAlignment")]
    public class SteerForAlignment : SteerGroup
    {
        /// <summary>
        /// Calculates the other vehicle contribution.
        /// </summary>
        /// <param name="other">The other vehicle.</param>
        /// <returns>Vector3.</returns>
        protected override Vector3 CalculateNeighborContribution(Vehicle other)
        {
            return other.transform.forward;
        }
    }
}
