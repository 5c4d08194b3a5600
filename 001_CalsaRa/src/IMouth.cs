/*
 * Extends ICompoundableEnemy with a flag telling whether it is eating.
 */
using UnityEngine;

public interface IMouth : ICompoundableEnemy {
    bool IsEating { get; }
}
