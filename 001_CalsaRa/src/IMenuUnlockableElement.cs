/// <summary>
/// A menu entry that exposes its IUnlockableElement.
/// </summary>
public interface IMenuUnlockableElement:IMenuElement
{
    IUnlockableElement UnlockedElement { get;}
}
