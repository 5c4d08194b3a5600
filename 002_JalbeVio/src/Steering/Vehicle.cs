using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio.Steering
{
    /// <summary>
    /// The steering agent that the Steer components of its GameObject register on. Each frame it sums their
    /// weighed forces (within MaxForce), turns the sum into an acceleration (force / Mass), adds it to its
    /// velocity (within MaxSpeed), and moves its transform.
    /// </summary>
    [AddComponentMenu("FenmetraTools/Steering/Vehicle")]
    public class Vehicle : XKBehaviour
    {
        #region Members
        private static readonly List<Vehicle> s_AllVehicles = new List<Vehicle>();

        [SerializeField]
        protected float m_Mass = 1.0f;
        [SerializeField]
        protected float m_Radius = 1.0f;
        [SerializeField]
        protected float m_MaxSpeed = 1.0f;
        [SerializeField]
        protected float m_MaxForce = 10.0f;
        /// <summary>
        /// Other vehicles closer than this (centre to centre, minus both radii) are the neighbors.
        /// </summary>
        [SerializeField]
        protected float m_NeighborDistance = 5.0f;
        /// <summary>
        /// Axes on which the vehicle neither steers nor moves (see ApplyIgnorance).
        /// </summary>
        [SerializeField]
        protected bool m_AxisXIgnore;
        [SerializeField]
        protected bool m_AxisYIgnore;
        [SerializeField]
        protected bool m_AxisZIgnore;
        [SerializeField]
        private bool m_DrawForce;

        protected Vector3 m_Velocity = Vector3.zero;
        protected Vector3 m_LastForce = Vector3.zero;

        private readonly List<Steer> m_Steers = new List<Steer>();
        private readonly List<Vehicle> m_Neighbors = new List<Vehicle>();
        private int m_NeighborsFrame = -1;
        #endregion

        #region MonoBehaviours
        protected override void Awake()
        {
            base.Awake();
            if (!s_AllVehicles.Contains(this))
            {
                s_AllVehicles.Add(this);
            }
        }

        protected override void Update()
        {
            base.Update();
            UpdateVehicle(Time.deltaTime);
        }

        protected override void OnDestroy()
        {
            s_AllVehicles.Remove(this);
            m_Steers.Clear();
            base.OnDestroy();
        }
        #endregion

        #region Steering
        public void RegisterSteer(Steer steer)
        {
            if (steer != null && !m_Steers.Contains(steer))
            {
                m_Steers.Add(steer);
            }
        }

        public void UnregisterSteer(Steer steer)
        {
            m_Steers.Remove(steer);
        }

        /// <summary>
        /// Sum of the weighed forces of the active steers, clamped to MaxForce.
        /// </summary>
        protected virtual Vector3 ComputeSteeringForce()
        {
            Vector3 force = Vector3.zero;
            // A steer may unregister itself while its force is computed (Steer.Success).
            Steer[] steers = m_Steers.ToArray();
            for (int i = 0; i < steers.Length; i++)
            {
                Steer steer = steers[i];
                if (steer == null || !steer.Active || !steer.enabled)
                {
                    continue;
                }
                force += steer.WeighedForce;
            }
            force = ApplyIgnorance(force);
            return ClampMagnitude(force, MaxForce);
        }

        /// <summary>
        /// One step: force → acceleration → velocity (within MaxSpeed) → position.
        /// </summary>
        protected virtual void UpdateVehicle(float deltaTime)
        {
            m_LastForce = ComputeSteeringForce();
            Vector3 acceleration = m_LastForce / StepMass;
            m_Velocity = ApplyIgnorance(ClampMagnitude(m_Velocity + acceleration * deltaTime, MaxSpeed));

            if (m_DrawForce)
            {
                Debug.DrawLine(Position, Position + m_LastForce, Color.red);
                Debug.DrawLine(Position, Position + m_Velocity, Color.green);
            }

            if (m_Velocity != Vector3.zero)
            {
                transform.position += m_Velocity * deltaTime;
                ComputeNewForward();
            }
        }

        /// <summary>
        /// Turns the transform to face the velocity; called after each move.
        /// </summary>
        protected virtual void ComputeNewForward()
        {
            transform.rotation = Quaternion.LookRotation(m_Velocity.normalized);
        }

        private static Vector3 ClampMagnitude(Vector3 v, float max)
        {
            float magnitude = v.magnitude;
            return magnitude > max && magnitude > 0.0f ? v * (max / magnitude) : v;
        }

        /// <summary>
        /// Zeroes the components of v on the ignored axes.
        /// </summary>
        public Vector3 ApplyIgnorance(Vector3 v)
        {
            if (m_AxisXIgnore) v.x = 0.0f;
            if (m_AxisYIgnore) v.y = 0.0f;
            if (m_AxisZIgnore) v.z = 0.0f;
            return v;
        }

        public Vector3 PredictFuturePosition(float predictionTime)
        {
            return Position + m_Velocity * predictionTime;
        }

        /// <summary>
        /// Force that turns the velocity toward target at MaxSpeed; zero once the vehicle is closer
        /// than sqrt(sqrCatchDistance) to it.
        /// </summary>
        public Vector3 GetSeekForce(Vector3 target, float sqrCatchDistance)
        {
            Vector3 toTarget = ApplyIgnorance(target - Position);
            if (toTarget.sqrMagnitude <= sqrCatchDistance || toTarget == Vector3.zero)
            {
                return Vector3.zero;
            }
            return GetForceToTargetVelocity(toTarget.normalized * MaxSpeed);
        }

        /// <summary>
        /// Force that turns the velocity away from menace at MaxSpeed; zero once the vehicle is
        /// at least sqrt(sqrSafeDistance) away.
        /// </summary>
        public Vector3 GetFleeForce(Vector3 menace, float sqrSafeDistance)
        {
            Vector3 fromMenace = ApplyIgnorance(Position - menace);
            if (fromMenace.sqrMagnitude >= sqrSafeDistance)
            {
                return Vector3.zero;
            }
            if (fromMenace == Vector3.zero)
            {
                fromMenace = ApplyIgnorance(-transform.forward);
                if (fromMenace == Vector3.zero) return Vector3.zero;
            }
            return GetForceToTargetVelocity(fromMenace.normalized * MaxSpeed);
        }

        /// <summary>
        /// Force that brings the current velocity to targetVelocity: the velocity change times the
        /// mass that a step divides the force by, so that a weight of 1 does it in one second.
        /// </summary>
        public Vector3 GetForceToTargetVelocity(Vector3 targetVelocity)
        {
            return ApplyIgnorance(targetVelocity - m_Velocity) * StepMass;
        }

        /// <summary>
        /// The mass that a step divides the steering force by.
        /// </summary>
        protected virtual float StepMass
        {
            get { return m_Mass > 0.0f ? m_Mass : 1.0f; }
        }
        #endregion

        #region Properties
        public Vector3 Position
        {
            get { return transform.position; }
        }

        public Vector3 Velocity
        {
            get { return m_Velocity; }
        }

        public float Speed
        {
            get { return m_Velocity.magnitude; }
        }

        public float Radius
        {
            get { return m_Radius; }
            set { m_Radius = Mathf.Max(value, 0.0f); }
        }

        public float Mass
        {
            get { return m_Mass; }
            set { m_Mass = value; }
        }

        public virtual float MaxSpeed
        {
            get { return m_MaxSpeed; }
            set { m_MaxSpeed = Mathf.Max(value, 0.0f); }
        }

        public float MaxForce
        {
            get { return m_MaxForce; }
            set { m_MaxForce = Mathf.Max(value, 0.0f); }
        }

        public bool DrawForce
        {
            get { return m_DrawForce; }
            set { m_DrawForce = value; }
        }

        /// <summary>
        /// The other active vehicles within m_NeighborDistance of this one (computed once a frame).
        /// </summary>
        public List<Vehicle> Neighbors
        {
            get
            {
                if (m_NeighborsFrame != Time.frameCount)
                {
                    m_NeighborsFrame = Time.frameCount;
                    m_Neighbors.Clear();
                    for (int i = 0; i < s_AllVehicles.Count; i++)
                    {
                        Vehicle other = s_AllVehicles[i];
                        if (other == null || other == this || !other.gameObject.activeInHierarchy)
                        {
                            continue;
                        }
                        float reach = m_NeighborDistance + m_Radius + other.m_Radius;
                        if ((other.Position - Position).sqrMagnitude <= reach * reach)
                        {
                            m_Neighbors.Add(other);
                        }
                    }
                }
                return m_Neighbors;
            }
        }
        #endregion
    }
}
