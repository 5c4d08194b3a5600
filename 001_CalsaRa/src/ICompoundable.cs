/*
 * Exposes a Transform, which any Unity Component already provides through its transform property.
 */
using UnityEngine;

public interface ICompoundable
{
    Transform transform { get; }
}
