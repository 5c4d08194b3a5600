// Stand-in for Unity's engine: UnityEngine.GameObject (components, activation, layer, Find by name, primitives).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		private Transform m_Transform;
		private bool m_ActiveSelf = true;
		// A resource template (a loaded prefab) is kept out of the scene: not found, not updated, never awoken.
		internal bool m_IsTemplate;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool template)
		{
			this.name = name;
			m_IsTemplate = template;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			PlayerLoop.RegisterGameObject(this);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public int layer { get; set; }

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_IsTemplate || m_Destroyed)
				{
					return false;
				}
				Transform parent = m_Transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_Destroyed || m_ActiveSelf == value)
			{
				return;
			}
			m_ActiveSelf = value;
			PlayerLoop.SyncHierarchy(this);
		}

		internal void SetActiveSilently(bool value)
		{
			m_ActiveSelf = value;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return m_Transform;
			}
			// The components it requires ([RequireComponent]) come first, as in Unity.
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new Type[] { require.m_Type0, require.m_Type1 })
				{
					if (required != null && !required.IsAbstract && GetComponent(required) == null)
					{
						AddComponent(required);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(c);
			PlayerLoop.SyncComponent(c);
			return c;
		}

		// Adds a component without the messages (used by the cloner and the prefab loader before the object goes live).
		internal void AttachComponent(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			PlayerLoop.RegisterComponent(c);
		}

		internal void DetachComponent(Component c)
		{
			m_Components.Remove(c);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && c is T)
				{
					found.Add((T)(object)c);
				}
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return FindInChildren<T>(false);
		}

		internal T FindInChildren<T>(bool includeInactive)
		{
			if (includeInactive || IsActiveForSearch)
			{
				T own = GetComponent<T>();
				if (own != null)
				{
					return own;
				}
			}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				T found = child.gameObject.FindInChildren<T>(includeInactive);
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive);
			return found.ToArray();
		}

		private void CollectInChildren<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !IsActiveForSearch)
			{
				return;
			}
			found.AddRange(GetComponents<T>());
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.gameObject.CollectInChildren(found, includeInactive);
			}
		}

		// Active for GetComponent(s)InChildren: in the scene, active in hierarchy; in a resource template, active in the template.
		private bool IsActiveForSearch
		{
			get
			{
				if (!m_IsTemplate)
				{
					return activeInHierarchy;
				}
				Transform parent = m_Transform.parent;
				return m_ActiveSelf && (parent == null || parent.gameObject.IsActiveForSearch);
			}
		}

		// Find: a path "A/B/C" is followed from a root ("/A/B" likewise); a plain name is any active object of that name.
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			if (name.IndexOf('/') >= 0)
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in PlayerLoop.SceneObjects())
				{
					if (go.transform.parent == null && go.name == rootName && go.activeInHierarchy)
					{
						if (slash < 0)
						{
							return go;
						}
						Transform t = go.transform.Find(path.Substring(slash + 1));
						if (t != null && t.gameObject.activeInHierarchy)
						{
							return t.gameObject;
						}
					}
				}
				return null;
			}
			foreach (GameObject go in PlayerLoop.SceneObjects())
			{
				if (go.transform.parent == null && go.activeInHierarchy)
				{
					GameObject found = FindActiveByName(go, name);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		private static GameObject FindActiveByName(GameObject go, string name)
		{
			if (!go.activeInHierarchy)
			{
				return null;
			}
			if (go.name == name)
			{
				return go;
			}
			foreach (Transform child in go.transform.m_Children)
			{
				GameObject found = FindActiveByName(child.gameObject, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			if (type == PrimitiveType.Cube)
			{
				go.AddComponent<BoxCollider>();
			}
			return go;
		}

		internal override void DestroyInternal()
		{
			base.DestroyInternal();
			PlayerLoop.UnregisterGameObject(this);
		}
	}
}
