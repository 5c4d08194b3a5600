/*
 * A home marker that also carries a settable key of generic type K.
 */
using UnityEngine;

public interface IMarkerKey<K>:IMarkerHome
{
    K Key { get; set; }
}
