/*
 * Describes a hit area by its center point and radius.
 */
using UnityEngine;

public interface IHitable
{
    Vector3 HitableCenter { get; }
    float HitableRadius { get; }
}
