/*
 * A seeker with a position and a squared distance threshold, plus a hook returning an int on
 * touching an enemy.
 */
using UnityEngine;

public interface ITargetSeeker
{
    Vector3 Position { get; }
    float SqrThreshold { get; }
    int OnTouchEnemy();
}
