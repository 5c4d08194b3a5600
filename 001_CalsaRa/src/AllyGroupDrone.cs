/*
 * Drone group with the base count of one, taking drones from the AI factory and returning itself
 * to the equipment factory.
 */
using UnityEngine;
using JalbeVio;

public sealed class AllyGroupDrone : AllyGroup<Drone, AllyGroupDrone>
{
	protected override FactoryBase<Drone> ItemFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<Drone>();
		}
	}

	protected override FactoryBase<AllyGroupDrone> GroupFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupDrone>();
		}
	}
}
