/*
 * Counts RemainingTime down by the frame time in each Update and destroys its whole GameObject
 * once it reaches zero; a starting value of zero or less destroys it on the first frame.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Class TimedAutoDestructor.
    /// </summary>
    [AddComponentMenu("FenmetraTools/SimpleMoves/TimedAutoDestructor")]
    public sealed class TimedAutoDestructor : XKBehaviour
    {
        public float RemainingTime;

        protected override void Update()
        {
            base.Update();

            RemainingTime -= Time.deltaTime;
            if (RemainingTime <= 0.0f)
            {
                Destroy(gameObject);
            }
        }
    }
}
