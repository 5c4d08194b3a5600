/// <summary>
/// State for equipment with stock ready to use: it shows full progress and, when touched, marks the
/// equipment seen and activates it.
/// </summary>
public sealed class InInventoryState : EquipmentState
{
    public InInventoryState()
    {

    }

    public override void    Enter()
    {
        // Update the visual thanks to coef
        base.Enter();

        // The setter raises ProductionCoefUpdated only if the value was not already 1.
        m_Owner.ProductionCoef = 1.0f;
    }

    public override void    OnTouched()
    {
        base.OnTouched();

        m_Owner.AlreadySaw = true;

        // We need to update the Equipment datas before going to another state
        m_Owner.ActivateEquipment();
    }
}
