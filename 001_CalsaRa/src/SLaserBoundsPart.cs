/*
 * Describes one four-cornered piece of a laser's bounds with a cheap circle pre-test. Set stores
 * the corners and derives a center at the TopLeft–BottomRight midpoint, a radius from that center
 * to TopLeft, and the midpoints of the top and bottom edges. Intersect first rejects pieces whose
 * circles do not overlap, then tests the two bottom-to-top center lines. CircleIntersect uses the
 * same pre-test before checking containment and the side edges.
 */
using UnityEngine;

using JalbeVio;

public struct SLaserBoundsPart {
    private const float             c_IntersectionPrecision = 10.0f;
    private Vector2                 m_Center;
    private float                   m_Radius;
    private Vector2                 m_TopLeft;
    private Vector2                 m_BottomLeft;
    private Vector2                 m_TopRight;
    private Vector2                 m_BottomRight;
    private Vector2                 m_Top;
    private Vector2                 m_Bottom;


    public Vector2 TopLeft { get { return m_TopLeft; } }
    public Vector2 BottomLeft { get { return m_BottomLeft; } }
    public Vector2 TopRight { get { return m_TopRight; } }
    public Vector2 BottomRight { get { return m_BottomRight; } }

    public Vector2 Top { get { return m_Top; } }
    public Vector2 Bottom { get { return m_Bottom; } }

    public void Set(Vector2 topLeft, Vector2 bottomLeft, Vector2 topRight, Vector2 bottomRight) {
        m_TopLeft = topLeft;
        m_BottomLeft = bottomLeft;
        m_TopRight = topRight;
        m_BottomRight = bottomRight;
        // For example, TopLeft (0,2) and BottomRight (4,0) give center (2,1) and radius √5 ≈ 2.24.
        m_Center = m_BottomRight + (m_TopLeft - m_BottomRight) * 0.5f;
        m_Radius = Vector2.Distance(m_TopLeft, m_Center);

        // Top and Bottom are edge midpoints, so the segment between them runs through the middle
        // of the piece.
        m_Top = m_TopRight + (m_TopLeft - m_TopRight) * 0.5f;
        m_Bottom = m_BottomRight + (m_BottomLeft - m_BottomRight) * 0.5f;
    }

    public bool Intersect(SLaserBoundsPart other, out Vector2 intersect) {
        intersect = Vector2.zero;

        float radSum = m_Radius + other.m_Radius;
        float sqRadSum = radSum * radSum;
        // Squared distances avoid a square root, and circles that exactly touch count as no hit.
        if (Matht.SquareDistXY(m_Center, other.m_Center) >= sqRadSum) {
            return false;
        }
        // Only the center lines are compared, with c_IntersectionPrecision passed through to the
        // helper, and only the Intersect result counts as a hit.
        return Matht.SegmentsIntersect(m_Bottom, m_Top,
                                        other.m_Bottom, other.m_Top,
                                        c_IntersectionPrecision, out intersect ) == Matht.EResult.Intersect;
    }

    public bool CircleIntersect( Vector2 position, float radius ) {
        float radSum = m_Radius + radius;
        float sqRadSum = radSum * radSum;
        if (Vector2.SqrMagnitude(position-m_Center) >= sqRadSum) {
            return false;
        }
        // A hit means the circle's center lies inside the parallelogram built from three corners,
        // or the circle crosses the left or right edge.
        bool intersect = ( Matht.ParallelogramContainsPoint( TopLeft, BottomLeft, TopRight, position)
                                || Matht.CircleSegmentIntersect( position, radius, m_TopLeft, m_BottomLeft ) 
                                || Matht.CircleSegmentIntersect( position, radius, m_TopRight, m_BottomRight ) );
        return intersect;
    }
}
