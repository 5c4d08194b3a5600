/*
 * After the shared release steps, returns this cocoon explosion to its own pool in the explosion
 * factory.
 */
using JalbeVio;

public sealed class ExplosionCocoon : ExplosionAnimation
{
    protected override void SelfRelease()
    {
        base.SelfRelease();
        MonoBehaviourPersistantSingleton<GameManager>.Instance.ExplosionFact.GetFactoryOfType<ExplosionCocoon>().ReleaseElement(this);
    }
}
