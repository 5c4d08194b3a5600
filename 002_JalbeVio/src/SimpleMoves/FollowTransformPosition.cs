using UnityEngine;

namespace JalbeVio.SimpleMoves
{
    /// <summary>
    /// Class FollowTransformPosition.
    /// </summary>
    /// <seealso cref="JalbeVio.XKBehaviour" />
    public class FollowTransformPosition : XKBehaviour
    {
        /// <summary>
        /// The m_ transform to follow
        /// </summary>
        [SerializeField]
        private Transform m_TransformToFollow;

        /// <summary>
        /// The m_ use fixed update
        /// </summary>
        [SerializeField]
        private bool m_UseFixedUpdate;

        /// <summary>
        /// The offset position
        /// </summary>
        private Vector3 m_OffsetPosition = Vector3.zero;

        /// <summary>
        /// The offset rotation
        /// </summary>
        private Quaternion m_OffsetRotation = Quaternion.identity;

        protected override void Update()
        {
            base.Update();

            if (m_UseFixedUpdate == true)
            {
                return;
            }

            AdjustPosition();
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (m_UseFixedUpdate == false)
            {
                return;
            }

            AdjustPosition();
        }

        /// <summary>
        /// Follow transform
        /// </summary>
        /// <param name="t">The Transform whose position must be followed</param>
        /// <param name="useFixedUpdate">Use fixed update?</param>
        public void FollowTransform(Transform t, bool useFixedUpdate)
        {
            if (transform.IsChildOf(t) == true)
            {
                XKLog.LogWithContext("Warning", string.Format("You want {0} to follow the moves of {1} which is already its parent!", name, t.name), transform);
                t = null;
            }
            m_TransformToFollow = t;
            m_UseFixedUpdate = useFixedUpdate;
            enabled = t != null;

            if(enabled == true)
            {
                Transform oldParent = transform.parent;
                transform.SetParent(t);
                m_OffsetPosition = transform.localPosition;
                m_OffsetRotation = transform.localRotation;
                transform.SetParent(oldParent);
            }
        }

        /// <summary>
        /// Adjust position
        /// </summary>
        private void AdjustPosition()
        {
            if (m_TransformToFollow == null)
            {
                enabled = false;
                return;
            }

            transform.position = m_TransformToFollow.TransformPoint(m_OffsetPosition);
            transform.rotation = m_TransformToFollow.rotation * m_OffsetRotation;
        }
    }
}
