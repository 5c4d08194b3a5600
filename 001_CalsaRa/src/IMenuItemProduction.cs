/// <summary>
/// An unlockable menu entry that can refresh its locking state on demand.
/// </summary>
public interface IMenuItemProduction : IMenuUnlockableElement {
	void UpdateLocking ();
}
