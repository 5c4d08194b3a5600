/*
 * Keeps a vehicle out of an axis-aligned rectangle on the x/z plane, enlarged on every side by
 * Margin, with the bounds' y components mapping to world z. When the position predicted
 * PredictionTime ahead falls inside the enlarged zone, the vehicle seeks a point just outside one
 * of its edges. The x edges are tested before the z edges, and the first matching test returns.
 * When no test returns, Success fires and no force is applied.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForForbiddenZone")]
    public class SteerForForbiddenZone : Steer
    {
        #region Members
        [SerializeField]
        private Vector2 m_MinBounds;
		[SerializeField]
		private Vector2 m_MaxBounds;
		[SerializeField]
		private float m_Margin = 1.0f;
		[SerializeField]
		private float m_PredictionTime = 0.25f;
		#endregion
		
		#region Steer implementation and overrides
		protected override Vector3 CalculateForce() {
            Vector3 pos = Vehicle.PredictFuturePosition(m_PredictionTime);
			Vector3 posHack = Vector3.zero;
			// The comparisons are strict, so a predicted position exactly on an enlarged edge
			// counts as outside.
			bool inZone = pos.x > (m_MinBounds.x - m_Margin) && pos.x < (m_MaxBounds.x + m_Margin)
				&& pos.z > (m_MinBounds.y - m_Margin) && pos.z < (m_MaxBounds.y + m_Margin);
			
			// Each seek target copies the predicted position and replaces one coordinate with an
			// enlarged edge; for example, MinBounds.x 2 and Margin 1 give x 1.
			if (inZone && pos.x > (m_MinBounds.x - m_Margin)	&& Vehicle.Position.x < (m_MaxBounds.x + m_Margin) )
				return Vehicle.GetSeekForce(new Vector3(m_MinBounds.x - m_Margin, pos.y, pos.z), float.MinValue);			
			if (inZone && pos.x < (m_MaxBounds.x + m_Margin)	&& Vehicle.Position.x > (m_MinBounds.x - m_Margin))	
				return Vehicle.GetSeekForce(new Vector3(m_MaxBounds.x + m_Margin, pos.y, pos.z), float.MinValue);	
			
			
			if (inZone && pos.z > (m_MinBounds.y - m_Margin)	&& Vehicle.Position.z < (m_MaxBounds.y + m_Margin) )
				return Vehicle.GetSeekForce(new Vector3(pos.x, pos.y, m_MinBounds.y - m_Margin), float.MinValue);
			if (inZone && pos.z < (m_MaxBounds.y + m_Margin)	&& Vehicle.Position.z > (m_MinBounds.y - m_Margin))	
				return Vehicle.GetSeekForce(new Vector3(pos.x, pos.y, m_MaxBounds.y + m_Margin), float.MinValue);
			
			
			if ((posHack - Vector3.zero).sqrMagnitude < 0.01f)
				Success();
			
            return Vector3.zero;
        }
		
		public override void DrawGUI () {}

        public override void DrawGizmos()
        {
            // The gizmo outlines the raw bounds at y 0, without the margin.
            Vector3 Position = new Vector3((m_MaxBounds.x + m_MinBounds.x) / 2.0f, 0.0f, (m_MaxBounds.y + m_MinBounds.y) / 2.0f);
            Vector3 Scale = new Vector3((m_MaxBounds.x - m_MinBounds.x), 0.0f, (m_MaxBounds.y - m_MinBounds.y));

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(Position, Scale);
        }
		#endregion
		
		#region Properties
		public Vector2 MinBounds {
			get { return m_MinBounds; }
			set { m_MinBounds = value; }
		}

        public Vector2 MaxBounds {
			get { return m_MaxBounds; }
			set { m_MaxBounds = value; }
		}

		public float Margin {
			get { return m_Margin; }
			set { m_Margin = value; }
		}
		#endregion
    }
}
