/*
 * Creates two pooled FX sub-factories from the FXs prefab folder: animated sprites with a count of
 * 0, and slice sprites with 80.
 */
using UnityEngine;

public sealed class FXFactory : MultiUniqueFactoryBase
{
    public const string c_PathToPrefabs = "Prefabs/Gameplay/FXs/";
    private const int c_SliceCount = 80;

    public FXFactory(Transform root, bool deviceIsSimulated)
        : base(root, deviceIsSimulated)
    {
        CreateFactory<AnimatedSprite>("AnimatedFX", 0, c_PathToPrefabs + "AnimatedFX");
        CreateFactory<ManualSprite>("SliceFX", c_SliceCount, c_PathToPrefabs + "SliceFX");
    }
}
