/*
 * Keeps a GUI element's local x tied to its own y and the screen aspect ratio, recomputing only
 * when the screen size changes.
 */
using UnityEngine;

using JalbeVio;

namespace CalsaRa.Gui
{
    public class AnchorGui : XKBehaviour
    {
        [SerializeField]
        private Vector2 m_Center;

        /// <summary>
        /// Starts at 0×0, so the first SetPosition call, made from Awake, always runs.
        /// </summary>
        private IntPair m_LastSize = new IntPair(0, 0);

        protected override void Awake()
        {
            base.Awake();

            this.SetPosition();
        }

        protected override void Update()
        {
            base.Update();

            this.SetPosition();
        }

        private void SetPosition()
        {
            if (m_LastSize.A != Screen.width || m_LastSize.B != Screen.height)
            {
                m_LastSize.A = Screen.width;
                m_LastSize.B = Screen.height;

                Vector3 pos = transform.localPosition;
                // Example: with center (0,0) and y of 10 on a 1920×1080 screen, x = 10 × 1920 /
                // 1080 ≈ 17.8. The previous x is ignored.
                pos.x = m_Center.x + (pos.y - m_Center.y) * Screen.width / Screen.height;

                transform.localPosition = pos;
            }
        }
    }
}
