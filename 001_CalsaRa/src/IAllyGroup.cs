/*
 * Contract for an ally group built from a FieldItem that spawns, starts, releases and shuts down
 * its allies.
 */
using UnityEngine;

public interface IAllyGroup
{
    FieldItem Equip { get; }
    void Initialize(FieldItem fieldItem);
    bool SpawnAt(Vector3 pos);
    void StartItems();
    void ReleaseItem(Ally item);
    void ShutdownItems();
    void ApplyLaserEffectToGroup();
}
