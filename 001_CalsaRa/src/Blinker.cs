/*
 * Tints an IBlinking's ComputedColor for a short burst. Once activated, every frame it writes back
 * Matht.ScaleRGB of that color and the current phase color, switches phase every 0.05 s, and
 * disables itself after 0.2 s. AddBlinker attaches and initializes the component, and Activate
 * starts or restarts a burst.
 */
using UnityEngine;

using JalbeVio;

public sealed class Blinker : XKBehaviour
{
	private const float c_BlinkPeriod = 0.05f;
	private const float c_BlinkDuration = 0.2f;

	private Color m_BaseColor;
	private Color m_BlinkColor;

	private Color m_CurrentColor;

	private IBlinking m_Blinking;

	private float m_BlinkTimerPeriod;
	private float m_BlinkTimer;
	private bool m_WasBlinkColor;
	private bool m_Activated;

	/// <summary>
	/// A blinker that was added but not activated before Start stays disabled, so it does nothing
	/// until Activate is called.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		if (!m_Activated)
			this.enabled = false;
	}

    protected override void Update()
    {
        base.Update();

        m_BlinkTimer -= Time.deltaTime;
        if (m_BlinkTimer < 0.0f)
        {
            this.enabled = false;
            return;
        }

        m_BlinkTimerPeriod -= Time.deltaTime;
        if (m_BlinkTimerPeriod < 0)
        {
            // OnEnable does not reset m_WasBlinkColor, so the phase carries over between bursts.
            // From a fresh init, the switch at 0.05 s picks the base color and the one at 0.10 s
            // picks the blink color.
            m_CurrentColor = (m_WasBlinkColor) ? m_BlinkColor : m_BaseColor;
            m_WasBlinkColor = !m_WasBlinkColor;
            m_BlinkTimerPeriod = c_BlinkPeriod;
        }

        m_Blinking.ComputedColor = Matht.ScaleRGB(m_Blinking.ComputedColor, m_CurrentColor);
    }

	private void OnEnable()
	{
		m_BlinkTimerPeriod = c_BlinkPeriod;
		m_BlinkTimer = c_BlinkDuration;
	}

	public static Blinker AddBlinker(IBlinking blinking, Color baseCol, Color blinkCol)
	{
		Blinker blinker = blinking.gameObject.AddComponent<Blinker>();
		blinker.InitializeBlinker(blinking, baseCol, blinkCol);
		return blinker;
	}

	public void InitializeBlinker(IBlinking blinking, Color baseCol, Color blinkCol)
	{
		m_Blinking = blinking;
		m_BaseColor = baseCol;
		m_BlinkColor = blinkCol;
		m_CurrentColor = baseCol;
		this.m_WasBlinkColor = false;
	}

	public void Activate()
	{
		m_BlinkTimer = Blinker.c_BlinkDuration;
		m_Activated = true;
        this.enabled = true;
	}
}
