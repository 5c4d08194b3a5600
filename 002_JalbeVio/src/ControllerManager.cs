namespace JalbeVio
{
    /// <summary>
    /// The framework's manager of the network context's controllers (ContextManager gets it when
    /// ContextManager.s_UseControllerManager is set). A singleton made through SingletonConstructor, with
    /// its own GameObject.
    /// </summary>
    public sealed class ControllerManager : ManagerBase<ControllerManager>
    {
        #region Constructors
        private ControllerManager()
        {
        }

        public static XKObject CreateInstance()
        {
            if (SingletonConstructor.ContainsInstance(typeof(ControllerManager)))
            {
                return SingletonConstructor.GetInstanceTable(typeof(ControllerManager));
            }

            if (SingletonConstructor.ContainsConstructor(typeof(ControllerManager)) == false)
            {
                XKLog.Log("Warning", "ControllerManager.CreateInstance() was called without being defined in SingletonCreator tables. This function is not meant to be used directly!");
                SingletonConstructor.PushCreatorTable(typeof(ControllerManager), new SingletonConstructor.Construct(CreateInstance));
            }

            return new ControllerManager();
        }
        #endregion
    }
}
