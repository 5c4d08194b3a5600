using static AI;
using UnityEngine;

/// <summary>
/// Abstract Enemy base whose subclasses report the Hornet sprite type unless they override
/// SpriteType.
/// </summary>
public abstract class UnderMonsters : Enemy
{
    public override ESpriteType SpriteType
    { get { return ESpriteType.Hornet; } }
}
