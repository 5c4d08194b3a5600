/*
 * Swarm member lifecycle: bind to an ISwarm, spawn at a position passed by reference, report spawn
 * time, die and liveness.
 */
using UnityEngine;

public interface ISpawnable {
    void InitializeSpawnable(ISwarm swarm);
    bool Spawn( ref Vector3 position);
    float GetSpawnTime();
    void Die();
    bool IsAlive();
}
