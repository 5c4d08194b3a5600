/*
 * An ally that can take damage, exposing its position, a radius, and settable respite, free and
 * blinking state.
 */
using UnityEngine;

public interface IAttackableAlly
{
    Vector3 Position { get; }
    float InteressantRadius { get; }
    float RespiteTime { get; set; }
    bool IsFree { get; set; }
    bool IsBlinking { get; set; }

    void TakeDamages(float damages);
}
