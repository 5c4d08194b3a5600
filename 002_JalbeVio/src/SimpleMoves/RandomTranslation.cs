/*
 * Moves the object once, in Start, either by a random offset or to a random position. Each axis is
 * drawn independently between MinTranslation and MaxTranslation, whichever way round the bounds
 * are set.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Class RandomTranslation.
    /// </summary>
    [AddComponentMenu("FenmetraTools/SimpleMoves/RandomTranslation")]
    public sealed class RandomTranslation : XKBehaviour
    {
        public Vector3 MinTranslation = Vector3.zero;
        public Vector3 MaxTranslation = Vector3.zero;
        public bool Additive;
        public Space SpaceOfOperation = Space.Self;

        protected override void Start()
        {
            base.Start();

            Vector3 randomTranslation = Vector3.zero;
            // The bounds are swapped when Max is not above Min, which keeps the range valid; equal
            // bounds yield that value.
            if (MaxTranslation.x > MinTranslation.x)
            {
                randomTranslation.x = Random.Range(MinTranslation.x, MaxTranslation.x);
            }
            else
            {
                randomTranslation.x = Random.Range(MaxTranslation.x, MinTranslation.x);
            }

            if (MaxTranslation.y > MinTranslation.y)
            {
                randomTranslation.y = Random.Range(MinTranslation.y, MaxTranslation.y);
            }
            else
            {
                randomTranslation.y = Random.Range(MaxTranslation.y, MinTranslation.y);
            }

            if (MaxTranslation.z > MinTranslation.z)
            {
                randomTranslation.z = Random.Range(MinTranslation.z, MaxTranslation.z);
            }
            else
            {
                randomTranslation.z = Random.Range(MaxTranslation.z, MinTranslation.z);
            }

            // Self works on localPosition, relative to the parent, and World works on position.
            // Additive shifts from where the object already is, so a local x of 2 plus a draw of
            // -0.5 ends at 1.5. Otherwise the draw becomes the position.
            if (SpaceOfOperation == Space.Self)
            {
                if (Additive == true)
                {
                    transform.localPosition += randomTranslation;
                }
                else
                {
                    transform.localPosition = randomTranslation;
                }
            }
            else
            {
                if (Additive == true)
                {
                    transform.position += randomTranslation;
                }
                else
                {
                    transform.position = randomTranslation;
                }
            }
        }
    }
}
