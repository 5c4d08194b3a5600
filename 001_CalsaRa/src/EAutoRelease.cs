/*
 * When an animation releases itself back to its factory. Kept as a byte by the explosions, where
 * 0 means no self release.
 */
public enum EAutoRelease : byte
{
    OnAnimationEnd = 1,
}
