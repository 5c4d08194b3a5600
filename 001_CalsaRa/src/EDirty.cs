/*
 * Dirty state of a southern cross, kept as a byte (SouthernCross.Dirty): OscParsed while the
 * frame's laser overlap check has not found the cross again (dirty), OscNotParsed once it has.
 */
public enum EDirty : byte
{
    OscParsed = 0,
    OscNotParsed = 1,
}
