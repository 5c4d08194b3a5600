/*
 * A laser source reporting its position, how many lasers it made, whether it owns a laser, and
 * immunity to one.
 */
using UnityEngine;

public interface ILaserGenerator
{
    int GeneratedLaserCount { get; }
    bool Has(Laser l);
    bool CannotHitByLaser(Laser l);
    Vector3 Position { get; }
}
