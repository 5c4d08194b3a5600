using UnityEngine;
using JalbeVio;

/// <summary>
/// All the dynamically created things in InGameState
/// </summary>
public sealed class DecorFactory : MultiUniqueFactoryBase
{
	// Constants
	private const string c_PathToPrefabs = "Prefabs/Decor/";
	public const int c_CraterCount = 15;
	public const int c_MapSmokeCount = 10;
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="root">Our root</param>
	/// <param name="deviceIsSimulated">Is device alias simulated ?</param>
	public DecorFactory(Transform root, bool deviceIsSimulated)
		: base(root, deviceIsSimulated)
	{
		CreateFactory<Crater>("Crater", c_CraterCount, c_PathToPrefabs + "Crater");
		CreateFactory<MapSmoke>("MapSmoke", c_MapSmokeCount, c_PathToPrefabs + "MapSmoke");
	}
}
