/*
 * An equipment entry identified by type and per-type index, with a level, unlock state and check,
 * display strings, an Unlock action and a debug relock.
 */
using static Equipment;
using UnityEngine;

public interface IUnlockableElement
{
    EEquipmentType EquipmentType { get; }
    byte EquipmentIdxForType { get;}

    byte Level { get; }

    bool IsUnlocked { get;}

    bool IsUnlockable();
    string GetPrerequisitesStr();
    string GetPurchaseStr();
    void Unlock();

    void DebugLock();
}
