/*
 * Sets the object's local scale once, in Start, to a random vector. Each axis is drawn
 * independently between MinScale and MaxScale, whichever way round the bounds are set.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Class RandomScale.
    /// </summary>
    [AddComponentMenu("FenmetraTools/SimpleMoves/RandomScale")]
    public sealed class RandomScale : XKBehaviour
    {
        public Vector3 MinScale = Vector3.zero;
        public Vector3 MaxScale = Vector3.zero;

        protected override void Start()
        {
            base.Start();

            Vector3 randomScale = Vector3.zero;
            // The bounds are ordered per axis before drawing, so a reversed pair still draws
            // within range.
            if (MaxScale.x > MinScale.x)
            {
                randomScale.x = Random.Range(MinScale.x, MaxScale.x);
            }
            else
            {
                randomScale.x = Random.Range(MaxScale.x, MinScale.x);
            }

            if (MaxScale.y > MinScale.y)
            {
                randomScale.y = Random.Range(MinScale.y, MaxScale.y);
            }
            else
            {
                randomScale.y = Random.Range(MaxScale.y, MinScale.y);
            }

            if (MaxScale.z > MinScale.z)
            {
                randomScale.z = Random.Range(MinScale.z, MaxScale.z);
            }
            else
            {
                randomScale.z = Random.Range(MaxScale.z, MinScale.z);
            }

            // The draw replaces the scale rather than multiplying it; with the default zero bounds
            // every axis comes out 0.
            transform.localScale = randomScale;
        }
    }
}
