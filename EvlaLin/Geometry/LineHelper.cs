using OpenTK;
using EvlaLin.OpenTkHelpers;

namespace EvlaLin.Geometry
{
    public static class LineHelper
    {
        /// <summary>
        /// Intersection of the infinite line through a and b with the segment c-d (ends included).
        /// Without a hit, or for parallel lines, both coordinates are NaN.
        /// </summary>
        public static Vector2 LineIntersectsSegment(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            return Intersect(a.ToVector2d(), b.ToVector2d(), c.ToVector2d(), d.ToVector2d(), false).ToVector2();
        }

        public static Vector2d LineIntersectsSegment(Vector2d a, Vector2d b, Vector2d c, Vector2d d)
        {
            return Intersect(a, b, c, d, false);
        }

        /// <summary>
        /// As LineIntersectsSegment, but the hit must also lie on the segment a-b.
        /// </summary>
        public static Vector2d SegmentIntersectsSegment(Vector2d a, Vector2d b, Vector2d c, Vector2d d)
        {
            return Intersect(a, b, c, d, true);
        }

        private static Vector2d Intersect(Vector2d a, Vector2d b, Vector2d c, Vector2d d, bool isSegmentAb)
        {
            // Solves a + t*(b-a) = c + u*(d-c) with 2D cross products. Parallel lines give a zero
            // denominator, so t and u come out infinite or NaN and fail the range test.
            Vector2d r = b - a;
            Vector2d s = d - c;
            Vector2d ac = c - a;
            double denom = r.X * s.Y - r.Y * s.X;
            double t = (ac.X * s.Y - ac.Y * s.X) / denom;
            double u = (ac.X * r.Y - ac.Y * r.X) / denom;
            if (u >= 0 && u <= 1 && (!isSegmentAb || (t >= 0 && t <= 1)))
                return a + r * t;
            return new Vector2d(double.NaN, double.NaN);
        }
    }
}
