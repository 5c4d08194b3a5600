namespace JalbeVio
{
    /// <summary>
    /// The framework's manager for the game's configuration files (Main.RegisterConfigFiles runs once it
    /// exists). A singleton made through SingletonConstructor, with its own GameObject.
    /// </summary>
    public sealed class ConfigManager : ManagerBase<ConfigManager>
    {
        #region Constructors
        private ConfigManager()
        {
        }

        public static XKObject CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(ConfigManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(ConfigManager));
            }

            if (SingletonConstructor.ContainsConstructor(typeof(ConfigManager)) == false)
            {
                XKLog.Log("Warning", "ConfigManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(ConfigManager), new SingletonConstructor.Construct(CreateInstance));
            }

            return new ConfigManager();
        }
        #endregion
    }
}
