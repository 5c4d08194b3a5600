/*
 * Pulses the alpha of a registered set of sprites and text meshes on a repeating timer. Update
 * runs the cycle only while at least one object is registered. Remove puts the DefaultHighlight
 * alpha back on the object it removes, while Shutdown just empties both lists. MaxHighlight and
 * DefaultHighlight are write-only settings that the caller supplies.
 */
using JalbeVio;

public sealed class Highlighter : XKObject {
    // public
    public float MaxHighlight {
        set { m_MaxHightlight = value; }
    }

    public float DefaultHighlight {
        set { m_DefaultHighlight = value; }
    }

    // private
    private const float c_HightlightPeriod = 1;
    private const float c_HightlightHalfPeriod = 0.5f;
    private const float c_MaxHighlightDuration = 0.3f;

    private bool m_MaxHightlighted = false;
    private float m_MaxHightlight = 0;
    private float m_DefaultHighlight = 0;
    private float m_HighlightTimer = c_HightlightPeriod;
    private readonly System.Collections.Generic.List<tk2dBaseSprite> m_Sprites = new System.Collections.Generic.List<tk2dBaseSprite>();
    private readonly System.Collections.Generic.List<tk2dTextMesh> m_Texts = new System.Collections.Generic.List<tk2dTextMesh>();

    // methods
    public Highlighter() {}

    public override void Initialize() {
        base.Initialize();

        m_MaxHightlighted = false;
        m_HighlightTimer = c_HightlightPeriod;
    }

    public override void Shutdown() {
        base.Shutdown();

        m_Sprites.Clear();
        m_Texts.Clear();
    }

    public override void Update() {
        base.Update();

        if (m_Sprites.Count == 0 && m_Texts.Count == 0) {
            return;
        }

        // The timer counts down from 1. On dropping below zero, one period is added back, so the
        // overshoot carries into the next cycle, and the hold flag clears.
        m_HighlightTimer -= UnityEngine.Time.deltaTime;
        if (m_HighlightTimer < 0) {
            m_HighlightTimer++;
            m_MaxHightlighted = false;
        }

        // The first time the timer reaches the half period, alpha snaps to the maximum and 0.3 s
        // is added, lifting the timer back above 0.5; the else branch then holds that maximum.
        // Example: 0.49 becomes 0.79 and is held until it falls to 0.5 again, so one cycle is a
        // 0.5 s ramp, a 0.3 s hold and a 0.5 s ramp, 1.3 s in all.
        if (m_HighlightTimer <= c_HightlightHalfPeriod) {
            if (!m_MaxHightlighted) {
                m_MaxHightlighted = true;
                m_HighlightTimer += c_MaxHighlightDuration;
                SetAlpha(m_MaxHightlight);
                return;
            }
        }
        else {
            if (m_MaxHightlighted) {
                return;
            }
        }

        // a is 1 while the timer is above 0.5 (the ramp before the hold) and 0 below it (the ramp
        // after the hold), so each ramp interpolates over its own half of the timer range.
        float a = m_HighlightTimer > c_HightlightHalfPeriod ? 1 : 0;
        float alpha = Matht.LinearInterpolation(m_HighlightTimer, a, c_HightlightHalfPeriod, 0, m_MaxHightlight);
        SetAlpha(alpha);
    }

    /// <summary>
    /// Duplicates are ignored, so each object gets its alpha set at most once per SetAlpha pass.
    /// </summary>
    public void Add(tk2dBaseSprite sprite) {
        if (!m_Sprites.Contains(sprite)) {
            m_Sprites.Add(sprite);
        }
    }

    public void Remove(tk2dBaseSprite sprite) {
        if (m_Sprites.Remove(sprite)) {
            sprite.SetAlpha(m_DefaultHighlight);
        }
    }

    public void Add(tk2dTextMesh sprite) {
        if (!m_Texts.Contains(sprite)) {
            m_Texts.Add(sprite);
        }
    }
    public void Remove(tk2dTextMesh sprite) {
        if (m_Texts.Remove(sprite)) {
            sprite.SetAlpha(m_DefaultHighlight);
        }
    }

    private void SetAlpha(float alpha) {
        for (int i = 0; i < m_Sprites.Count; i++) {
            m_Sprites[i].SetAlpha(alpha);
        }
        for (int i = 0; i < m_Texts.Count; i++) {
            m_Texts[i].SetAlpha(alpha);
        }
    }
}
