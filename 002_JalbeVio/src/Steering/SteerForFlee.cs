/*
 * Moves the vehicle away from a menace point through the vehicle's flee, using a squared safe
 * distance. The point is MenaceTransform's position when one is set, otherwise the stored vector.
 * A zero flee force triggers Success, and the gizmo shows how far inside the safe radius the
 * vehicle still is.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForFlee")]
    public class SteerForFlee : Steer {

        #region Members
        [SerializeField]
		private Vector3 m_Menace;
		[SerializeField]
		private Transform m_MenaceTransform;
		[SerializeField]
		private float m_SqrSafeDistance;
		#endregion

        #region Steer implementation and Overrides
		protected override Vector3 CalculateForce() {
			Vector3 force = Vehicle.GetFleeForce(Menace, m_SqrSafeDistance);
			if (force == Vector3.zero)
				Success ();
			return force;
		}
		
		public override void DrawGUI()
		{
			GUI.color = Color.red;
			Vector3 pos = Camera.main.WorldToScreenPoint(Menace);
			GUI.Label(new Rect(pos.x, Screen.height - pos.y, 250, 30), "Flee");
			GUI.color = Color.white;
		}

        public override void DrawGizmos()
        {
            Vector3 dist = Vehicle.Position - Menace;
            if (dist.sqrMagnitude < m_SqrSafeDistance)
            {
                // Example: safe distance 5 and current distance 3 draw a 2-unit line pointing away
                // from the menace.
                float vecInt = SafeDistance - dist.magnitude;
                Gizmos.color = Color.red;
                Gizmos.DrawLine(Vehicle.Position, Vehicle.Position + dist.normalized * vecInt);
            }
        }
		#endregion
		
		#region Properties
		public Vector3 Menace {
			get { return m_MenaceTransform != null ? m_MenaceTransform.position : m_Menace; }
			set { m_Menace = value; }
		}

        public Transform MenaceTransform
        {
            get { return m_MenaceTransform; }
            set { m_MenaceTransform = value; }
        }

		public float SqrSafeDistance
        {
			get { return Mathf.Max( m_SqrSafeDistance, 0.01f); }
            set { m_SqrSafeDistance = Mathf.Max(value, 0.01f); }
        }

		public float SafeDistance
        {
			get { return Mathf.Sqrt( m_SqrSafeDistance); }
            // Storing the square floored at 0.01 keeps a safe distance set here at 0.1 or more.
            set { m_SqrSafeDistance = Mathf.Clamp(value * value, 0.01f, float.MaxValue); }
        }
		#endregion

    }
}
