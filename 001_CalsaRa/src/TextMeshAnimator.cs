/*
 * Animates the text of a tk2dTextMesh: on Play the letters appear one by one (from left to
 * right), each after LetterDuration seconds; the whole text then stays DisplayDuration seconds,
 * and the letters disappear one by one (from right to left), after which the text mesh is empty.
 */
using UnityEngine;

public sealed class TextMeshAnimator : MonoBehaviour
{
    #region Enums
    public enum EAppearsStyle : byte
    {
        FromLeftToRight,
    }

    public enum EDisappearsStyle : byte
    {
        FromRightToLeft,
    }

    private enum EState : byte
    {
        Idle,
        Appearing,
        Displayed,
        Disappearing,
    }
    #endregion

    #region Members
    private tk2dTextMesh m_TextMesh;
    private string m_Text = string.Empty;
    private EAppearsStyle m_AppearsStyle;
    private EDisappearsStyle m_DisappearsStyle;
    private float m_LetterDuration;
    private float m_DisplayDuration;

    private EState m_State = EState.Idle;
    private float m_Timer;
    private int m_ShownCount;
    #endregion

    #region Factory
    public static TextMeshAnimator AddComponent(GameObject go, string text, EAppearsStyle appearsStyle, EDisappearsStyle disappearsStyle, float letterDuration, float displayDuration, bool play)
    {
        TextMeshAnimator animator = go.AddComponent<TextMeshAnimator>();
        animator.m_TextMesh = go.GetComponent<tk2dTextMesh>();
        animator.m_Text = text ?? string.Empty;
        animator.m_AppearsStyle = appearsStyle;
        animator.m_DisappearsStyle = disappearsStyle;
        animator.m_LetterDuration = Mathf.Max(letterDuration, 0f);
        animator.m_DisplayDuration = Mathf.Max(displayDuration, 0f);

        if (play)
            animator.Play();
        else
            animator.ShowLetters(0);
        return animator;
    }
    #endregion

    #region MonoBehaviour
    private void Update()
    {
        if (m_State == EState.Idle)
            return;

        m_Timer += Time.deltaTime;
        int length = m_Text.Length;
        switch (m_State)
        {
            case EState.Appearing:
            {
                int count = LettersAfter(m_Timer);
                if (count >= length)
                {
                    ShowLetters(length);
                    NextState(EState.Displayed, m_Timer - length * m_LetterDuration);
                }
                else
                    ShowLetters(count);
                break;
            }
            case EState.Displayed:
            {
                if (m_Timer >= m_DisplayDuration)
                    NextState(EState.Disappearing, m_Timer - m_DisplayDuration);
                break;
            }
            case EState.Disappearing:
            {
                int count = length - LettersAfter(m_Timer);
                if (count <= 0)
                {
                    ShowLetters(0);
                    m_State = EState.Idle;
                }
                else
                    ShowLetters(count);
                break;
            }
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Starts (or restarts) the animation from an empty text.
    /// </summary>
    public void Play()
    {
        gameObject.SetActive(true);
        m_Timer = 0f;
        m_State = EState.Appearing;
        ShowLetters(0);
    }
    #endregion

    #region Properties
    /// <summary>
    /// The whole text; the next Play shows it (a running animation goes on with it).
    /// </summary>
    public string Text
    {
        get { return m_Text; }
        set
        {
            m_Text = value ?? string.Empty;
            ShowLetters(m_State == EState.Displayed ? m_Text.Length : m_ShownCount);
        }
    }
    #endregion

    #region Helper Methods
    private void NextState(EState state, float overTime)
    {
        m_State = state;
        m_Timer = Mathf.Max(overTime, 0f);
    }

    private int LettersAfter(float time)
    {
        if (m_LetterDuration <= 0f)
            return m_Text.Length;
        return (int)(time / m_LetterDuration);
    }

    /// <summary>
    /// Shows count letters: the first ones while appearing from left to right, and what is left
    /// of the text while disappearing from right to left (both keep the leftmost letters).
    /// </summary>
    private void ShowLetters(int count)
    {
        count = Mathf.Clamp(count, 0, m_Text.Length);
        m_ShownCount = count;
        if (m_TextMesh == null)
            return;

        string shown;
        if (m_State == EState.Disappearing)
        {
            switch (m_DisappearsStyle)
            {
                case EDisappearsStyle.FromRightToLeft:
                default:
                    shown = m_Text.Substring(0, count);
                    break;
            }
        }
        else
        {
            switch (m_AppearsStyle)
            {
                case EAppearsStyle.FromLeftToRight:
                default:
                    shown = m_Text.Substring(0, count);
                    break;
            }
        }

        if (m_TextMesh.text == shown)
            return;
        m_TextMesh.text = shown;
        m_TextMesh.Commit();
    }
    #endregion
}
