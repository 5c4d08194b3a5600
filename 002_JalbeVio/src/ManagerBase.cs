/*
 * Base for managers created in code. Initialize makes a GameObject named after T, parents it under
 * the "CoreSystems" root and registers it as a root under that same name. Shutdown undoes both
 * steps. Clear is an empty hook for subclasses.
 */
using UnityEngine;

namespace JalbeVio
{
    public abstract class ManagerBase<T> : Singleton<T>, IManager where T : Singleton<T>
	{
		protected GameObject m_GameObject;

		public override void Initialize()
		{
			string className = typeof(T).Name;
			
			m_GameObject = new GameObject(className);
			m_GameObject.transform.SetParent(Finder.FindRoot("CoreSystems"));

			Finder.AddRoot(className, m_GameObject.transform);
		}

		public virtual void Clear()
		{
		}

		public override void Shutdown()
		{
			if(m_GameObject != null)
			{
				Finder.RemoveRoot(typeof(T).Name);

				Object.Destroy(m_GameObject);

				// Nulling the field makes a second Shutdown do nothing.
				m_GameObject = null;
			}
		}

		public GameObject GameObject { get { return m_GameObject; } }
	}
}
