namespace UnitySlippyMap.GUI
{
	/// <summary>
	/// This defines the prototype of the Map.OnGUI() delegates.
	/// Returns true if an input has been intercepted by the GUI (= no more map input reading should occur).
	/// </summary>
	public delegate bool GUIDelegate(UnitySlippyMap.Map map);
}
