/*
 * Shows and hides a container by animating its local y scale between 0 and 1 through a four-state
 * machine. Open and Close set a transitional state, and Update calls UpdateState each frame to
 * ease the scale. When the scale arrives, the state becomes Opened or Closed. The container is
 * activated when opening starts and deactivated once fully closed. Calls made before Start are
 * held: an immediate call only records StartOpened, while a non-immediate one leaves Opening or
 * Closing for Start to pick up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalbeVio.UI
{
    /// <summary>
    /// Dropdown to replace the standard Unity dropdown when layout rebuilding must be preserved
    /// </summary>
    /// <seealso cref="JalbeVio.XKBehaviour" />
    public class XKDropdown : XKBehaviour
    {
        private const float c_OpeningTime = 0.5f;

        /// <summary>
        /// The drop state
        /// </summary>
        private enum EDropState
        {
            Closed,
            Closing,
            Opening,
            Opened
        }

        [SerializeField]
        private bool m_StartOpened;
        private bool m_Started;
        /// <summary>
        /// Only y is animated, while x and z stay 1; y starts at 0 to match the Closed state.
        /// </summary>
        private Vector3 m_CurrentScale = new Vector3(1.0f, 0.0f, 1.0f);

        [SerializeField]
        private Transform m_Container;

        private EDropState m_CurrentState = EDropState.Closed;

        /// <summary>
        /// Is this dropdown opened?
        /// </summary>
        public bool Opened
        {
            // Opening also counts as opened, so this reports the requested state rather than the
            // finished one.
            get { return m_CurrentState == EDropState.Opened || m_CurrentState == EDropState.Opening; }
        }

        /// <summary>
        /// Opens when created?
        /// </summary>
        public bool StartOpened
        {
            get { return m_StartOpened; }
            set { m_StartOpened = value; }
        }

        protected override void Start()
        {
            base.Start();

            // Without an assigned container, the first VerticalLayoutGroup found among the
            // children is used if its IsValid check passes.
            if (m_Container == null)
            {
                VerticalLayoutGroup layout = GetComponentInChildren<VerticalLayoutGroup>();
                if (layout.IsValid("Dropdown.VerticalLayoutGroup") == true)
                {
                    m_Container = layout.transform;
                }
            }

            if (m_Container != null)
            {
                bool wasOpened = m_StartOpened;
                // A state that is still Closed means no non-immediate call came before Start, so
                // StartOpened decides. Otherwise the state is Opening or Closing, and the
                // container starts at the opposite end so it can animate. It starts at full height
                // when closing, and at zero height but active when opening.
                if (m_CurrentState == EDropState.Closed)
                {
                    m_CurrentState = m_StartOpened ? EDropState.Opened : EDropState.Closed;
                }
                else
                {
                    wasOpened = m_CurrentState == EDropState.Closing;
                }

                if (wasOpened == true)
                {
                    m_CurrentScale.y = 1.0f;
                    m_Container.localScale = m_CurrentScale;
                    m_Container.gameObject.SetActive(true);
                }
                else
                {
                    m_CurrentScale.y = 0.0f;
                    m_Container.localScale = m_CurrentScale;
                    m_Container.gameObject.SetActive(m_CurrentState == EDropState.Opening);
                }
            }

            m_Started = true;
        }

        protected override void Update()
        {
            base.Update();

            UpdateState(false);
        }

        /// <summary>
        /// Toggles this dropdown
        /// </summary>
        public void Toggle()
        {
            switch (m_CurrentState)
            {
                case EDropState.Closed:
                // Calling during an animation reverses it from the current scale instead of
                // restarting.
                case EDropState.Closing:
                    {
                        Open();
                        break;
                    }

                case EDropState.Opening:
                case EDropState.Opened:
                    {
                        Close();
                        break;
                    }
            }
        }

        /// <summary>
        /// Opens this dropdown
        /// </summary>
        /// <param name="immediate">Open immediately?</param>
        public void Open(bool immediate = false)
        {
            switch (m_CurrentState)
            {
                case EDropState.Opened:
                case EDropState.Opening:
                    {
                        return;
                    }
            }

            // Waiting for start update?
            if (m_Started == false && immediate == true)
            {
                m_StartOpened = true;
                return;
            }

            m_CurrentState = EDropState.Opening;
            if (m_Container != null)
            {
                // Activating first keeps the container visible while it grows.
                m_Container.gameObject.SetActive(true);
            }

            if (immediate == true)
            {
                // Immediate runs one update with no easing, so the state is already Opened when
                // Open returns.
                UpdateState(immediate);
            }
        }

        /// <summary>
        /// Closes this dropdown
        /// </summary>
        /// <param name="immediate">Close immediately?</param>
        public void Close(bool immediate = false)
        {
            switch (m_CurrentState)
            {
                case EDropState.Closed:
                case EDropState.Closing:
                    {
                        return;
                    }
            }

            // Waiting for start update?
            if (m_Started == false && immediate == true)
            {
                m_StartOpened = false;
                return;
            }

            // The container stays active while closing; UpdateClosing deactivates it once the
            // scale reaches 0.
            m_CurrentState = EDropState.Closing;

            if (immediate == true)
            {
                UpdateState(immediate);
            }
        }

        //-------------------------------------------------------------
        // Update State
        //-------------------------------------------------------------
        private void UpdateState(bool immediate)
        {
            switch (m_CurrentState)
            {
                case EDropState.Opening:
                    {
                        UpdateOpening(immediate);
                        break;
                    }

                case EDropState.Closing:
                    {
                        UpdateClosing(immediate);
                        break;
                    }
            }
        }

        private void UpdateOpening(bool immediate)
        {
            if (UpdateScale(1.0f, immediate) == true)
            {
                m_CurrentState = EDropState.Opened;
            }
        }

        private void UpdateClosing(bool immediate)
        {
            if (UpdateScale(0.0f, immediate) == true)
            {
                m_CurrentState = EDropState.Closed;
                if (m_Container != null)
                {
                    m_Container.gameObject.SetActive(false);
                }
            }
        }

        private bool UpdateScale(float target, bool immediate)
        {
            // Each frame covers a fraction deltaTime × 12 of the remaining gap. At 60 frames per
            // second that is about 0.2, so from 0 the scale goes 0.2, 0.36, 0.49 and so on. Lerp
            // clamps the fraction, so a frame of 1/12 s or longer lands on the target at once.
            m_CurrentScale.y = immediate ?
                target :
                Mathf.Lerp(m_CurrentScale.y, target, Time.deltaTime * 12.0f);

            // Lerp alone would only approach the target, so a value approximately equal is snapped
            // to it; this lets the return test pass and the state change.
            if (Mathf.Approximately(m_CurrentScale.y, target) == true)
            {
                m_CurrentScale.y = target;
            }

            if (m_Container != null)
            {
                m_Container.localScale = m_CurrentScale;
            }

            return Mathf.Abs(m_CurrentScale.y - target) < Mathf.Epsilon;
        }
    }
}
