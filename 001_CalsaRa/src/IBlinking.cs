/*
 * An object exposing a settable computed color and its GameObject.
 */
using UnityEngine;

public interface IBlinking
{
    Color ComputedColor { get; set; }
    GameObject gameObject { get; }
}
