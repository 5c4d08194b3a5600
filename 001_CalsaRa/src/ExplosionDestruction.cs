/*
 * After the shared release steps, returns this destruction explosion to its own pool in the
 * explosion factory.
 */
using JalbeVio;

public sealed class ExplosionDestruction : ExplosionAnimation
{
    protected override void SelfRelease()
    {
        base.SelfRelease();
        MonoBehaviourPersistantSingleton<GameManager>.Instance.ExplosionFact.GetFactoryOfType<ExplosionDestruction>().ReleaseElement(this);
    }
}
