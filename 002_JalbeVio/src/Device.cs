using UnityEngine;

namespace JalbeVio
{
    /// <summary>
    /// Facts about the device the game runs on. CloudDataPath is the folder whose files the device keeps in
    /// its cloud backup: the "Cloud" folder under
    /// Application.persistentDataPath.
    /// </summary>
    public static class Device
    {
        public static string CloudDataPath
        {
            get { return Application.persistentDataPath + "/Cloud"; }
        }
    }
}
