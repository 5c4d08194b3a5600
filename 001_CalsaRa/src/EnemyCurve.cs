/*
 * Holds a fixed array of curve points and a byte counter that starts at 1 and can be read or
 * overwritten freely.
 */
using UnityEngine;
using JalbeVio;

public sealed class EnemyCurve : XKObject
{
    private readonly Vector3[] m_Points;

    private byte m_EnemyCpt;

    public EnemyCurve(Vector3[] points)
    {
        m_Points = points;
        m_EnemyCpt = 1;
    }

    public Vector3[] Points
    {
        get { return m_Points; }
    }

    public byte EnemyCpt
    {
        get { return m_EnemyCpt; }
        set { m_EnemyCpt = value; }
    }
}
