/*
 * Turret group with the base count of one, taking turrets from the AI factory and returning itself
 * to the equipment factory.
 */
using UnityEngine;
using ITowerOfBabel.IG;
using JalbeVio;

public sealed class AllyGroupTurret : AllyGroup<Turret, AllyGroupTurret>
{
	protected override FactoryBase<Turret> ItemFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<Turret>();
		}
	}

	protected override FactoryBase<AllyGroupTurret> GroupFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupTurret>();
		}
	}
}
