/// <summary>
/// State for equipment whose level is 0; it overrides nothing, so touches are ignored.
/// </summary>
public sealed class LockedState : EquipmentState
{

    public LockedState()
    {
    }
}
