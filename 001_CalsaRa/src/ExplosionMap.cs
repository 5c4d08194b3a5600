/*
 * After the shared release steps, returns this map explosion to its own pool in the explosion
 * factory.
 */
using JalbeVio;

public sealed class ExplosionMap : ExplosionAnimation
{
    protected override void SelfRelease()
    {
        base.SelfRelease();
        MonoBehaviourPersistantSingleton<GameManager>.Instance.ExplosionFact.GetFactoryOfType<ExplosionMap>()
                    .ReleaseElement(this);
    }
}
