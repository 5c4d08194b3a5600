namespace UnitySlippyMap.Input
{
	/// <summary>
	/// This defines the prototype of the Map.HandleInput() delegates.
	/// </summary>
	public delegate void InputDelegate(UnitySlippyMap.Map map, bool wasInputInterceptedByGUI);
}
