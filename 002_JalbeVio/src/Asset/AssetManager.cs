/*
 * Loads assets from Unity's Resources folders and makes named copies of them, as a singleton built
 * through SingletonConstructor. Every Instantiate overload first loads the source with
 * LoadResource or LoadPrefab and returns null if loading fails. Otherwise it copies the source
 * through InstantiateInternal. The prefab variants then place the copy under a parent, in local or
 * world space.
 */
using UnityEngine;

namespace JalbeVio.Asset
{
	public class AssetManager : ManagerBase<AssetManager>
	{
		/// <summary>
		/// Returns the instance SingletonConstructor already holds. If its table has no creator for
		/// this type, it logs a warning and registers this method before building a new instance;
		/// the private constructor lets only this class do that.
		/// </summary>
		public static XKObject CreateInstance()
		{
			if(SingletonConstructor.ContainsInstance(typeof(AssetManager)))
				return SingletonConstructor.GetInstanceTable(typeof(AssetManager));
			if(!SingletonConstructor.ContainsConstructor(typeof(AssetManager)))
			{
				XKLog.Log("Warning", "AssetManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
				SingletonConstructor.PushCreatorTable(typeof(AssetManager), CreateInstance);
			}
			return new AssetManager();
		}

		public U LoadResource<U>(string resPath) where U : Object
		{
			return LoadResource<U>(resPath, true);
		}

		/// <summary>
		/// Resources.Load returns null for a missing path, and the as-cast also gives null when the
		/// asset is not a U. Either case is logged unless log is false.
		/// </summary>
		public U LoadResource<U>(string resPath, bool log) where U : Object
		{
			U resource = Resources.Load(resPath, typeof(U)) as U;
			if(resource == null)
				if(log)
					XKLog.Log("Error", "Tools.Asset:: Unable to load " + resPath);
			return resource;
		}

		public Object LoadPrefab(string resPath)
		{
			Object prefabAsset = Resources.Load(resPath, typeof(Object));
			if(prefabAsset == null)
				XKLog.Log("Error", "Tools.Scene.LoadResource:: Unable to load " + resPath);
			return prefabAsset;
		}

		/// <summary>
		/// The out parameter hands back the loaded source asset along with the copy, and both are
		/// null when loading fails.
		/// </summary>
		public U InstantiateResource<U>(string resPath, out U resource) where U : Object
		{
			resource = LoadResource<U>(resPath);
			if(resource != null)
				return InstantiateInternal<U>(resource);
			return null;
		}

		public U InstantiateResource<U>(string resPath) where U : Object
		{
			U resource;
			return InstantiateResource<U>(resPath, out resource);
		}

		public GameObject InstantiatePrefab(string resPath, out Object resource)
		{
			resource = LoadPrefab(resPath);
			if(resource != null)
				return InstantiateInternal<Object>(resource) as GameObject;
			return null;
		}

		public GameObject InstantiatePrefab(string resPath)
		{
			Object resource;
			return InstantiatePrefab(resPath, out resource);
		}

		public GameObject InstantiatePrefab(string resPath, Transform parent)
		{
			// SetParent keeps the world pose here, so the copy stays where instantiation placed it
			// in world space.
			GameObject prefabInstance = InstantiatePrefab(resPath);
			if(prefabInstance != null)
				prefabInstance.transform.SetParent(parent);
			return prefabInstance;
		}

		public GameObject InstantiatePrefab(string resPath, Vector3 position, Quaternion rotation, Vector3 scale, Transform parent, Space space, out Object resource)
		{
			GameObject prefabInstance = InstantiatePrefab(resPath, out resource);
			if(prefabInstance == null)
				return null;
			// In Self space the parent is set first, so the given values are local to it. In World
			// space they are set before parenting, and SetParent then keeps the world pose, so
			// scale, position and rotation stay world values.
			if(space == Space.Self)
			{
				prefabInstance.transform.SetParent(parent);
				prefabInstance.transform.localPosition = position;
				prefabInstance.transform.localRotation = rotation;
				prefabInstance.transform.localScale = scale;
			}
			else
			{
				prefabInstance.transform.localScale = scale;
				prefabInstance.transform.position = position;
				prefabInstance.transform.rotation = rotation;
				prefabInstance.transform.SetParent(parent);
			}
			return prefabInstance;
		}

		public GameObject InstantiatePrefab(string resPath, Vector3 position, Quaternion rotation, Vector3 scale, Transform parent, Space space)
		{
			Object resource;
			return InstantiatePrefab(resPath, position, rotation, scale, parent, space, out resource);
		}

		private U InstantiateInternal<U>(U resource) where U : Object
		{
			if(resource != null)
			{
				string resName = resource.name;
				// Object.Instantiate names the copy after the source with a "(Clone)" suffix.
				// Restoring the source name lets callers find the instance by its asset name.
				U resInstance = Object.Instantiate(resource);
				resInstance.name = resName;
				return resInstance;
			}
			return null;
		}

		private System.Collections.Hashtable m_Folders = new System.Collections.Hashtable();

		private AssetManager()
		{
		}
	}
}
