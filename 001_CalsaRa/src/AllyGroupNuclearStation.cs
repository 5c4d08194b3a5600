/*
 * Nuclear station group with the base count of one, taking stations from the AI factory and
 * returning itself to the equipment factory.
 */
using UnityEngine;
using JalbeVio;

public sealed class AllyGroupNuclearStation : AllyGroup<NuclearStation, AllyGroupNuclearStation>
{
	protected override FactoryBase<NuclearStation> ItemFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<NuclearStation>();
		}
	}

	protected override FactoryBase<AllyGroupNuclearStation> GroupFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupNuclearStation>();
		}
	}
}
