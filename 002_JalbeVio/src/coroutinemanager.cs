/*
 * Runs coroutines on XKBehaviour components attached to the manager's GameObject, with one
 * component per reference key. GetBehaviour with a coroutine uses the given reference, or the
 * enumerator's ToString text when the reference is null, and adds and records a new component for
 * an unseen key. StartCoroutine takes that component, optionally stops everything already running
 * on it, then starts the coroutine there. Clear and Shutdown stop the coroutines on every recorded
 * component and forget the components.
 */
using UnityEngine;
using System.Collections;

namespace JalbeVio
{
	public class CoroutineManager : ManagerBase<CoroutineManager>
	{
        /// <summary>
        /// Maps each reference key to the XKBehaviour that runs its coroutines.
        /// </summary>
        private System.Collections.Hashtable m_Coroutines = new System.Collections.Hashtable();

        private CoroutineManager()
        { }

        public static XKObject CreateInstance()
		{
			if(SingletonConstructor.ContainsInstance(typeof(CoroutineManager)))
			{
				return SingletonConstructor.GetInstanceTable(typeof(CoroutineManager));
			}

			if(SingletonConstructor.ContainsConstructor(typeof(CoroutineManager)) == false)
			{
				XKLog.Log("Warning", "CoroutineManager.CreateInstance() was called without being defined " + 
                          "in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(CoroutineManager), new SingletonConstructor.Construct(CreateInstance));
			}

			return new CoroutineManager();
		}

        public XKBehaviour GetBehaviour(IEnumerator coroutine, object reference)
        {
            if (coroutine == null)
            {
                XKLog.Log("Error", "CoroutineManager.GetBehaviour: coroutine is null");
                return null;
            }

            object refc = reference;

            if (refc == null)
            {
                // Without a reference, the key is the enumerator's ToString text. Enumerators
                // whose text is the same therefore share one component.
                refc = coroutine.ToString();
            }

            XKBehaviour xkBehaviour = GetBehaviour(refc);

            if (xkBehaviour == null)
            {
                // AddComponent relies on m_GameObject, which ManagerBase.Initialize creates;
                // before that the field is null.
                xkBehaviour = m_GameObject.AddComponent<XKBehaviour>();
                m_Coroutines.Add(refc, xkBehaviour);

                XKLog.Log("Coroutine", "Coroutine does not exists: " + refc);
            }

            return xkBehaviour;
        }

        /// <summary>
        /// A pure lookup: it returns null for an unknown key and never creates a component.
        /// </summary>
        public XKBehaviour GetBehaviour(object reference)
        {
            if (reference == null)
            {
                XKLog.Log("Error", "CoroutineManager.GetBehaviour: reference is null");
                return null;
            }

            XKBehaviour xkBehaviour = null;

            if (m_Coroutines.ContainsKey(reference))
            {
                xkBehaviour = (XKBehaviour)m_Coroutines[reference];

                XKLog.Log("Coroutine", "Coroutine exists: " + reference);
            }

            return xkBehaviour;
        }

        public Coroutine StartCoroutine(IEnumerator coroutine, object reference, bool clearCoroutines)
        {
            XKBehaviour xkBehaviour = GetBehaviour(coroutine, reference);

            if (xkBehaviour != null)
            {
                XKLog.Log("Coroutine", "StartCoroutine: " + reference);

                // StopAllCoroutines acts on the whole component, so clearing cancels every
                // coroutine started under the same key, not just one.
                if (clearCoroutines == true)
                {
                    xkBehaviour.StopAllCoroutines();
                }

                return xkBehaviour.StartCoroutine(coroutine);
            }
            else
            {
                XKLog.Log("Error", "CoroutineManager.StartCoroutine: no behaviour available for coroutine");
            }

            return null;
        }

        /// <summary>
        /// Uses the ToString key and leaves earlier coroutines running.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator coroutine)
        {
            return StartCoroutine(coroutine, null, false);
        }

        public Coroutine StartCoroutine(IEnumerator coroutine, bool clearCoroutines)
        {
            return StartCoroutine(coroutine, null, clearCoroutines);
        }

        /// <summary>
        /// Coroutines are stopped and the table emptied before base.Shutdown destroys the
        /// GameObject that holds the components.
        /// </summary>
        public override void Shutdown()
        {
            foreach (XKBehaviour coroutine in m_Coroutines.Values)
            {
                coroutine.StopAllCoroutines();
            }

			m_Coroutines.Clear();

            base.Shutdown();
        }

        /// <summary>
        /// The components stay attached to the GameObject after Clear, so a later call with the
        /// same key adds another component.
        /// </summary>
        public override void Clear()
        {
            foreach (XKBehaviour coroutine in m_Coroutines.Values)
            {
                coroutine.StopAllCoroutines();
            }

			m_Coroutines.Clear();

            base.Clear();
        }
	}
}
