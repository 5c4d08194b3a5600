/*
 * Combinable tile flags held in bits 24, 25 and 26; None is zero.
 */
using UnityEngine;

/// <summary>
/// Tile flags.
/// </summary>
[System.Flags]
public enum tk2dTileFlags
{
	None = 0,
	FlipX = (1<<24),
	FlipY = (1<<25),
	Rot90 = (1<<26), // clockwise
}
