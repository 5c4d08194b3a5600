/*
 * Shows the wagon's selection sprites and arrows blinking until the wagon is touched, then starts
 * the laser and switches to StartFireState. The blink starts on the selection sprites and then
 * moves outward through four arrow sprites on each side, one step every c_Delay seconds. Every
 * coroutine runs on the owner, so Leave stops all of them together.
 */
using System.Collections;

using UnityEngine;

using JalbeVio;

public sealed class WaitForInputState : WagonState
{
	/// <summary>
	/// The blink factor moves 3 units per second, so each 0-to-1 sweep takes about 1/3 s and a full
	/// cycle about 2/3 s.
	/// </summary>
	private const float				c_BlinkSpeed			= 3f;
	/// <summary>
	/// Stagger between the start of each blinking ring of sprites.
	/// </summary>
	private const float				c_Delay					= 1f / 6f;
	private static readonly Color	c_BlinkColor			= Color.white;

	public WaitForInputState()
	{
	}

	public override void Enter()
	{
		base.Enter();

		m_Owner.ActivateArrows(true);

		m_Owner.StartCoroutine(StartBlink(m_Owner));
	}

	public override void Update()
	{
		base.Update();

		if (m_Owner.IsTouched)
		{
			m_Owner.StartLaser();

			AskForNewState<StartFireState>();
		}
	}

	public override void Leave()
	{
		base.Leave();

		// This stops every coroutine on the owner, including the endless BlinkElements loops
		// started from StartBlink.
		m_Owner.StopAllCoroutines();
		m_Owner.ActivateArrows(false);
	}

	private static IEnumerator StartBlink(Wagon owner)
	{
		owner.StartCoroutine(BlinkElements(owner.WagonSelectHSpriteL, owner.WagonSelectHSpriteR));

		yield return new WaitForSeconds(c_Delay);

		GameObject arrowsRight = owner.ArrowsRight;
		GameObject arrowsLeft  = owner.ArrowsLeft;

		// The "1/H" to "4/H" paths are looked up under both arrow roots, so the left and right
		// sprites at the same step blink in sync.
		owner.StartCoroutine(BlinkElements(
			Finder.FindComponent<tk2dBaseSprite>(arrowsRight.transform, "1/H"),
			Finder.FindComponent<tk2dBaseSprite>(arrowsLeft.transform, "1/H")
		));

		yield return new WaitForSeconds(c_Delay);

		owner.StartCoroutine(BlinkElements(
			Finder.FindComponent<tk2dBaseSprite>(arrowsRight.transform, "2/H"),
			Finder.FindComponent<tk2dBaseSprite>(arrowsLeft.transform, "2/H")
		));

		yield return new WaitForSeconds(c_Delay);

		owner.StartCoroutine(BlinkElements(
			Finder.FindComponent<tk2dBaseSprite>(arrowsRight.transform, "3/H"),
			Finder.FindComponent<tk2dBaseSprite>(arrowsLeft.transform, "3/H")
		));

		yield return new WaitForSeconds(c_Delay);

		owner.StartCoroutine(BlinkElements(
			Finder.FindComponent<tk2dBaseSprite>(arrowsRight.transform, "4/H"),
			Finder.FindComponent<tk2dBaseSprite>(arrowsLeft.transform, "4/H")
		));
	}

	private static IEnumerator BlinkElements(params tk2dBaseSprite[] sprites)
	{
		float colorCoef			= 0f;
		bool isDecrementing		= false;

		// This loop never exits on its own; it keeps running until a coroutine stop on the owner
		// ends it.
		while (true)
		{
			if (isDecrementing)
			{
				colorCoef -= c_BlinkSpeed * Time.deltaTime;
			}
			else
			{
				colorCoef += c_BlinkSpeed * Time.deltaTime;
			}

			// The factor is clamped to 1 and then to 0, and its direction flips at each end,
			// giving a back-and-forth fade between the blink color and the touched color.
			if (colorCoef > 1f)
			{
				colorCoef		= 1f;
				isDecrementing	= true;
			}
			else if (colorCoef <= 0f)
			{
				colorCoef		= 0f;
				isDecrementing	= false;
			}

			Color col = Color.Lerp(c_BlinkColor, Wagon.c_WagonSelectColorTouched, colorCoef);

			for (int i = 0; i < sprites.Length; i++)
			{
				sprites[i].color = col;
			}

			yield return null;
		}
	}
}
