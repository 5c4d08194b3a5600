/*
 * Countdown frame that hides itself in Awake. Activate moves it to a position, hides its
 * background and counter, sets the number and plays the opening animation. When the animation
 * completes, OnAnimationCompleted forces the final open sprite, shows the background and counter,
 * and disables the component while the object stays visible. UpdateCounter can change the number
 * at any time without replaying anything.
 */
using System;
using JalbeVio;
using UnityEngine;

public sealed class TimerFrame : XKBehaviour
{

    private const string c_CounterName = "Counter";
    private const string c_BGName = "BG";
    private const string c_TimerFrameSpriteName = "FrameTimer_Open";
    private const float c_CounterScale = 1.5f;

    private tk2dBaseSprite m_Sprite;
    private tk2dSpriteAnimator m_SpriteAnimator;
    private tk2dTextMesh m_Counter;
    private Renderer m_BG;

    #region Awake
    protected override void Awake()
    {
        base.Awake();
        m_Sprite = GetComponent<tk2dBaseSprite>();
        m_Sprite.IsValid();

        m_SpriteAnimator = GetComponent<tk2dSpriteAnimator>();
        if(m_SpriteAnimator.IsValid())
        {
            // Assigning the callback here, instead of adding it, makes it the animator's only
            // completion handler.
            m_SpriteAnimator.AnimationCompleted = OnAnimationCompleted;
        }

        m_Counter = Finder.FindComponent<tk2dTextMesh>(transform, c_CounterName);
        // Scale, colour and anchor are set once here. Later updates change only the text.
        m_Counter.SetupTk2dTextMesh("99", Color.white, scale: c_CounterScale, anchor: TextAnchor.MiddleCenter);

        Transform bgTr = Finder.FindInChildren(transform, c_BGName);
        if(bgTr.IsValid(c_BGName))
        {
            m_BG = bgTr.GetComponent<Renderer>();
        }

        // The object stays inactive until Activate is called.
        gameObject.SetActive(false);
    }
    #endregion

    #region API
    public void Activate(Vector3 pos, int counter)
    {
        gameObject.SetActive(true);
        enabled = true;
        transform.position = pos;

        // Hidden until the opening animation finishes, so the counter and background appear only
        // on the opened frame.
        m_BG.enabled = false;
        m_Counter.GetComponent<Renderer>().enabled = false;
        UpdateCounter(counter);

        m_SpriteAnimator.Play();
    }

    public void UpdateCounter(int counter)
    {
        // D2 pads to at least two digits: 5 shows as "05", 123 as "123" and -3 as "-03".
        m_Counter.SetupTk2dTextMesh(counter.ToString("D2"));
    }
    #endregion

    #region Internal
    private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // The frame ends on the open sprite even if the clip's last frame differs.
        if (!m_Sprite.CurrentSprite.name.Equals(c_TimerFrameSpriteName))
        { // just to be sure of the animation
            m_Sprite.SetSprite(c_TimerFrameSpriteName);
        }
        m_BG.enabled = true;
        m_Counter.GetComponent<Renderer>().enabled = true;

        // Only the component is disabled. The game object stays active, so the frame and counter
        // remain on screen.
        enabled = false;
    }
    #endregion
}
