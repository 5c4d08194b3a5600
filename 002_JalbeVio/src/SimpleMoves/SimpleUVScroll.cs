/*
 * Scrolls the main texture of the object's Renderer at a constant UV rate. It runs in the Unity
 * loop chosen by OperationTime, whenever UpdateControl allows it.
 */
using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Class SimpleUVScroll.
    /// </summary>
    [AddComponentMenu("FenmetraTools/SimpleMoves/SimpleUVScroll")]
    public sealed class SimpleUVScroll : SimpleMove
    {
        /// <summary>
        /// Assigning Vector3.zero relies on the implicit Vector3 to Vector2 conversion, which drops
        /// z.
        /// </summary>
        public Vector2 UVSpeed = Vector3.zero;

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (OperationTime == EUpdateMode.FixedUpdate)
            {
                if (UpdateControl.CanUpdate() == false)
                {
                    return;
                }

                Scroll();
            }
        }

        protected override void Update()
        {
            base.Update();

            if (OperationTime == EUpdateMode.Update)
            {
                if (UpdateControl.CanUpdate() == false)
                {
                    return;
                }

                Scroll();
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (OperationTime == EUpdateMode.LateUpdate)
            {
                if (UpdateControl.CanUpdate() == false)
                {
                    return;
                }

                Scroll();
            }
        }

        void Scroll()
        {
            if (UVSpeed != Vector2.zero)
            {
                // Renderer.material gives this renderer its own material instance, so the offset
                // does not spread to other objects that share the material. The offset grows by
                // UVSpeed per second.
                GetComponent<Renderer>().material.mainTextureOffset += UVSpeed * Time.deltaTime;
            }
        }
    }
}
