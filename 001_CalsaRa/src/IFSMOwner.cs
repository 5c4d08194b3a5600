/// <summary>
/// Self-referencing constraint: a class Foo implementing IFSMOwner&lt;Foo&gt; must return a
/// SimpleFSM&lt;Foo&gt; typed to itself.
/// </summary>
public interface IFSMOwner<O> where O:IFSMOwner<O> {
    SimpleFSM<O> GetFSM();
}
