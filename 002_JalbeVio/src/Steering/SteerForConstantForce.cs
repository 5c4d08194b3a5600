/*
 * Returns the configured force unchanged on every calculation, whatever the vehicle's position,
 * speed or mass, and never calls Success, so its own flags never unregister or deactivate it.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForConstantForce")]
    public class SteerForConstantForce : Steer {

        #region Members
        [SerializeField]
        private Vector3 m_ConstantForce;
        #endregion

        #region Steer implementation and overrides
        protected override Vector3 CalculateForce()
        {
            return m_ConstantForce;
        }
        #endregion

        #region Properties
        public Vector3 ConstantForce {
			get { return m_ConstantForce; }
			set { m_ConstantForce = value; }
        }
        #endregion
    }
}
