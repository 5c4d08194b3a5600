/*
 * Base MonoBehaviour that reports its instances to ObjectCounter during play and forwards Unity's
 * Update, FixedUpdate and LateUpdate to an optional XKObject container. ComponentContainer creates
 * the container lazily, and OnDestroy shuts it down. Subclasses that override these methods need
 * to call the base versions to keep counting and forwarding.
 */
using UnityEngine;

namespace JalbeVio
{
    using Steering;

    public class XKBehaviour : MonoBehaviour
    {
        private Vehicle m_SteerVehicle;

        /// <summary>
        /// Stays null until ComponentContainer is first read, so objects that never use it skip the
        /// forwarding calls.
        /// </summary>
        private XKObject m_ComponentContainer;


        protected virtual void Awake()
        {
            if (Application.isPlaying)
            {
                // Guarded by isPlaying so edit-mode calls are not counted; OnDestroy uses the same
                // guard to keep adds and removes paired.
                ObjectCounter.AddInstance(GetType());
            }
        }

        protected virtual void Start() { }

        protected virtual void Update()
        {
            if (m_ComponentContainer != null)
            {
                m_ComponentContainer.Update();
            }
        }

        protected virtual void FixedUpdate()
        {
            if (m_ComponentContainer != null)
            {
                m_ComponentContainer.FixedUpdate();
            }
        }

        protected virtual void LateUpdate()
        {
            if (m_ComponentContainer != null)
            {
                m_ComponentContainer.LateUpdate();
            }
        }

        protected virtual void OnDestroy()
        {
            if (Application.isPlaying)
            {
                ObjectCounter.RemoveInstance(GetType());
            }

            if (m_ComponentContainer != null)
            {
                m_ComponentContainer.Shutdown();
            }
            // Cleared so a later read of ComponentContainer creates a fresh container instead of
            // returning the one already shut down.
            m_ComponentContainer = null;
        }

        public Vehicle Vehicle
        {
            get
            {
                // Unity's null check also treats a destroyed Vehicle as null, so the lookup is
                // repeated after removal and on every read while none is attached.
                if (m_SteerVehicle == null)
                {
                    m_SteerVehicle = GetComponent<Vehicle>();
                }
                return m_SteerVehicle;
            }
        }

        public XKObject ComponentContainer
        {
            get
            {
                if (m_ComponentContainer == null)
                {
                    m_ComponentContainer = new XKObject();
                }
                return m_ComponentContainer;
            }
        }

        public bool HasXKComponents
        {
            // Unlike ComponentContainer, this never creates the container.
            get { return m_ComponentContainer != null; }
        }

        public string CleanedName
        {
            get { return CleanObjectName(name); }
        }

        protected bool Assert_IsNotNull(params object[] objects)
        {
            // The &= keeps evaluating every argument, so each null one is reported, not just the
            // first; indexes in the message are zero-based.
            bool ok = true;
            for (int i = 0; i < objects.Length; i++)
            {
                ok &= XKScene.CheckAssertion(objects[i].IsNonNull(), name + ": argument " + i + " of Assert_IsNotNull is null", false);
            }
            return ok;
        }

        protected void CleanGameObjectName()
        {
            name = CleanObjectName(name);
        }

        protected static string CleanObjectName(string str)
        {
            // Suffixes are removed once each, in this order: 'Rock_iDevice(Clone)' loses '(Clone)'
            // and then '_iDevice' to become 'Rock'. A null name throws.
            if (str.EndsWith(" (Instance)"))
            {
                str = str.Remove(str.Length - " (Instance)".Length);
            }

            if (str.EndsWith("(Clone)"))
            {
                str = str.Remove(str.Length - "(Clone)".Length);
            }

            if (str.EndsWith("_iDevice"))
            {
                str = str.Remove(str.Length - "_iDevice".Length);
            }

            return str;
        }

    } // class XKBehaviour
} // namespace XKTool
