/// <summary>
/// State with no behaviour of its own beyond the AIState base.
/// </summary>
public sealed class IdleState : AIState
{
	public IdleState() { }
}
