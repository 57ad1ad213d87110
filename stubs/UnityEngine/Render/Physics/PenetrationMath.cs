// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Closest-point geometry between segments, points and triangles.</summary>
    internal static class PenetrationMath
    {
        /// <summary>The x, y or z component by index 0, 1, 2.</summary>
        public static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : (axis == 1 ? v.y : v.z);
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lengthSq = Vector3.Dot(ab, ab);
            if (lengthSq < 1e-12f)
            {
                return a;
            }
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSq);
        }

        public static float SegmentPointDistance(Vector3 a, Vector3 b, Vector3 p)
        {
            return (p - ClosestOnSegment(a, b, p)).magnitude;
        }

        /// <summary>The closest points between segments p1-q1 and p2-q2.</summary>
        public static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1;
            Vector3 d2 = q2 - p2;
            Vector3 r = p1 - p2;
            float a = Vector3.Dot(d1, d1);
            float e = Vector3.Dot(d2, d2);
            float f = Vector3.Dot(d2, r);
            float s;
            float t;
            if (a < 1e-12f && e < 1e-12f)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a < 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        /// <summary>The point of triangle abc closest to p (by Voronoi regions).</summary>
        public static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = p - a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f)
            {
                return a;
            }
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3)
            {
                return b;
            }
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                return a + ab * (d1 / (d1 - d3));
            }
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
            {
                return c;
            }
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                return a + ac * (d2 / (d2 - d6));
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
            {
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }

        /// <summary>
        /// The closest points between segment p-q and triangle abc; distance 0 when the segment
        /// passes through the triangle.
        /// </summary>
        public static float SegmentTriangle(Vector3 p, Vector3 q, Vector3 a, Vector3 b, Vector3 c, out Vector3 onSegment, out Vector3 onTriangle)
        {
            Vector3 n = Vector3.Cross(b - a, c - a);
            float dp = Vector3.Dot(p - a, n);
            float dq = Vector3.Dot(q - a, n);
            if (dp * dq <= 0f && Mathf.Abs(dp - dq) > 1e-12f)
            {
                Vector3 cross = p + (q - p) * (dp / (dp - dq));
                if ((ClosestOnTriangle(cross, a, b, c) - cross).sqrMagnitude < 1e-10f)
                {
                    onSegment = cross;
                    onTriangle = cross;
                    return 0f;
                }
            }
            float best = float.PositiveInfinity;
            onSegment = p;
            onTriangle = a;
            Consider(p, ClosestOnTriangle(p, a, b, c), ref best, ref onSegment, ref onTriangle);
            Consider(q, ClosestOnTriangle(q, a, b, c), ref best, ref onSegment, ref onTriangle);
            Vector3 s;
            Vector3 t;
            ClosestSegmentSegment(p, q, a, b, out s, out t);
            Consider(s, t, ref best, ref onSegment, ref onTriangle);
            ClosestSegmentSegment(p, q, b, c, out s, out t);
            Consider(s, t, ref best, ref onSegment, ref onTriangle);
            ClosestSegmentSegment(p, q, c, a, out s, out t);
            Consider(s, t, ref best, ref onSegment, ref onTriangle);
            return Mathf.Sqrt(best);
        }

        private static void Consider(Vector3 s, Vector3 t, ref float best, ref Vector3 onSegment, ref Vector3 onTriangle)
        {
            float d = (s - t).sqrMagnitude;
            if (d < best)
            {
                best = d;
                onSegment = s;
                onTriangle = t;
            }
        }
    }
}
