/*
 * Pool holding a single southern cross, built from the SouthernCross gameplay prefab.
 */
using UnityEngine;

public sealed class SouthernCrossFactory : FactoryBase<SouthernCross>
{
    public const int c_SouthernCrossCount = 1;

    public SouthernCrossFactory(Transform root, bool deviceIsSimulated)
        : base(root, c_SouthernCrossCount, "Prefabs/Gameplay/SouthernCross")
    {
    }
}
