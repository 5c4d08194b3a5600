/*
 * Gives the object a random rotation once, in Start. Each Euler axis is drawn independently
 * between MinRotation and MaxRotation, whichever way round the bounds are set. The result is
 * either added to the current angles or replaces them, in local or world space.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Class RandomRotation.
    /// </summary>
    [AddComponentMenu("FenmetraTools/SimpleMoves/RandomRotation")]
    public sealed class RandomRotation : XKBehaviour
    {
        public Vector3 MinRotation = Vector3.zero;
        public Vector3 MaxRotation = Vector3.zero;
        public bool Additive;
        public Space SpaceOfOperation = Space.Self;

        protected override void Start()
        {
            base.Start();

            Vector3 randomRotation = Vector3.zero;
            // The larger bound goes second so a reversed pair still draws within range; equal
            // bounds fall to the else branch and give that exact value.
            if (MaxRotation.x > MinRotation.x)
            {
                randomRotation.x = Random.Range(MinRotation.x, MaxRotation.x);
            }
            else
            {
                randomRotation.x = Random.Range(MaxRotation.x, MinRotation.x);
            }

            if (MaxRotation.y > MinRotation.y)
            {
                randomRotation.y = Random.Range(MinRotation.y, MaxRotation.y);
            }
            else
            {
                randomRotation.y = Random.Range(MaxRotation.y, MinRotation.y);
            }

            if (MaxRotation.z > MinRotation.z)
            {
                randomRotation.z = Random.Range(MinRotation.z, MaxRotation.z);
            }
            else
            {
                randomRotation.z = Random.Range(MaxRotation.z, MinRotation.z);
            }

            // Additive adds the draw to the current angles, so a current y of 90 plus a draw of 15
            // gives 105. Otherwise the draw becomes the rotation outright.
            if (SpaceOfOperation == Space.Self)
            {
                if (Additive == true)
                {
                    transform.localEulerAngles += randomRotation;
                }
                else
                {
                    transform.localEulerAngles = randomRotation;
                }
            }
            else
            {
                if (Additive == true)
                {
                    transform.eulerAngles += randomRotation;
                }
                else
                {
                    transform.eulerAngles = randomRotation;
                }
            }
        }
    }
}
