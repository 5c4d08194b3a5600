/// <summary>
/// A map marker that also stores its last game day as a long and reports whether it was played
/// today.
/// </summary>
public interface IMarkerHome:IMarkerLC
{
    long LastGameDay { get; set; }
    bool HasBeenPlayedToday { get; }

}
