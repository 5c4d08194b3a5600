/// <summary>Burnt state.</summary>
public sealed class BurnTilDieState : AIState
{
    #region Methods
    public override void Enter()
    {
        base.Enter();
        // The owner is marked condemned once, on entry.
        m_Owner.IsCondemned = true;
    }

    public override void Update()
    {
        base.Update();

        float deltaTime = UnityEngine.Time.deltaTime;
        // Each frame this state lasts, a BurntModifier is required with that frame's delta time.
        m_Owner.AIModifiersComp.RequireModifier<BurntModifier>(deltaTime);
    }
    #endregion Methods
}
