/*
 * Lays out one tooltip panel: it finds the Text, Background and, when finger is set, the Finger
 * animator under its root. On Activate it sets the text, widens the background by the measured
 * text width, and plays or hides the finger animation. ToolTipRenderer1Arrow also stretches an
 * Arrow sprite to the requested horizontal length and adds it to the highlighted sprites.
 */
using UnityEngine;
using JalbeVio;

public abstract class ToolTipRenderer : XKObject
{
    private readonly GameObject m_Root;

    private readonly tk2dSlicedSprite m_Background;
    private readonly float m_BackgroundBaseSize;

    private readonly tk2dTextMesh m_Text;

    private readonly tk2dSpriteAnimator m_Animator;

    protected ToolTipRenderer(string name, GameObject root, bool finger)
    {
        m_Root = root;

        m_Text = JalbeVio.Finder.FindComponent<tk2dTextMesh>(root, "Text");
        m_Text.IsValid(string.Format("{0} {1}/Text.tk2dTextMesh", name, root.name));

        m_Background = JalbeVio.Finder.FindComponent<tk2dSlicedSprite>(root, "Background");
        if (m_Background.IsValid(string.Format("{0} {1}/Background.tk2dSlicedSprite", name, root.name)))
        {
            // The background's initial width is kept as padding; Activate adds the current text
            // width to it.
            m_BackgroundBaseSize = m_Background.dimensions.x;
        }

        if (finger)
        {
            m_Animator = JalbeVio.Finder.FindComponent<tk2dSpriteAnimator>(root, "Finger");
            if (m_Animator.IsValid(string.Format("{0} {1}/Finger.tk2dSpriteAnimator", name, root.name)))
            {
                m_Animator.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sizes the background to the rendered text width plus the base width. For example, 120 units
    /// of text and a base of 40 give a width of 160. It returns an error string when an animation
    /// is requested but no finger animator exists, and null otherwise.
    /// </summary>
    public virtual string Activate(string text, string animation, float arrowHLength, float arrowVLength)
    {
        m_Root.SetActive(true);

        m_Text.SetupTk2dTextMesh(text);

        float textSizeX = m_Text.GetComponent<Renderer>().bounds.size.x;
        float backgroundSizeX = textSizeX + m_BackgroundBaseSize;
        m_Background.ResizeSlicedSprite(backgroundSizeX);

        if (m_Animator != null)
        {
            if (string.IsNullOrEmpty(animation))
            {
                m_Animator.Stop();
                m_Animator.gameObject.SetActive(false);
            }
            else
            {
                m_Animator.Play(animation);
                m_Animator.gameObject.SetActive(true);
            }
        }
        else if(!string.IsNullOrEmpty(animation))
        {
            return "Finger not found or animator not found";
        }

        return null;
    }

    public void Deactivate()
    {
        m_Root.SetActive(false);
    }

    public virtual void AddToHighlighter(Highlighter highlighter)
    {
        highlighter.Add(m_Background); 
        highlighter.Add(m_Text);
    }
    public virtual void RemoveFromHighlighter(Highlighter highlighter)
    {
        highlighter.Remove(m_Background);
        highlighter.Remove(m_Text);
    }
}

public sealed class ToolTipRenderer1Arrow : ToolTipRenderer
{
    private readonly tk2dSlicedSprite m_Arrow;
    private readonly float m_ArrowBaseSize;

    public ToolTipRenderer1Arrow(string name, GameObject root, bool finger) : base(name, root, finger)
    {
        m_Arrow = JalbeVio.Finder.FindComponent<tk2dSlicedSprite>(root, "Arrow");
        if (m_Arrow.IsValid(string.Format("{0} {1}/Arrow.tk2dSlicedSprite", name, root.name)))
        {
            // The arrow's initial width is kept, and Activate adds the requested horizontal length
            // to it.
            m_ArrowBaseSize = m_Arrow.dimensions.x;
        }
    }

    public override void AddToHighlighter(Highlighter highlighter)
    {
        base.AddToHighlighter(highlighter);

        highlighter.Add(m_Arrow);
    }
    public override void RemoveFromHighlighter(Highlighter highlighter)
    {
        base.RemoveFromHighlighter(highlighter);

        highlighter.Remove(m_Arrow);
    }


    /// <summary>
    /// Stretches the arrow to arrowHLength plus its base width before the shared text and
    /// background layout runs.
    /// </summary>
    public override string Activate(string text, string animation, float arrowHLength, float arrowVLength)
    {
        m_Arrow.ResizeSlicedSprite(arrowHLength + m_ArrowBaseSize);
        return base.Activate(text, animation, arrowHLength, arrowVLength);
    }
}
