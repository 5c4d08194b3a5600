/*
 * Applies a fixed acceleration by returning it multiplied by the vehicle's mass (F = m·a), so
 * heavier vehicles receive a larger force; it never calls Success.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForConstantAcceleration")]
    [RequireComponent(typeof(Vehicle))]
    public class SteerForConstantAcceleration : Steer {

        #region Members
        [SerializeField]
        private Vector3 m_ConstantAcceleration;
        #endregion
        
		#region Steer implementation and overrides
        protected override Vector3 CalculateForce()
        {
            return m_ConstantAcceleration * Vehicle.Mass;
        }
		#endregion
		
		#region Properties
        public Vector3 ConstantAcceleration {
			get { return m_ConstantAcceleration; }
			set { m_ConstantAcceleration = value; }
        }
        #endregion
    }
}
