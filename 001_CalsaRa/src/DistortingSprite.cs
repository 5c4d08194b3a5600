/*
 * The body sprite of a laser: a tiled sprite laid along its local up axis (dimensions: width,
 * length) whose texture can be shifted along that axis, so that a shifting laser's pattern runs
 * from its start to its end.
 */
using UnityEngine;

public class DistortingSprite : tk2dTiledSprite
{
    #region Members
    /// <summary>
    /// Offset of the texture along the sprite's length, in units.
    /// </summary>
    private float m_Shift;
    #endregion

    #region Properties
    public float Shift
    {
        get { return m_Shift; }
        set { m_Shift = value; }
    }
    #endregion
}
