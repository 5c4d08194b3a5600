/*
 * Binds the generic simple state machine to a SlotEquipment owner.
 */
using JalbeVio;
using UnityEngine;

public sealed class SlotEquipmentFSM<T> : SimpleFSM<SlotEquipment<T>> where T : Item
{
    public SlotEquipmentFSM(SlotEquipment<T> owner) : base(owner) { }
}
