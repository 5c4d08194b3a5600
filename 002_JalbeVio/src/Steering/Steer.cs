/*
 * Base steering component. Each subclass overrides CalculateForce, and the Force property caches
 * that result, recalculating it only on ticks the update controller allows. WeighedForce scales
 * the force by Weight. On Awake the component finds the Vehicle on its own GameObject and
 * registers itself through the Vehicle setter. Subclasses call Success when their goal is met; it
 * fires the delegate and then, depending on two flags, unregisters the steer or deactivates it.
 */
using UnityEngine;

namespace JalbeVio.Steering
{
    public class Steer : XKBehaviour {

		#region Delegates declaration
		public delegate void SuccessDlg();
		#endregion
		
		#region Members
		[SerializeField]
        private Vector3 m_SteeringForce = Vector3.zero;
		[SerializeField]
        private float m_Weight = 1.0f;
        [SerializeField]
		private bool m_Active = true;
		private SuccessDlg m_SuccessEvent;
		private Vehicle m_Vehicle;
		[SerializeField]
		private Performance.UpdateController m_Tick;
		[SerializeField]
		protected bool m_DoesUnregister;
		[SerializeField]
		protected bool m_DoesDeactive;
		#endregion
		
		#region Init
		protected override void Awake ()
		{
			base.Awake ();
			// Assigning through the property setter registers this steer with the vehicle; if the
			// GameObject has no Vehicle, nothing is registered and the field stays null.
			Vehicle = transform.gameObject.GetComponent<Vehicle>();	
		}
		#endregion
		
		#region Exposed Methods
		public virtual void DrawGUI() {}
        public virtual void DrawGizmos() {}
		#endregion

        #region Protected/Virtual Methods
        /// <summary>
        /// The callback runs first, then the unregistering, then the deactivation; with
        /// DoesUnregister set, Vehicle must be non-null.
        /// </summary>
        protected void Success() {
            if (m_SuccessEvent != null)  m_SuccessEvent();
			if (m_DoesUnregister) Vehicle.UnregisterSteer(this);
			if (m_DoesDeactive) Active = false;
        }

        public void Enable() { Active = true; }
        public void Disable() { Active = false; }

        protected virtual Vector3 CalculateForce() { return Vector3.zero; }
		#endregion
		
		#region Properties
		public bool Active {
			get { return m_Active; }
			set { m_Active = value; }
		}

        public Vector3 Force {
			get {
				// On ticks the controller skips, the last calculated force is returned unchanged.
				if (Tick.CanUpdate()) m_SteeringForce = CalculateForce();
				return m_SteeringForce;
			} 
		}

        public Vector3 WeighedForce {
			get { return Force * m_Weight; } 
		}
		
		public Performance.UpdateController Tick
		{
			get {
				// The controller is created lazily when none was serialized, so Force never reads
				// a null controller.
				if (m_Tick == null) m_Tick = new Performance.UpdateController(Performance.UpdateController.EControllerMode.None, 0);
				return m_Tick;
			}
		}
		
		public Vehicle Vehicle {
			get { return m_Vehicle; }
			protected set { 
				if (value != null) value.RegisterSteer(this);
				m_Vehicle = value;
			}
		}
		
		public float Weight {
			get { return m_Weight; }
			set { m_Weight = value; }
		}

        public SuccessDlg SuccessEvent {
            get { return m_SuccessEvent; }
            set { m_SuccessEvent = value; }
        }

		public bool DoesUnregister {
			get { return m_DoesUnregister; }
			set { m_DoesUnregister = value; }
		}

		public bool DoesDeactive {
			get { return m_DoesDeactive; }
			set { m_DoesDeactive = value; }
		}
		#endregion
    }
}
