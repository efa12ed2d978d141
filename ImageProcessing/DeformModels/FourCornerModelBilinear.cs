/*
 * Maps points between a four-corner quadrilateral and a rectangle of a given size. Trans locates a
 * point inside the quad by its perpendicular distances to the four edges, using unit edge
 * directions cached by SetupParameters, and returns (0,0) for points outside. InvTrans
 * interpolates bilinearly between the corners. Corners change only through SetCorners, which also
 * refreshes the cached directions.
 */
using ImageProcessing.DeformationFilter;
using OpenTK;
using System;

namespace ImageProcessing.DeformModels
{
    public class FourCornerModelBilinear : DeformModelBase
    {
        Vector2d ab;
        Vector2d bc;
        Vector2d cd;
        Vector2d da;

        Vector2d[] corners = new Vector2d[4] {
                    new Vector2d(10, 50),
                    new Vector2d(500, -10),
                    new Vector2d(500, 240),
                    new Vector2d(10, 100),
                    };

        public FourCornerModelBilinear()
        {
            name = "FourCornerModelBilinear";
            SetupParameters();
        }

        public void SetCorners(Vector2d[] aCorners)
        {
            corners = aCorners;
            SetupParameters();
        }

        void SetupParameters()
        {
            ab = (corners[1] - corners[0]).Normalized();
            bc = (corners[2] - corners[1]).Normalized();
            cd = (corners[3] - corners[2]).Normalized();
            da = (corners[0] - corners[3]).Normalized();

        }

        public override Vector2d Trans(Vector2d aDstPoint, Vector2d aDstSize)
        {
            Vector2d output = new Vector2d(0, 0);
            if (IsOnPlaneAbcd(aDstPoint))
            {
                // Crossing an offset with a unit edge direction gives the point's distance from
                // that edge's line: w to edge 0→1, x to 1→2, y to 2→3, z to 3→0.
                var w = Math.Abs(CrossProduct(aDstPoint - corners[0], ab));
                var x = Math.Abs(CrossProduct(aDstPoint - corners[1], bc));
                var y = Math.Abs(CrossProduct(aDstPoint - corners[2], cd));
                var z = Math.Abs(CrossProduct(aDstPoint - corners[3], da));

                // Each axis is the share of one edge's distance in the sum for the opposite pair.
                // Example with corners (0,0),(10,0),(10,10),(0,10), size (100,50) and point (2,5):
                // w=5, x=8, y=5, z=2, so the result is (100·2/10, 50·5/10) = (20,25).
                output = new Vector2d(aDstSize.X * (z / (z + x)), aDstSize.Y * (w / (w + y)));
            }
            return output;

        }

        public override Vector2d InvTrans(Vector2d aSrcPoint, Vector2d aSrcSize)
        {
            // Divides by the size, interpolates along edge 0→1 and along 3→2, then between those
            // two points; for the square above, (20,25) becomes (0.2,0.5) and then (2,5), undoing
            // Trans.
            var xyz = new Vector2d(aSrcPoint.X / aSrcSize.X, aSrcPoint.Y / aSrcSize.Y);
            var ac = Vector2d.Lerp(corners[0], corners[1], xyz.X);
            var bd = Vector2d.Lerp(corners[3], corners[2], xyz.X);
            return Vector2d.Lerp(ac, bd, xyz.Y);

        }

        #region old

        bool IsOnPlaneAbcd(Vector2d pt)
        {
            if (!IsCcw(pt, corners[0], corners[1]))
                if (!IsCcw(pt, corners[1], corners[2]))
                    if (!IsCcw(pt, corners[2], corners[3]))
                        if (!IsCcw(pt, corners[3], corners[0]))
                            return true;
            return false;
        }

        //https://stackoverflow.com/questions/243945/calculating-a-2d-vectors-cross-product
        static double CrossProduct(Vector2d a, Vector2d b)
        {
            return a.X * b.Y - b.X * a.Y;
        }

        //https://www.gamedev.net/forums/topic/295943-is-this-a-better-cross-product/
        static bool IsCcw(Vector2d pt1, Vector2d pt2, Vector2d pt3)
        {
            var av = pt1 - pt2;
            var bv = pt3 - pt2;

            var cross = CrossProduct(av, bv);
            if (cross > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsCw(Vector2d pt1, Vector2d pt2, Vector2d pt3)
        {
            var av = pt1 - pt2;
            var bv = pt3 - pt2;

            var cross = CrossProduct(av, bv);
            if (cross < 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
