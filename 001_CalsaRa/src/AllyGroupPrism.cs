/*
 * Prism group with the base count of one, which shuts its prism down 90 seconds after StartItems;
 * prisms come from the AI factory and the group from the equipment factory.
 */
using UnityEngine;
using ITowerOfBabel.IG;
using JalbeVio;

public sealed class AllyGroupPrism : AllyGroupTimed<Prism, AllyGroupPrism>
{
	private const float c_Duration = 90f;

	protected override FactoryBase<Prism> ItemFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<Prism>();
		}
	}

	protected override FactoryBase<AllyGroupPrism> GroupFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupPrism>();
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
