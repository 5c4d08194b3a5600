/*
 * Adds a touch-draggable scroll view to the popup menu base. Subclasses call BeginScrollView and
 * EndScrollView around their content inside DrawGUI. A drag starts when the first touch begins
 * inside the view's rect during a repaint, and LateUpdate then moves the scroll position by that
 * touch's delta until the touch ends. Scroll changes and received elements set m_Scrolled and
 * restart m_ScrollWaitTimer at 0.5 seconds for subclasses to act on.
 */
using UnityEngine;
using JalbeVio;

//----------------------------------------------------------------------------
// ScrollingMenuGUI
//----------------------------------------------------------------------------

public abstract class ScrollingMenuGUI : MenuGUIBase
{
    //
    // Constants
    //

    private const float c_ScrollWaitDuration = 0.5f;

    // To Stop Scroll on wait
    protected Vector2 m_ScrollPos;
    /// <summary>
    /// While set, further scroll changes do not restart the timer; OnReceiveScrollElements restarts
    /// it regardless.
    /// </summary>
    protected bool    m_Scrolled;
    protected float   m_ScrollWaitTimer;

    private bool    m_ScrollViewDrawed;
    private Vector2 m_CurrentScrollPos;
    protected bool  m_TouchScrolling;

    protected const int c_ScrollElementVisible = 10;

    //
    // Mono Behaviour Functions
    //

    protected override void LateUpdate()
    {
        base.LateUpdate();
        UpdateScrollView();
    }

    //
    // Virtual Functions
    //

    protected override void OnActivation()
    {
        m_Message           = string.Empty;
        m_Scrolled          = true;
        m_ScrollWaitTimer   = c_ScrollWaitDuration;
        m_ScrollPos         = Vector2.zero;
    }

    //
    // Methods
    //
    protected void BeginScrollView()
    {
        // The position handed in is m_ScrollPos, which LateUpdate may have moved by touch since
        // the last OnGUI; the view is capped at a height of 500.
        m_CurrentScrollPos = GUILayout.BeginScrollView(m_ScrollPos, GUILayout.MaxHeight(500));
    }

    protected void EndScrollView()
    {
        GUILayout.EndScrollView();

        //
        // Update ScrollView User Interraction
        //

        if (Event.current.type == EventType.Repaint)
        {
            Uninput.STouch touch = Uninput.Touches[0];

            // Check if touched is in the scroll view
            if (touch.Phase == Uninput.EPhase.Began)
            {
                // Right after EndScrollView this is the scroll view's own rect; the touch is
                // converted through the current GUI.matrix so both are in the same space.
                Rect  scrollViewArea = GUILayoutUtility.GetLastRect();
                Vector2 touchPos     = GUIUtility.ScreenToGUIPoint(touch.Position);

                if (scrollViewArea.Contains(touchPos))
                {
                    m_TouchScrolling = true;
                }
            }
        }

        // ScrollView position changed ?
        // Then wait for "c_ScrollWaitDuration" before sending new request (to avoid reaching the end of the scrolling and killing
        // server with request in less than 0.1 sec
        if (m_CurrentScrollPos != m_ScrollPos)
        {
            if (!m_Scrolled)
            {
                m_Scrolled          = true;
                m_ScrollWaitTimer   = c_ScrollWaitDuration;
            }

            m_ScrollPos = m_CurrentScrollPos;
        }
    }

    protected virtual void OnReceiveScrollElements(int count)
    {
        m_Scrolled        = true;
        m_ScrollWaitTimer = c_ScrollWaitDuration;
    }

    //
    // Internals
    //

    private void UpdateScrollView()
    {
        if (Uninput.TouchCount == 0)
        {
            return;
        }

        Uninput.STouch touch = Uninput.Touches[0];

        switch (touch.Phase)
        {
        case Uninput.EPhase.Ended:
            m_TouchScrolling = false;
            break;
        case Uninput.EPhase.Moved:
            if (m_TouchScrolling)
            {
                // Example: a drag delta of (0, 12) adds 12 to the y offset, which the next
                // BeginScrollView applies.
                m_ScrollPos += touch.DeltaPosition;
            }
            break;
        }
    }
} // ScrollingMenuGUI
