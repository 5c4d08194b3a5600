/*
 * Scene-component counterpart of ManagerBase. On Awake it parents its transform under
 * "CoreSystems" and registers it as a root under the GameObject's name, and OnDestroy removes that
 * root.
 */
using UnityEngine;

namespace JalbeVio
{
    public abstract class MonoBehaviourManagerBase<T> : MonoBehaviourPersistantSingleton<T> where T : MonoBehaviourPersistantSingleton<T>
	{
		protected override void Awake()
		{
			base.Awake();
			
			transform.SetParent(Finder.FindRoot("CoreSystems"));

			Finder.AddRoot(name, transform);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			Finder.RemoveRoot(name);
		}
	}
}
