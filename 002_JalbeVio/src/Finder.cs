using System.Collections.Generic;
using UnityEngine;

namespace JalbeVio
{
    /// <summary>
    /// Finds objects of the scene. Roots are named transforms registered with AddRoot (the managers'
    /// objects), else scene objects found by name. Under a root, a name is either a path ("A/B/C", from the
    /// root) or the name of any descendant (searched depth first). The optional log flag (default true)
    /// logs an "Error" when nothing is found.
    /// </summary>
    public static class Finder
    {
        private static readonly Dictionary<string, Transform> s_Roots = new Dictionary<string, Transform>();

        #region Roots
        public static void AddRoot(string name, Transform root)
        {
            if (name == null) return;
            s_Roots[name] = root;
        }

        public static void RemoveRoot(string name)
        {
            if (name == null) return;
            s_Roots.Remove(name);
        }

        /// <summary>
        /// The root registered under name, else the scene object of that name; null if none.
        /// </summary>
        public static Transform FindRoot(string name)
        {
            if (name == null) return null;
            Transform root;
            if (s_Roots.TryGetValue(name, out root))
            {
                if (root != null) return root;
                s_Roots.Remove(name);
            }
            GameObject go = GameObject.Find(name);
            return go != null ? go.transform : null;
        }
        #endregion

        #region Under a root (a GameObject or a Component; null means the whole scene)
        public static Transform FindTransform(Object root, string name, bool log = true)
        {
            Transform found = null;
            Transform rootTr = ToTransform(root);
            if (!string.IsNullOrEmpty(name))
            {
                if (rootTr == null)
                {
                    found = FindRoot(name);
                }
                else
                {
                    if (name.IndexOf('/') >= 0) found = rootTr.Find(name);
                    if (found == null) found = Search(rootTr, name, false);
                }
            }
            if (found == null && log) LogNotFound(rootTr, name);
            return found;
        }

        public static GameObject FindGameObject(Object root, string name, bool log = true)
        {
            Transform found = FindTransform(root, name, log);
            return found != null ? found.gameObject : null;
        }

        /// <summary>
        /// The descendant of root named name (depth first); no log.
        /// </summary>
        public static Transform FindInChildren(Object root, string name)
        {
            return FindTransform(root, name, false);
        }

        public static T FindComponent<T>(Object root, string name, bool log = true) where T : Component
        {
            Transform found = FindTransform(root, name, log);
            if (found == null) return null;
            T component = found.GetComponent<T>();
            if (component == null && log)
            {
                XKLog.Log("Error", "Finder: '" + name + "' has no " + typeof(T).Name);
            }
            return component;
        }

        /// <summary>
        /// The first descendant of root whose name contains part.
        /// </summary>
        public static Transform FindTransformC(Object root, string part, bool log = true)
        {
            Transform rootTr = ToTransform(root);
            Transform found = rootTr != null && part != null ? Search(rootTr, part, true) : null;
            if (found == null && log) LogNotFound(rootTr, part);
            return found;
        }

        /// <summary>
        /// All the descendants of root whose names contain part, in depth-first order.
        /// </summary>
        public static GameObject[] FindGameObjectsC(Object root, string part, bool log = true)
        {
            List<GameObject> found = new List<GameObject>();
            Transform rootTr = ToTransform(root);
            if (rootTr != null && part != null) Collect(rootTr, part, found);
            if (found.Count == 0 && log) LogNotFound(rootTr, part);
            return found.ToArray();
        }
        #endregion

        #region Internals
        private static Transform ToTransform(Object root)
        {
            if (root == null) return null;
            GameObject go = root as GameObject;
            if (go != null) return go.transform;
            Component component = root as Component;
            return component != null ? component.transform : null;
        }

        private static Transform Search(Transform parent, string name, bool contains)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (contains ? child.name.Contains(name) : child.name == name) return child;
                Transform found = Search(child, name, contains);
                if (found != null) return found;
            }
            return null;
        }

        private static void Collect(Transform parent, string part, List<GameObject> found)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name.Contains(part)) found.Add(child.gameObject);
                Collect(child, part, found);
            }
        }

        private static void LogNotFound(Transform root, string name)
        {
            XKLog.Log("Error", "Finder: '" + name + "' not found under " + (root != null ? "'" + root.name + "'" : "the scene"));
        }
        #endregion
    }
}
