/*
 * Lure group with the base count of one, which shuts its lures down 7 seconds after StartItems;
 * lures come from the AI factory and the group from the equipment factory.
 */
using UnityEngine;
using JalbeVio;

public sealed class AllyGroupLure : AllyGroupTimed<Lure, AllyGroupLure>
{
	private const float c_Duration = 7f;

	protected override FactoryBase<Lure> ItemFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<Lure>();
		}
	}

	protected override FactoryBase<AllyGroupLure> GroupFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupLure>();
		}
	}

	protected override float Duration
	{
		get
		{
			return c_Duration;
		}
	}
}
