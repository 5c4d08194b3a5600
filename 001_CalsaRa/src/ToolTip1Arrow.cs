/*
 * Tooltip variant whose renderers each draw a single arrow.
 */
using UnityEngine;

public sealed class ToolTip1Arrow : ToolTip
{
    public ToolTip1Arrow(GameObject root, EToolTip type, bool finger, bool second) : base(root, type, finger, second)
    {
    }

    protected override ToolTipRenderer CreateRenderer(string name, GameObject root, bool finger)
    {
        return new ToolTipRenderer1Arrow(name, root, finger);
    }
}
