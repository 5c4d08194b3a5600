/// <summary>
/// Base state for the equipment FSM; its touch hook does nothing unless a state overrides it.
/// </summary>
public class EquipmentState : BaseState<Equipment>
{
    public EquipmentState()
    {
    }

    // Called when the equipment is touched (update in different states)
    public virtual void OnTouched()
    {

    }
}
