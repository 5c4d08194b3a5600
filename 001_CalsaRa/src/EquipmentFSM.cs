/// <summary>
/// FSM for one Equipment that adds OnTouched, forwarding a touch to the current EquipmentState so
/// each state decides what a touch does.
/// </summary>
public sealed class EquipmentFSM : SimpleFSM<Equipment>
{
    public EquipmentFSM(Equipment owner) : base(owner)
    { 
    }

    public void     OnTouched()
    {
        // Every state this FSM runs must derive from EquipmentState; any other state type throws
        // InvalidCastException here.
        var currentState = (EquipmentState)CurrentState;
        currentState.OnTouched();
    }
}
