/*
 * Flees from where a moving menace vehicle is predicted to be. The prediction horizon is the time
 * the menace would need to cover the current gap at its speed, capped at PredictionTime. The flee
 * uses SqrSafeDistance, and a zero flee force counts as Success. DrawGUI and DrawGizmos repeat the
 * same prediction to label and draw the predicted point, so all three copies must change together.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    [RequireComponent(typeof(Vehicle))]
    [AddComponentMenu("FenmetraTools/Steering/Steer/SteerForEvasion")]
    public class SteerForEvasion : Steer
    {
        #region Members
        [SerializeField]
        private Vehicle m_Menace;
        [SerializeField]
        private float m_PredictionTime;
        [SerializeField]
        private float m_SqrSafeDistance;
        #endregion

        #region Steer implementation and Overrides
        protected override Vector3 CalculateForce()
        {
            // Without a menace there is nothing to evade, and Success is not reported.
            if (m_Menace == null) return Vector3.zero;
            Vector3 toMenace = m_Menace.Position - Vehicle.Position;
            // Example: a gap of 10 and menace speed 5 give 2 seconds; with PredictionTime 1 the
            // menace is predicted 1 second ahead. If the menace's speed is 0 while the two are
            // apart, the float division gives infinity and the cap picks PredictionTime.
            float lookAheadTime = toMenace.magnitude / m_Menace.Speed;
            float time = lookAheadTime > m_PredictionTime ? m_PredictionTime : lookAheadTime;
            Vector3 target = m_Menace.PredictFuturePosition(time);
			
			// Evasion use flee steering behavior
			Vector3 force = Vehicle.GetFleeForce(target, SqrSafeDistance);
			// Success fires whenever the vehicle's flee returns exactly zero.
			if (force == Vector3.zero)
				Success();
			return force;
        }
		
		public override void DrawGUI () {
            if (m_Menace == null) return;
            Vector3 toMenace = m_Menace.Position - Vehicle.Position;
            float lookAheadTime = toMenace.magnitude / m_Menace.Speed;
            float time = lookAheadTime > m_PredictionTime ? m_PredictionTime : lookAheadTime;
            Vector3 target = m_Menace.PredictFuturePosition(time);
			
            GUI.color = Color.red + Color.yellow;
			Vector3 pos = Camera.main.WorldToScreenPoint(target);
			GUI.Label(new Rect(pos.x, Screen.height - pos.y, 250, 30), "Evasion");
			GUI.color = Color.white;
		}

        public override void DrawGizmos()
        {
            if (m_Menace == null) return;
            Vector3 toMenace = m_Menace.Position - Vehicle.Position;
            float lookAheadTime = toMenace.magnitude / m_Menace.Speed;
            float time = lookAheadTime > m_PredictionTime ? m_PredictionTime : lookAheadTime;
            Vector3 target = m_Menace.PredictFuturePosition(time);
            Gizmos.color = Color.red + Color.yellow;
            Gizmos.DrawLine(Vehicle.Position, target);
        }
        #endregion

        #region Properties
        public float PredictionTime {
			get { return m_PredictionTime; }
			set { m_PredictionTime = value; }
		}

        public Vehicle Menace
        {
            get { return m_Menace; }
            set { m_Menace = value; }
        }

        public float SqrSafeDistance
        {
            get { return Mathf.Max(m_SqrSafeDistance, 0.01f); }
            set { m_SqrSafeDistance = Mathf.Max(value, 0.01f); }
        }

        public float SafeDistance
        {
            get { return Mathf.Sqrt(m_SqrSafeDistance); }
            // Storing the square floored at 0.01 keeps a safe distance set here at 0.1 or more.
            set { m_SqrSafeDistance = Mathf.Clamp(value * value, 0.01f, float.MaxValue); }
        }
        #endregion

    }
}
