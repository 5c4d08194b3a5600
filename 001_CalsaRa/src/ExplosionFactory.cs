/*
 * Builds one pooled sub-factory per explosion type under a common root. Each sub-factory loads its
 * prefab from the Explosion prefab folder and gets its own count. Explosion subclasses later fetch
 * their matching pool by type through GetFactoryOfType to return themselves.
 */
using UnityEngine;

public sealed class ExplosionFactory : MultiUniqueFactoryBase
{
    private const string c_PathToPrefabs = "Prefabs/Gameplay/Explosion/";

	/// <summary>
	/// Per-type counts passed to CreateFactory: 10 steer gas clouds, 30 destructions, 2 nuclear
	/// blasts and 10 cocoons.
	/// </summary>
	private const int c_MaxExplosionRepSteerCount = 10;
	private const int c_MaxExplosionDestructionCount = 30;
	private const int c_MaxExplosionNuclearCount = 2;
	private const int c_MaxExplosionCocoonCount = 10;

    public ExplosionFactory(Transform root, bool deviceIsSimulated)
        : base(root, deviceIsSimulated)
    {
        CreateFactory<ExplosionRepulsiveWithSteer>("ExplosionRepulsiveWithSteer", c_MaxExplosionRepSteerCount, c_PathToPrefabs + "ExplosionRepulsiveWithSteer");
        CreateFactory<ExplosionDestruction>("ExplosionDestruction", c_MaxExplosionDestructionCount, c_PathToPrefabs + "ExplosionDestruction");
        CreateFactory<ExplosionNuclear>("ExplosionNuclear", c_MaxExplosionNuclearCount, c_PathToPrefabs + "ExplosionNuclear");
        CreateFactory<ExplosionCocoon>("ExplosionCocoon", c_MaxExplosionCocoonCount, c_PathToPrefabs + "ExplosionCocoon");
    }
}
