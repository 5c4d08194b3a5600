/*
 * Tooltip variant whose renderers each draw two arrows.
 */
using UnityEngine;

public sealed class ToolTip2Arrows : ToolTip
{
    public ToolTip2Arrows(GameObject root, EToolTip type, bool finger, bool second) : base(root, type, finger, second)
    {
    }

    protected override ToolTipRenderer CreateRenderer(string name, GameObject root, bool finger)
    {
        return new ToolTipRenderer2Arrows(name, root, finger);
    }
}
