/// <summary>
/// State for unlocked equipment with nothing in stock: it shows zero progress and, when touched,
/// marks the equipment seen and starts production.
/// </summary>
public sealed class UnavailableState : EquipmentState
{
    public UnavailableState()
    {
    }

    public override void    Enter()
    {
        base.Enter();

        // Resets the displayed progress, so the next production run is drawn from empty.
        m_Owner.ProductionCoef = 0.0f;
    }

    public override void    OnTouched()
    {
        base.OnTouched();

        m_Owner.AlreadySaw = true;

        AskForNewState<InProductionState>();
    }
}
