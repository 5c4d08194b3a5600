/*
 * Contract for objects the touch system drives: each keeps its own touch state (finger id,
 * position, velocity, moved flag), a priority, a touch threshold, sleep and touchable flags, and
 * began, release and tap callbacks.
 */
using UnityEngine;

public interface ITouchable
{
    Vector3 TouchableCenter { get; }
    Vector3 TouchPos { get; set; }
    Vector3 Velocity { get; set; }
    string TouchableName { get; }
    float TouchedThreshold { get; }

    bool IsTouched { get; set; }
    bool HasTouchMoved { get; set; }
    int FingerId { get; set; }
    int Priority { get; set; }

    bool IsTouchable { get; set; }
    bool IsSleeping { get; set; }
    bool BeganTouchOutsideEnabled{get;}

    void OnBeganTouch();
    void OnReleaseTouch();
    void OnTapped();
    bool IsMine(ITouchable touchable);
}
