using UnityEngine;

namespace JalbeVio
{
    /// <summary>
    /// To use with MonoBehaviour (like GameManager).
    /// Should not be used in scene.
    /// </summary>
    /// <typeparam name="T"> </typeparam>
    public abstract class MonoBehaviourPersistantSingleton<T> : XKBehaviour where T : Component
    {
        /// <summary>
        /// Not to access directly except from instance property.
        /// </summary>
        private static T s_Instance;

        /// <summary>
        /// True when the game object is created once and for all by the singleton instance.
        /// </summary>
        private static bool s_GameObjectCreated;

        public static bool IsInstanciated { get; private set; }

        /// <summary>
        /// Lazy instance instanciation.
        /// Only accessible in play mode.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (!IsInstanciated)
                {
                    var type = typeof(T);

                    if (!type.IsAbstract)
                    {
                        var name = type.ToString();
                        var go = new GameObject(name);
                        s_Instance = go.AddComponent<T>();

                        XKScene.DontDestroyOnLoadRecursivelyDownTop(go.transform);

                        // make sure the singleton is initialized
                        // when it is accessed outside the menu scene
                        s_GameObjectCreated = true;

                        XKLog.LogWithContext("Singleton", "GameObject created for singleton use : " + name, go);
                    }
                }

                return s_Instance;
            }
        }

        public static void GetInstance(out T instance)
        {
            instance = Instance;
        }

        protected override void Awake()
        {
            // a GameObject has already created the singleton at initialization
            if (!IsInstanciated)
            {
                base.Awake();

                XKScene.DontDestroyOnLoadRecursivelyDownTop(transform);

                s_Instance = gameObject.GetComponent<T>();
                IsInstanciated = true;

                // Component does not exist
                if (s_Instance == null)
                {
                    throw new UnityException("Component not found : " + typeof(T));
                }
            }
            else if (gameObject != s_Instance.gameObject)
            {
                // more than one GameObject is duplicating the singleton component
                if (s_GameObjectCreated)
                {
                    throw new UnityException("Must wait behaviour awoken : " + typeof(T));
                }

                // GameObject already has a singleton component
                // delete GameObject has it is supposed to be used to give the component instance
                // delete other duplicated component on that gameobject
                if (gameObject.GetComponents<MonoBehaviour>().Length > 1)
                {
                    DestroyImmediate(gameObject.GetComponent<T>());
                }
                else
                {
                    DestroyImmediate(gameObject);
                }
            }
        }
    } // class MonoBehaviourPersistantSingleton
} // namespace XKTool
