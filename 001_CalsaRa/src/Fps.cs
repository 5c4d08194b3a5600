/*
 * Shows the average frame rate in a TextMesh, refreshed every half second of scaled time.
 */
using UnityEngine;
using JalbeVio;

public sealed class Fps : XKBehaviour
{
    private float updateInterval = 0.5f;

    private float accum = 0; // FPS accumulated over the interval
    private float frames = 0; // Frames drawn over the interval
    private float timeleft = 0; // Left time for current interval

    private TextMesh m_Text = null;

    protected override void Start()
    {
        base.Start();

        m_Text = gameObject.GetComponent<TextMesh>();

        timeleft = this.updateInterval;

        gameObject.GetComponent<Renderer>().enabled = true;
    }

    protected override void Update()
    {
        base.Update();

        timeleft -= Time.deltaTime;
        // Adds this frame's rate scaled by timeScale. At timeScale 1 and 0.02 s per frame it adds
        // 50, and 25 such frames in 0.5 s average to 50.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        if (timeleft <= 0.0)
        {
            float fps = accum / frames;
            m_Text.text = string.Format("{0} Fps", fps.ToString("f2"));

            timeleft = this.updateInterval;
            accum = 0.0F;
            frames = 0;
        }
    }
}
