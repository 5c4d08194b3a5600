/*
 * A swarm that gives each member its next curve from its current one and a scale, and hears of
 * deaths.
 */
using UnityEngine;

public interface ISwarm
{
    Vector3 TargetSwarmToEat { get; set; }
    Vector3[] GetNextCurve(Transform enquirer, Vector3[] currentCurve, float scale);
    void OnEnemyDie(Vector3[] currentCurve);
}
