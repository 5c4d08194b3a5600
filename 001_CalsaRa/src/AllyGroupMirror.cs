/*
 * Mirror group of SpecialEffect mirrors, linked into a doubly linked chain that closes into a ring
 * when the last one is added, and shut down 90 seconds after starting.
 */
using UnityEngine;
using JalbeVio;

public sealed class AllyGroupMirror : AllyGroupTimed<Mirror, AllyGroupMirror>
{
	private const float c_Duration = 90f;

	protected override void InitializeItem(Mirror item)
	{
		base.InitializeItem(item);
		// m_Items does not yet hold the new item, so in a two-mirror group the first mirror (list
		// empty) loses its transmitter and the second (list holding one) loses its receptor.
		if (Count == 2)
		{
			if (m_Items.Count == 1)
			{
				item.ActivateReceptor(false);
			}
			else
			{
				item.ActivateTransmitter(false);
			}
		}
		int lastIndex = m_Items.Count - 1;
		// The final item links between the last and first mirrors to close the ring; with Count 3,
		// mirror 2 gets previous 1 and next 0. Earlier items only link after the last one.
		if (m_Items.Count == Count - 1)
		{
			Mirror current = m_Items[lastIndex];
			Mirror first = m_Items[0];
			item.PreviousMirror = current;
			item.NextMirror = first;
			current.NextMirror = item;
			first.PreviousMirror = item;
		}
		else if (lastIndex >= 0)
		{
			(item.PreviousMirror = m_Items[lastIndex]).NextMirror = item;
		}
	}

	public override void StartItems()
	{
		base.StartItems();
		int max = m_Items.Count;
		for (int i = 0; i < max; ++i)
		{
			// Every mirror is activated except the first, which stays inactive when the group has
			// two or fewer.
			m_Items[i].ActivateMirror(i != 0 || max > 2);
		}
	}

	public override void ApplyLaserEffectToGroup()
	{
		base.ApplyLaserEffectToGroup();
		for (int i = 0, imax = m_Items.Count; i < imax; ++i)
		{
			m_Items[i].OnTouchedByLaser();
		}
	}

	protected override FactoryBase<Mirror> ItemFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact.GetFactoryOfType<Mirror>();
		}
	}

	protected override FactoryBase<AllyGroupMirror> GroupFactory
	{
		get
		{
			return MonoBehaviourPersistantSingleton<GameManager>.Instance.EquipmentFact.GetFactoryOfType<AllyGroupMirror>();
		}
	}

	protected override int Count
	{
		get
		{
			return m_FieldItem.ItemDatas.SpecialEffect;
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
