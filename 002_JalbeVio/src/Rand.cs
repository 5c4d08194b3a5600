using UnityEngine;

namespace JalbeVio
{
    /// <summary>
    /// Random numbers drawn from UnityEngine.Random (so that a seeded run repeats).
    /// </summary>
    public static class Rand
    {
        /// <summary>
        /// A number from 0 to 1.
        /// </summary>
        public static float GetRandomNumber()
        {
            return Random.value;
        }

        /// <summary>
        /// A number from min to max.
        /// </summary>
        public static float GetRandomNumber(float min, float max)
        {
            return Random.Range(min, max);
        }
    }
}
