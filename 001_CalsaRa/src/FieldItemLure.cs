/*
 * Lure field item placed by tap, taking AllyGroupLure groups from the equipment factory pool and
 * limiting them by the item's MaxCount; using it also plays the lure sound.
 */
using UnityEngine;
using JalbeVio;

public sealed class FieldItemLure : FieldItem
{

    // Methods
    public                  FieldItemLure() : base(Equipment.EInputType.Tap, EFieldItemType.Lure)
    {

    }

    // Override FieldItem
    protected override IAllyGroup       GetGroupFactoryElement()
    {
        return JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupLure>().GetElement();
    }

    protected override bool             CanAddNewInstance()     
    { 
        return MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupLure>().UsedElementsCount < ItemDatas.MaxCount; 
    }

    public override void OnUseEquipment()
    {
        base.OnUseEquipment();
        // Played after the base use logic, so the sound follows the stock decrement and the group
        // start.
        JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.SoundConfig.PlaySound(SoundConfig.EItemSound.Lure);
    }
}
