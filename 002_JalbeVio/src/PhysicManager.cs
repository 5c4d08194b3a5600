/*
 * Freezes and restores rigidbody physics for the pause system, and tracks whether a watched set of
 * bodies is all kinematic. Pause counts nested calls. On the first call it snapshots every
 * non-kinematic Rigidbody found in the scene and makes it kinematic, and Resume restores those
 * snapshots when the count returns to zero. While not paused, FixedUpdate runs CheckOnRigibodies
 * over m_RigidbodiesToCheck, which flips m_AllKinematic, fires the activated or deactivated
 * handlers, and forces the all-kinematic state back after 25 seconds. Initialize registers the
 * manager on three pause layers, and Clear restores the snapshots regardless of the pause count.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using JalbeVio.Pause;

using UnityEngine;

namespace JalbeVio
{
	public class PhysicManager : ManagerBase<PhysicManager>, IPausable
	{
		/// <summary>
		/// Snapshot of a Rigidbody's settings and motion state. SavePhysicProps fills it and
		/// RevertPhysicProps writes it back.
		/// </summary>
		public class PhysicProps : XKObject
		{
			public GameObject GameObject;
			public Rigidbody Rigidbody;
			public float AngularDrag;
			public Vector3 AngularVelocity = new Vector3();
			public CollisionDetectionMode CollisionDetectionMode;
			public Vector3 CenterOfMass = new Vector3();
			public RigidbodyConstraints Constraints;
			public bool DetectCollisions;
			public float Drag;
			public bool FreezeRotation;
			public Vector3 InertiaTensor = new Vector3();
			public Quaternion InertiaTensorRotation = Quaternion.identity;
			public RigidbodyInterpolation Interpolation;
			public bool IsKinematic;
			public float Mass;
			public float MaxAngularVelocity;
			public Vector3 Position = new Vector3();
			public Quaternion Rotation = Quaternion.identity;
			public int SolverIterations;
			public bool UseGravity;
			public Vector3 Velocity = new Vector3();
			public string Name = "";
		}
		
		/// <summary>
		/// Keyed by Rigidbody, this holds the snapshot taken when Pause froze that body. It is
		/// emptied once the snapshots are restored.
		/// </summary>
		private Hashtable m_RigidbodiesProps = new Hashtable();
		private Hashtable m_MaterialTable = new Hashtable();

		private PhysicProps SavePhysicProps(Rigidbody rb)
		{
			PhysicProps physicProps = new PhysicProps()
			{
				Rigidbody = rb,
				AngularDrag = rb.angularDrag,
				AngularVelocity = rb.angularVelocity,
				CenterOfMass = rb.centerOfMass,
				CollisionDetectionMode = rb.collisionDetectionMode,
				Constraints = rb.constraints,
				DetectCollisions = rb.detectCollisions,
				Drag = rb.drag,
				FreezeRotation = rb.freezeRotation,
				InertiaTensor = rb.inertiaTensor,
				InertiaTensorRotation = rb.inertiaTensorRotation,
				Interpolation = rb.interpolation,
				IsKinematic = rb.isKinematic,
				Mass = rb.mass,
				MaxAngularVelocity = rb.maxAngularVelocity,
				Position = rb.position,
				Rotation = rb.rotation,
				SolverIterations = rb.solverIterations,
				UseGravity = rb.useGravity,
				Velocity = rb.velocity,
				Name = rb.gameObject.name,
				GameObject = rb.gameObject
			};
			
			return physicProps;
		}
		
		/// <summary>
		/// Since only non-kinematic bodies are ever snapshotted, the IsKinematic value written back
		/// here is false.
		/// </summary>
		private void RevertPhysicProps(PhysicProps props)
		{
			Rigidbody rb = props.Rigidbody;
			
			rb.angularDrag = props.AngularDrag;
			rb.angularVelocity = props.AngularVelocity;
			rb.centerOfMass = props.CenterOfMass;
			rb.collisionDetectionMode = props.CollisionDetectionMode;
			rb.constraints = props.Constraints;
			rb.detectCollisions = props.DetectCollisions;
			rb.drag = props.Drag;
			rb.freezeRotation = props.FreezeRotation;
			rb.inertiaTensorRotation = props.InertiaTensorRotation;
			rb.interpolation = props.Interpolation;
			rb.isKinematic = props.IsKinematic;
			rb.mass = props.Mass;
			rb.maxAngularVelocity = props.MaxAngularVelocity;
			rb.position = props.Position;
			rb.rotation = props.Rotation;
			rb.solverIterations = props.SolverIterations;
			rb.useGravity = props.UseGravity;
			rb.velocity = props.Velocity;
		}

		#region Constructors
		private PhysicManager() 
        { 
        }

        /// <summary>
        /// Returns the instance SingletonConstructor already holds, or registers this method as the
        /// creator when needed and builds a new manager.
        /// </summary>
        public static XKObject CreateInstance()
		{
			if(SingletonConstructor.ContainsInstance(typeof(PhysicManager)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(PhysicManager));
			}

			if(SingletonConstructor.ContainsConstructor(typeof(PhysicManager)) == false)
			{
				XKLog.Log("Warning", "PhysicManager.CreateInstance() was " +  
                          "called without being defined in SingletonCreator tables. " + 
                          "This function is not meant to be used directly!");

				SingletonConstructor.PushCreatorTable(typeof(PhysicManager), 
				                                      new SingletonConstructor.Construct(CreateInstance));
			}			

			return new PhysicManager();
		}
		#endregion

		#region Events
		public delegate void PhysicActivated();
		public delegate void PhysicDeactivated();
		#endregion

		#region PrivateVariables
		/// <summary>
		/// Bodies watched by CheckOnRigibodies. Entries whose GameObject is gone, has no Rigidbody
		/// or is inactive are removed during the scan.
		/// </summary>
		private List<Pair<GameObject, bool>> m_RigidbodiesToCheck = new List<Pair<GameObject,bool>>();
		private List<GameObject> m_AsleepObjects = new List<GameObject>();
		
		/// <summary>
		/// Starts true, so the first watched body seen moving triggers PhysicActivatedHandler.
		/// </summary>
		private bool m_AllKinematic = true;
		private bool m_Paused = false;

		/// <summary>
		/// Nesting depth of Pause calls. Only the step from 0 to 1 freezes bodies, and only the
		/// return to 0 restores them.
		/// </summary>
		private int m_PauseCounter = 0;

		/// <summary>
		/// Seconds the non-kinematic state may last before CheckOnRigibodies forces it back to
		/// all-kinematic.
		/// </summary>
		private float m_DurationBeforeReset = 25.0f;
		private float m_ResetKineTimer = 0.0f;

		private PhysicActivated PhysicActivatedHandler;
		private PhysicDeactivated PhysicDeactivatedHandler;
		#endregion

        #region PublicMethods
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			
			// While paused the scan is skipped, so neither the reset timer nor the handlers
			// advance on bodies frozen by Pause.
			if(m_Paused == true)
			{
				return;
			}

			CheckOnRigibodies ();
		}

        public object[] Pause(object layer)
        {
			XKLog.Log("Physic", "PhysicManager.PausePhysic: " + m_PauseCounter);
			
			m_Paused = true;
			
			// The post-increment tests the old value. With the counter at 0 the freeze runs and
			// the counter becomes 1; a second Pause only raises it to 2.
			if(m_PauseCounter++ == 0)
			{
				List<PhysicProps> rbsKept = new List<PhysicProps>();
				
				Rigidbody[] rbs = (Rigidbody[])UnityEngine.Object.FindObjectsOfType(typeof(Rigidbody));
				
				for(int i = 0; i < rbs.Length; i++)
				{
					// Kinematic bodies are left alone, so only bodies that this pause froze are
					// restored later.
					if(rbs[i].isKinematic == false)
					{
						PhysicProps props = SavePhysicProps(rbs[i]);
						
						rbs[i].isKinematic = true;
						
						rbsKept.Add(props);
						
						m_RigidbodiesProps.Add(rbs[i],props);
					}
				}
			}
            // Nothing is handed back to the pause system for Resume's param.
            return null;
        }

        public void Resume(object[] param, object layer)
		{
			XKLog.Log("Physic", "PhysicManager.ResumePhysic: " + (m_PauseCounter - 1));
			
			// This is computed before the decrement. From 2 the manager stays paused (2 > 1); from
			// 1 it unpauses.
			m_Paused = m_PauseCounter > 1;

			// Restoration runs only when this call brings the counter to zero. Keys whose
			// Rigidbody has been destroyed compare equal to null through Unity's overloaded
			// equality and are skipped.
			if(--m_PauseCounter == 0 && m_RigidbodiesProps != null)
			{
				foreach (object key in m_RigidbodiesProps.Keys)
				{
					if((Rigidbody)key != null)
					{
						PhysicProps props = (PhysicProps)m_RigidbodiesProps[key];
						
						if(props != null && props.Rigidbody != null)
						{
							props.Rigidbody.isKinematic = false;
							
							RevertPhysicProps(props);
						}
					}
				}
				
				m_RigidbodiesProps.Clear();
			}
			
			// An unmatched Resume drives the counter to -1. Clamping it to 0 lets the next Pause
			// still freeze bodies.
			if(m_PauseCounter < 0)
			{
				m_PauseCounter = 0;
			}
		}

        public void Register(object layer)
        {
            PauseManager.Instance.RegisterObject(this, layer, true);
        }

        public void Unregister()
        {
            PauseManager.Instance.UnregisterObject(this);
        }
		#endregion

		#region PrivateMethods
		private void CheckOnRigibodies()
		{
			int i = 0;
			
			// everythingKine ends true only when the scan disagrees with m_AllKinematic. If
			// m_AllKinematic is true, it becomes true as soon as any watched body is
			// non-kinematic. If m_AllKinematic is false, it stays true only when every watched
			// body is kinematic.
			bool everythingKine = !m_AllKinematic; // "= false" if m_allKinematic == true, vice-versa, cheaper
			
			while(i < m_RigidbodiesToCheck.Count)
			{
				GameObject gb = GetGameObjectFromCheckList(i);
				
				// i is not incremented after RemoveAt, so the element that shifts into slot i is
				// still checked.
				if(gb == null || gb.GetComponent<Rigidbody>() == null || gb.activeInHierarchy == false) 
				{
					m_RigidbodiesToCheck.RemoveAt(i);
				}
				else
				{
					if(gb.GetComponent<Rigidbody>().isKinematic == false)
					{
						everythingKine = m_AllKinematic;
					}
					i++;
				}
			}
			
			// A state change happened. Leaving all-kinematic resets the timer and fires the
			// activated handler; returning to it fires the deactivated handler. Either way
			// m_AllKinematic flips.
			if(everythingKine)
			{
				if(m_AllKinematic)
				{
					m_ResetKineTimer = 0.0f;
					
					if(PhysicActivatedHandler != null)
					{
						PhysicActivatedHandler();
					}
				}

				else
				{
					if (PhysicDeactivatedHandler != null)
					{
						PhysicDeactivatedHandler();
					}
				}

				m_AllKinematic = !m_AllKinematic;
			}
			else if((m_RigidbodiesToCheck.Count <= 0) && (m_AllKinematic == false))
			{
				m_ResetKineTimer = 0.0f;
				m_AllKinematic = true;
				if(PhysicDeactivatedHandler != null)
				{
					PhysicDeactivatedHandler();
				}
			}
			
			// For example, with a fixedDeltaTime of 0.02 s, 1250 steps in the non-kinematic state
			// reach 25 s. The state is then forced to all-kinematic and the deactivated handler
			// fires, even if bodies are still moving.
			if(m_AllKinematic == false)
			{
				m_ResetKineTimer += Time.fixedDeltaTime;
				if(m_ResetKineTimer >= m_DurationBeforeReset)
				{
					m_ResetKineTimer = 0.0f;
					m_AllKinematic = true;
					
					if(PhysicDeactivatedHandler != null)
					{
						PhysicDeactivatedHandler();
					}
				}
			}
		}

        /// <summary>
        /// Returns the GameObject half (A) of the pair. The List indexer throws
        /// ArgumentOutOfRangeException for an index outside the list.
        /// </summary>
        public GameObject GetGameObjectFromCheckList(int index)
        {
            return m_RigidbodiesToCheck[index].A;
        }
		#endregion

		#region ProtectedMethods
		/// <summary>
		/// The manager registers itself with PauseManager on the Physic, Game and Cutscenes layers.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

            Register(PauseManager.ELayer.Physic);
            Register(PauseManager.ELayer.Game);
            Register(PauseManager.ELayer.Cutscenes);
		}
		
		public override void Shutdown()
		{
            base.Shutdown();

            Unregister();
		}

        /// <summary>
        /// Unlike Resume, this restores every snapshot whatever the pause depth and resets the
        /// counter, so a Resume that follows is clamped at zero.
        /// </summary>
        public override void Clear()
        {
			base.Clear();

			m_PauseCounter = 0;
			m_Paused = false;

			foreach (object key in m_RigidbodiesProps.Keys)
			{
				PhysicProps props = (PhysicProps)m_RigidbodiesProps[key];
				
				if(props != null && props.Rigidbody != null)
				{
					RevertPhysicProps(props);
				}
			}

			m_RigidbodiesProps.Clear();
        }
		#endregion
    }
}
