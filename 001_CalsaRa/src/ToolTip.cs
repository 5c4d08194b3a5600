/*
 * Shows tutorial tooltips at owner-supplied positions. Each ToolTip finds the child object named
 * after its EToolTip value and builds up to two renderers, First and Second, through the
 * subclass's CreateRenderer. The Owner setter keeps a two-way link: the previous owner is
 * detached, and the new owner receives this tooltip or the tooltip is hidden. Activate shifts the
 * position by a per-type offset, shows only the chosen renderer and registers just that renderer
 * with the game's Highlighter.
 */
using UnityEngine;

public abstract class ToolTip : JalbeVio.XKObject
{
    private const float c_PosZ = 3.0f;

    public enum EToolTip : byte
    {
        CannonBottom = 0,
        CannonBottomReverse,
        CannonRight,
        CannonRightReverse,

        Corner,

        Laser,
        LaserRight,
        LaserBottom,
        LaserBottomReverse,

        FieldItem,
        Weapon,
        WeaponReverse,

        Count
    }

    /// <summary>
    /// One offset per EToolTip value, listed in enum order and indexed by the byte value of m_Type.
    /// </summary>
    private static readonly Vector3[] c_Offsets =
    {
        new Vector3(-110, 50, 0),
        new Vector3(110, 50, 0),
        new Vector3(-100, -85, 0),
        new Vector3(-100, 85, 0),
        new Vector3(-110, 120f, 0),
        new Vector3(25, 0, 0),
        new Vector3(-90, 0, 0),
        new Vector3(-15, 75, 0),
        new Vector3(15, 75, 0),
        new Vector3(25, 0, 0),
        new Vector3(15, -20, 0),
        new Vector3(-15, -20, 0),
    };

    private readonly EToolTip m_Type;
    protected readonly GameObject m_Obj;

    private ToolTipRenderer m_First;
    private ToolTipRenderer m_Second;

    private IToolTipOwner m_Owner;

    /// <summary>
    /// Passing finger and second as true gives the finger to the Second renderer and none to First.
    /// Passing only finger as true gives it to First. All objects start hidden.
    /// </summary>
    protected ToolTip(GameObject root, EToolTip type, bool finger, bool second)
    {
        m_Type = type;

        string objName = type.ToString();
        m_Obj = JalbeVio.Finder.FindGameObject(root, objName);
        if (m_Obj.IsValid(objName))
        {
            GameObject obj = JalbeVio.Finder.FindGameObject(m_Obj, "First");
            if (obj.IsValid(objName + " First"))
            {
                m_First = CreateRenderer(objName, obj, !second && finger);
                obj.SetActive(false);
            }

            if (second)
            {
                obj = JalbeVio.Finder.FindGameObject(m_Obj, "Second");
                if (obj.IsValid(objName + " Second"))
                {
                    m_Second = CreateRenderer(objName, obj, finger);
                    obj.SetActive(false);
                }
            }
        }

        m_Obj.SetActive(false);
    }

    public EToolTip ToolTipType { get { return m_Type; } }

    public bool IsActivated()
    {
        return m_Obj.activeSelf;
    }

    /// <summary>
    /// Reassigning the same owner still detaches it and then hands it this tooltip again. Setting
    /// null hides the tooltip.
    /// </summary>
    public IToolTipOwner Owner
    {
        get
        {
            return m_Owner;
        }
        set
        {
            if (m_Owner != null)
            {
                m_Owner.SetToolTip(null);
            }

            m_Owner = value;
            if (value != null)
            {
                value.SetToolTip(this);
            }
            else
            {
                Deactivate();
            }
        }
    }

    /// <summary>
    /// Hides the tooltip and then detaches its owner, so the owner no longer refers to this
    /// tooltip.
    /// </summary>
    public override void Shutdown()
    {
        base.Shutdown();
        
        Deactivate();
        Owner = null;
    }

    protected abstract ToolTipRenderer CreateRenderer(string name, GameObject root, bool finger);

    /// <summary>
    /// Hides the root object and both renderers, and removes their sprites from the Highlighter.
    /// </summary>
    public void Deactivate()
    {
        m_Obj.SetActive(false);
        m_First.Deactivate();
        if (m_Second != null)
        {
            m_Second.Deactivate();
        }

        Highlighter highlighter = JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.GetHighlighter();
        RemoveFromHighlighter(highlighter);
    }

    public void Activate(Vector3 pos, string text, float arrowLength)
    {
        Activate(pos, text, arrowLength, 0.0f, null, true);
    }
    public void Activate(Vector3 pos, string text, float arrowLength, string animation)
    {
        Activate(pos, text, arrowLength, 0.0f, animation, true);
    }
    public void Activate(Vector3 pos, string text, float arrowLength, string animation, bool first)
    {
        Activate(pos, text, arrowLength, 0.0f, animation, first);
    }
    public void Activate(Vector3 pos, string text, float arrowHLength, float arrowVLength)
    {
        Activate(pos, text, arrowHLength, arrowVLength, null, true);
    }

    /// <summary>
    /// Adds the type's offset to pos and forces depth 3.0 before showing the root. Both renderers
    /// are hidden, and then only the chosen one is shown. A false first with no valid Second shows
    /// the box without any renderer. A non-null string from the renderer is logged, not thrown. The
    /// highlighter is cleared before the chosen renderer is added, so only the visible renderer is
    /// highlighted.
    /// </summary>
    private void Activate(Vector3 pos, string text, float arrowHLength, float arrowVLength, string animation, bool first)
    {
        pos += c_Offsets[(byte)m_Type];
        pos.z = c_PosZ;

        m_Obj.transform.position = pos;
        m_Obj.SetActive(true);

        m_First.Deactivate();
        if (m_Second != null)
        {
            m_Second.Deactivate();
        }

        ToolTipRenderer renderer = null;
        if (first)
        {
            renderer = m_First;
        }
        else if (m_Second.IsValid())
        {
            renderer = m_Second;
        }

        if (renderer != null)
        {
            string error = renderer.Activate(text, animation, arrowHLength, arrowVLength);
            if (error != null)
            {
                JalbeVio.XKLog.Log("Error", string.Format("{0} {1}", m_Type.ToString(), error));
            }
        }

        Highlighter highlighter = JalbeVio.MonoBehaviourPersistantSingleton<GameManager>.Instance.GetHighlighter();
        RemoveFromHighlighter(highlighter);
        AddToHighlighter(highlighter, renderer);
    }

    private void AddToHighlighter(Highlighter highlighter, ToolTipRenderer renderer)
    {
        if (renderer != null)
        {
            renderer.AddToHighlighter(highlighter);
        }
    }
    private void RemoveFromHighlighter(Highlighter highlighter)
    {
        m_First.RemoveFromHighlighter(highlighter);
        if (m_Second != null)
        {
            m_Second.RemoveFromHighlighter(highlighter);
        }
    }
}
