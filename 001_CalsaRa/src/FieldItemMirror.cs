/*
 * Mirror field item placed by tap, taking AllyGroupMirror groups from the equipment factory pool
 * and limiting them by the item's MaxCount; using it also plays the mirror sound.
 */
using UnityEngine;
using JalbeVio;

public sealed class FieldItemMirror : FieldItem
{

    // Methods
    public                  FieldItemMirror() : base(Equipment.EInputType.Tap, EFieldItemType.Mirror)
    {

    }

    // Override FieldItem
    protected override IAllyGroup       GetGroupFactoryElement()
    {
        return JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupMirror>().GetElement();
    }

    protected override bool             CanAddNewInstance()     
    { 
        return MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupMirror>().UsedElementsCount < ItemDatas.MaxCount; 
    }

    public override void OnUseEquipment()
    {
        base.OnUseEquipment();

        // Played after the base use logic, so the sound follows the stock decrement and the group
        // start.
        JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound(SoundConfig.EItemSound.Mirror);
    }
}
