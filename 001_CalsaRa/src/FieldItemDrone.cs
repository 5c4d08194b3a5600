/*
 * Drone field item placed by tap; it takes its AllyGroupDrone from the equipment factory pool, and
 * CanAddNewInstance compares the pool's used elements with the item's MaxCount.
 */
using UnityEngine;
using JalbeVio;

public sealed class FieldItemDrone : FieldItem
{

    // Methods
    public                  FieldItemDrone() : base(Equipment.EInputType.Tap, EFieldItemType.Drone)
    {

    }

    // Override FieldItem
    protected override IAllyGroup       GetGroupFactoryElement()
    {
        return JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupDrone>().GetElement();
    }

    protected override bool             CanAddNewInstance()     
    { 
        return MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupDrone>().UsedElementsCount < ItemDatas.MaxCount; 
    }
}
