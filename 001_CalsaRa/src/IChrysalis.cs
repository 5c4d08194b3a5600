/*
 * A hatchable object with a hatch time, optional pulsing, and flag-gated color and scale
 * transitions from base to target values.
 */
using UnityEngine;

public interface IChrysalis
{
    float GetTimeToHatch();
    void Hatch();

    bool ShouldPulsate { get; }

    bool NeedColorTransition { get; }
    Color BaseColor { get; }
    Color TargetColor { get; }

    bool NeedScaleTransition { get; }
    float BaseScale { get; }
    float TargetScale { get; }
}
