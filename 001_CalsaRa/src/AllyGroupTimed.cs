/*
 * Adds a countdown to an ally group: StartItems sets it to Duration and Update decrements it,
 * shutting the items down once it goes below zero.
 */
using UnityEngine;
using JalbeVio;

public abstract class AllyGroupTimed<I, G> : AllyGroup<I, G> where I : Ally where G : XKBehaviour, IAllyGroup
{
	/// <summary>
	/// At -1 the timer stays idle until StartItems.
	/// </summary>
	private float m_Timer = -1f;
	protected abstract float Duration { get; }

	protected override void Update()
	{
		base.Update();
		if (m_Timer > 0f)
		{
			m_Timer -= Time.deltaTime;
			if (m_Timer < 0f)
			{
				OnEndTimer();
			}
		}
	}

	public override void StartItems()
	{
		base.StartItems();
		m_Timer = Duration;
	}

	protected virtual void OnEndTimer()
	{
		ShutdownItems();
	}
}
