using UnityEngine;

/// <summary>
/// Manage the wagons of the game.
/// There are two wagons in the game.
/// </summary>
public sealed class WagonFactory : FactoryBase<Wagon>
{
  #region Fields

  /// <summary>
  /// Capacity of the list.
  /// </summary>
  public const int c_WagonCount = 2;

  #endregion // Fields

  #region Abstract methods

  /// <summary>
  /// Build/fill the factory.
  /// </summary>
  /// <param name="root">Transform parent of prefabs</param>
  public WagonFactory(Transform root, bool deviceIsSimulated) : base(root, c_WagonCount, @"Prefabs/Gameplay/Wagon")
  {
  }
  #endregion // Abstract methods
}

/* EOF */
