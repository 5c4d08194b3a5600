/*
 * Turns the vehicle towards a configured direction by seeking a point one Direction vector ahead
 * of its position. It reports Success once its forward axis lies within one degree of that
 * direction.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForDirection")]
    public class SteerForDirection : Steer {

        #region Members
        [SerializeField]
        private Vector3 m_Direction;
        #endregion

        #region Steer implementation and Overrides
        protected override Vector3 CalculateForce()
        {
            Vector3 dir = transform.forward;

			// The filtered direction is written back to the field, so the change persists for
			// later ticks and for the drawing methods.
			m_Direction = Vehicle.ApplyIgnorance(m_Direction);
			dir = Vehicle.ApplyIgnorance(dir);
			
            // A zero direction counts as reached; the seek force below is still returned after
            // Success.
            if (m_Direction == Vector3.zero || Vector3.Angle(m_Direction, dir) <= 1.0f)
                Success();

            return Vehicle.GetSeekForce(Vehicle.Position + m_Direction, 0);
        }

        public override void DrawGUI()
        {
            GUI.color = Color.magenta;
            Vector3 pos = Camera.main.WorldToScreenPoint(Vehicle.Position + m_Direction);
            GUI.Label(new Rect(pos.x, Screen.height - pos.y, 250, 30), "Direction");
            GUI.color = Color.white;
        }

        public override void DrawGizmos()
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(Vehicle.Position, Vehicle.Position + m_Direction);
        }
        #endregion

        #region Properties
        public Vector3 Direction
        {
            get { return m_Direction; }
            set { m_Direction = value; }
        }
        #endregion

    }
}
