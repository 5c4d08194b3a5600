/*
 * A fade participant with start and end hooks for fading in and out, and a write-only alpha.
 */
using UnityEngine;

public interface IFadable
{
    void StartFadingIn();
    void EndFadingIn();

    void StartFadingOut();
    void EndFadingOut();

    float Alpha { set; }
}
