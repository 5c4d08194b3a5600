using UnityEngine;

namespace JalbeVio
{
    /// <summary>
    /// The framework's maths helpers (plane XY operations that keep Z, interpolations, 2D segment and shape
    /// tests, closest point of approach).
    /// </summary>
    public static class Matht
    {
        public enum EResult
        {
            Intersect,
            Parallel,
            Coincident,
            NotIntersect,
            INTERSECTS = Intersect,
        }

        private const float c_DefaultEpsilon = 0.0001f;

        #region XY plane
        /// <summary>
        /// Squared distance between a and b on the XY plane (Z ignored).
        /// </summary>
        public static float SquareDistXY(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dy = a.y - b.y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// a - b on X and Y; Z is 0.
        /// </summary>
        public static Vector3 SubstractXY(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, 0.0f);
        }

        /// <summary>
        /// a + b on X and Y; Z stays a's.
        /// </summary>
        public static Vector3 AddXY(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z);
        }

        /// <summary>
        /// a scaled by b on X and Y; Z stays a's.
        /// </summary>
        public static Vector3 ScaleXY(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z);
        }

        public static Vector3 ScaleXY(Vector3 a, float scale)
        {
            return new Vector3(a.x * scale, a.y * scale, a.z);
        }

        /// <summary>
        /// Multiplies the red, green and blue channels; alpha is kept.
        /// </summary>
        public static Color ScaleRGB(Color c, float scale)
        {
            return new Color(c.r * scale, c.g * scale, c.b * scale, c.a);
        }

        public static Color ScaleRGB(Color c, Color scale)
        {
            return new Color(c.r * scale.r, c.g * scale.g, c.b * scale.b, c.a);
        }

        /// <summary>
        /// Rotates v in place by angle degrees around axis.
        /// </summary>
        public static void RotateVector(ref Vector3 v, Vector3 axis, float angle)
        {
            v = Quaternion.AngleAxis(angle, axis) * v;
        }
        #endregion

        #region Scalars
        public static bool MoreOrLessEquals(float a, float b)
        {
            return MoreOrLessEquals(a, b, c_DefaultEpsilon);
        }

        public static bool MoreOrLessEquals(float a, float b, float epsilon)
        {
            return Mathf.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// Where x lies between a (0) and b (1); not clamped.
        /// </summary>
        public static float LinearInterpolation(float x, float a, float b)
        {
            if (b == a) return 0.0f;
            return (x - a) / (b - a);
        }

        /// <summary>
        /// Maps x from [x0, x1] to [y0, y1] on a line; not clamped.
        /// </summary>
        public static float LinearInterpolation(float x, float x0, float x1, float y0, float y1)
        {
            return y0 + (y1 - y0) * LinearInterpolation(x, x0, x1);
        }

        public static float Factorial(int n)
        {
            float result = 1.0f;
            for (int i = 2; i <= n; i++)
            {
                result *= i;
            }
            return result;
        }
        #endregion

        #region 2D geometry
        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        /// <summary>
        /// Greater than 0 when p is on the left of the line a → b, lower than 0 on its right, 0 on it.
        /// </summary>
        public static float IsInLeftSide(Vector2 a, Vector2 b, Vector2 p)
        {
            return Cross(b - a, p - a);
        }

        /// <summary>
        /// Intersection of the segments [p1, p2] and [p3, p4]; precision widens the segments' ends.
        /// </summary>
        public static EResult SegmentsIntersect(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, float precision, out Vector2 intersection)
        {
            intersection = Vector2.zero;
            Vector2 r = p2 - p1;
            Vector2 s = p4 - p3;
            Vector2 qp = p3 - p1;
            float denom = Cross(r, s);
            float numA = Cross(qp, s);
            float numB = Cross(qp, r);

            if (Mathf.Abs(denom) < 1e-6f)
            {
                return Mathf.Abs(numB) < 1e-6f ? EResult.Coincident : EResult.Parallel;
            }

            float t = numA / denom;
            float u = numB / denom;
            float tMargin = r.magnitude > 0.0f ? precision / r.magnitude : 0.0f;
            float uMargin = s.magnitude > 0.0f ? precision / s.magnitude : 0.0f;
            if (t < -tMargin || t > 1.0f + tMargin || u < -uMargin || u > 1.0f + uMargin)
            {
                return EResult.NotIntersect;
            }

            intersection = p1 + r * t;
            return EResult.Intersect;
        }

        /// <summary>
        /// True when the circle (center, radius) touches the segment [p1, p2].
        /// </summary>
        public static bool CircleSegmentIntersect(Vector2 center, float radius, Vector2 p1, Vector2 p2)
        {
            Vector2 d = p2 - p1;
            float sqrLength = Vector2.SqrMagnitude(d);
            float t = sqrLength > 0.0f ? Mathf.Clamp01(Vector2.Dot(center - p1, d) / sqrLength) : 0.0f;
            Vector2 closest = p1 + d * t;
            return Vector2.SqrMagnitude(center - closest) <= radius * radius;
        }

        /// <summary>
        /// True when p lies in the parallelogram whose corner topLeft has the neighbouring corners
        /// bottomLeft and topRight.
        /// </summary>
        public static bool ParallelogramContainsPoint(Vector2 topLeft, Vector2 bottomLeft, Vector2 topRight, Vector2 p)
        {
            Vector2 u = bottomLeft - topLeft;
            Vector2 v = topRight - topLeft;
            Vector2 w = p - topLeft;
            float det = Cross(u, v);
            if (Mathf.Abs(det) < 1e-6f) return false;
            float a = Cross(w, v) / det;
            float b = Cross(u, w) / det;
            return a >= 0.0f && a <= 1.0f && b >= 0.0f && b <= 1.0f;
        }
        #endregion

        #region 3D
        /// <summary>
        /// Squared distance from point to the segment [start, end]. cpa is the closest point of the
        /// segment, time its place on it (0 at start, 1 at end), parallel true when the segment has
        /// no length.
        /// </summary>
        public static float GetSqrDistance(Vector3 start, Vector3 end, Vector3 point, out bool parallel, out float time, out Vector3 cpa)
        {
            Vector3 d = end - start;
            float sqrLength = d.sqrMagnitude;
            parallel = sqrLength < 1e-8f;
            Vector3 w = point - start;
            time = parallel ? 0.0f : Mathf.Clamp01((w.x * d.x + w.y * d.y + w.z * d.z) / sqrLength);
            cpa = start + d * time;
            return (point - cpa).sqrMagnitude;
        }
        #endregion
    }
}
