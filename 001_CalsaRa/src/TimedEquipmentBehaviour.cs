/*
 * Equipment that runs for Duration seconds after InitializeBehaviour and then calls
 * OnEndUseEquipment once; Duration must be set before initialization to take effect.
 */
using UnityEngine;
using JalbeVio;

public abstract class TimedEquipmentBehaviour : EquipmentBehaviour
{
	private float m_Timer;
	private float m_Duration;

	public override void InitializeBehaviour()
	{
		base.InitializeBehaviour();
		m_Timer = m_Duration;
	}

	protected override void Update()
	{
		base.Update();
		// Once the timer drops below zero it stops, so the end fires once per initialization; a
		// Duration of 0 fires on the first frame.
		if (m_Timer >= 0f)
		{
			m_Timer -= Time.deltaTime;
			if (m_Timer <= 0f)
			{
				OnEndUseEquipment();
			}
		}
	}

	public float Duration
	{
		get
		{
			return m_Duration;
		}
		set
		{
			m_Duration = value;
		}
	}

	protected float Timer
	{
		get
		{
			return m_Timer;
		}
	}

	protected virtual void OnEndUseEquipment()
	{
	}
}
