namespace JalbeVio
{
    /// <summary>
    /// This interface is used to access
    /// instances not extending XKSingleton
    /// through SingletonConstructor.
    /// Thread safe accessors.
    /// </summary>
    public abstract class Singleton<T> : XKObject where T : Singleton<T>
    {
        public static void GetInstance(out T instance)
        {
            instance = SingletonConstructor.GetInstanceTable(typeof(T)) as T;
        }

        public static T Instance
        {
            get
            {
                return SingletonConstructor.GetInstanceTable(typeof(T)) as T;
            }
        }
    }
}
