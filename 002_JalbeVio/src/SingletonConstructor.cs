/*
 * Central registry that builds manager singletons on demand. InitializeTables registers one
 * factory delegate per type. GetInstanceTable fills the tables on first use, then for an unseen
 * type runs its factory, stores the result and calls Initialize on it once. Later calls return the
 * stored object, so every caller asking for the same type shares one instance. Factories can be
 * added or replaced through PushCreatorTable, and a factory can check ContainsInstance to avoid
 * building a duplicate.
 */
using System.Collections;

namespace JalbeVio
{
    using Asset;
    using Context;
    using Net;
    using Pause;
    using Replay;
    using Sound;

    public class SingletonConstructor : XKObject
    {
        public delegate XKObject Construct();

        /// <summary>
        /// Maps a Type to its Construct delegate; there is one factory per type, and a later push
        /// replaces the earlier one.
        /// </summary>
        private static Hashtable s_CreatorTable = new Hashtable();
        /// <summary>
        /// Maps a Type to its created instance; each type gets an entry at most once, and nothing
        /// here removes it.
        /// </summary>
        private static Hashtable s_InstanceTable = new Hashtable();
        /// <summary>
        /// Set at the end of InitializeTables; GetInstanceTable uses it to register the default
        /// factories lazily on its first call.
        /// </summary>
        private static bool s_Initialized = false;
        /// <summary>
        /// Off by default; when set, registration and creation are logged.
        /// </summary>
        private static bool s_Log = false;

        /// <summary>
        /// To implement new XKSingleton::CreateInstance function
        /// This function set all CreateInstance functions in hashtable
        /// </summary>
        public static void InitializeTables()
        {
            // Registers the 22 built-in manager factories. Calling this again re-pushes them,
            // replacing any custom factory pushed earlier for these types.
            PushCreatorTable(typeof(AssetManager), new Construct(AssetManager.CreateInstance));
            PushCreatorTable(typeof(BundleManager), new Construct(BundleManager.CreateInstance));
            PushCreatorTable(typeof(CameraManager), new Construct(CameraManager.CreateInstance));
            PushCreatorTable(typeof(ConfigManager), new Construct(ConfigManager.CreateInstance));
            PushCreatorTable(typeof(ControllerManager), new Construct(ControllerManager.CreateInstance));
            PushCreatorTable(typeof(CoroutineManager), new Construct(CoroutineManager.CreateInstance));
            PushCreatorTable(typeof(NetworkManager), new Construct(NetworkManager.CreateInstance));
            PushCreatorTable(typeof(NotifierManager), new Construct(NotifierManager.CreateInstance));
            PushCreatorTable(typeof(PauseManager), new Construct(PauseManager.CreateInstance));
            PushCreatorTable(typeof(PhysicManager), new Construct(PhysicManager.CreateInstance));
            PushCreatorTable(typeof(SaveManager), new Construct(SaveManager.CreateInstance));
            PushCreatorTable(typeof(SessionManager), new Construct(SessionManager.CreateInstance));
            PushCreatorTable(typeof(ScreenshotManager), new Construct(ScreenshotManager.CreateInstance));
            PushCreatorTable(typeof(Uninput), new Construct(Uninput.CreateInstance));
            PushCreatorTable(typeof(WindManager), new Construct(WindManager.CreateInstance));
            PushCreatorTable(typeof(ReplayManager), new Construct(ReplayManager.CreateInstance));
            PushCreatorTable(typeof(RecorderManager), new Construct(RecorderManager.CreateInstance));
            PushCreatorTable(typeof(SoundManager), new Construct(SoundManager.CreateInstance));
            PushCreatorTable(typeof(MusicManager), new Construct(MusicManager.CreateInstance));
            PushCreatorTable(typeof(ContextManager), new Construct(ContextManager.CreateInstance));
            PushCreatorTable(typeof(DownloadManager), new Construct(DownloadManager.CreateInstance));
            PushCreatorTable(typeof(RequestManager), new Construct(RequestManager.CreateInstance));

            s_Initialized = true;
        }

        public static void PushCreatorTable(System.Type t, Construct ctr)
        {
            // A type already present has its factory overwritten rather than rejected, which is
            // how a custom factory can replace a default one.
            if (!s_CreatorTable.Contains(t))
            {
                s_CreatorTable.Add(t, ctr);
                if (s_Log)
                {
                    XKLog.Log("Info", "SingletonConstructor : '" + t + "' constructor added.");
                }
            }
            else
            {
                s_CreatorTable[t] = ctr;
                if (s_Log)
                {
                    XKLog.Log("Info", "SingletonConstructor : '" + t + "' constructor updated.");
                }
            }
        }

        private static void CreateInstanceTable(System.Type t)
        {
            // With no factory the instance table stays unchanged, so GetInstanceTable returns null
            // for this type.
            if (!s_CreatorTable.Contains(t))
            {
                XKLog.Log("Error", "Contructor of type '" + t + "' has not been defined into SingletonConstructor tables. You may need to use function PushCreatorTable().");
                XKLog.Log("Error", UnityEngine.StackTraceUtility.ExtractStackTrace());
                return;
            }

            // The factory's result is stored even when it is null. Hashtable accepts null values,
            // so later lookups find the key and return null without retrying.
            XKObject instance = (s_CreatorTable[t] as Construct)();
            s_InstanceTable.Add(t, instance);

            if (s_Log)
            {
                XKLog.Log("Infos", "SingletonConstructor : '" + t + "' instance created.");
            }
        }

        /// <summary>
        /// Get the instance of the XKSingleton's derived class via its type t.
        /// Call Initialize to ensure the Instance is ready to use.
        /// Do no mistake it with XKSingleton.Instance().
        /// </summary>
        /// <param name="t">Type of XKSingleton's derived class</param>
        /// <returns>Instance of XKSingleton's derived class.</returns>
        public static XKObject GetInstanceTable(System.Type t)
        {
            // Avoid XKObjects to create SingletonCreator
            if (!s_Initialized)
            {
                InitializeTables();
            }

            if (!s_InstanceTable.Contains(t))
            {
                // Initialize runs only on creation and after the instance is stored, so a lookup
                // of the same type during Initialize returns this object instead of building a
                // second one.
                CreateInstanceTable(t);
                XKObject created = s_InstanceTable[t] as XKObject;
                if (created != null)
                {
                    created.Initialize();
                }
            }

            return s_InstanceTable[t] as XKObject;
        }

        public static bool ContainsInstance(System.Type t)
        {
            // Checks for a created instance without triggering creation or table initialization.
            return s_InstanceTable.Contains(t);
        }

        public static bool ContainsConstructor(System.Type t)
        {
            return s_CreatorTable.Contains(t);
        }
    }
}
