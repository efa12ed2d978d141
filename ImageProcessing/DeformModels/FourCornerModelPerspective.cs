/*
 * Fits a projective mapping between the four corners and the unit square and uses it in both
 * directions. SetupParameters solves for eight coefficients from the corner pairs. The solved
 * matrix maps unit-square coordinates to quad coordinates and serves InvTrans. Its inverse serves
 * Trans, mapping quad points into the unit square before scaling by the size. Points are row
 * vectors [x y 1] times a 3×3 matrix, divided by the third component.
 */
using ImageProcessing.DeformationFilter;
using MathNet.Numerics.LinearAlgebra;
using OpenTK;
using System;

namespace ImageProcessing.DeformModels
{
    public class FourCornerModelPerspective : DeformModelBase
    {
        Matrix<double> transformMatrix;
        Matrix<double> invTransformMatrix;

        Vector2d[] corners = new Vector2d[4] {
                    new Vector2d(10, 50),
                    new Vector2d(500, -10),
                    new Vector2d(500, 240),
                    new Vector2d(10, 100),
                    };

        public FourCornerModelPerspective()
        {
            name = "FourCornerModelPerspective";
            SetupParameters();
        }

        public void SetCorners(Vector2d[] aCorners)
        {
            corners = aCorners;
            SetupParameters();
        }

        void SetupParameters()
        {
        
            Vector2d[] srcQuad = corners;
            // Corners pair up in order with (0,0),(1,0),(1,1),(0,1), so corner 0 corresponds to
            // the unit square's origin.
            Vector2d[] dstQuad = new Vector2d[4] { new Vector2d(0, 0), new Vector2d(1, 0), new Vector2d(1, 1), new Vector2d(0, 1) };

            ControlPointsToTransformation(srcQuad, dstQuad);
        }

        public void ControlPointsToTransformation(Vector2d[] uvPoints, Vector2d[] xyPoints)
        {
            Matrix<double> transformMatInv = Matrix<double>.Build.Dense(3, 3);
            // A length mismatch is only written to the console; the inverse below exists only for
            // a square matrix, which takes exactly four point pairs (8 rows, 8 columns).
            if (!(uvPoints.Length == xyPoints.Length))
            {
                Console.WriteLine("(ProjectiveTransform.controlPointsToTransformation) Error, the number of uv points must be the same as the number of xy points.");

            }
            transformMatInv[2, 2] = 1;
            int numPoints = uvPoints.Length;
            var b = Matrix<double>.Build.Dense(2 * numPoints, 1);
            var a = Matrix<double>.Build.Dense(2 * numPoints, 8);

            // Right-hand side holds all u values first, then all v values, matching the row layout
            // of the matrix built next.
            for (int j = 0; j < numPoints; j++)
            {
                Vector2d currUV = uvPoints[j];
                b[j, 0] = currUV.X;
                b[j + numPoints, 0] = currUV.Y;
            }

            for (int i = 0; i < numPoints; i++)
            {
                Vector2d xyPoint = xyPoints[i];
                Vector2d uvPoint = uvPoints[i];

                // Row i encodes u·(g6·x + g7·y + 1) = g0·x + g1·y + g2 and row i+n the same for v
                // with g3..g5: the projective equation rearranged to be linear in the eight
                // unknowns.
                a[i, 0] = xyPoint.X;
                a[i, 1] = xyPoint.Y;
                a[i, 2] = 1;
                a[i + numPoints, 3] = xyPoint.X;
                a[i + numPoints, 4] = xyPoint.Y;
                a[i + numPoints, 5] = 1;
                a[i, 6] = -uvPoint.X * xyPoint.X;
                a[i, 7] = -uvPoint.X * xyPoint.Y;
                a[i + numPoints, 6] = -uvPoint.Y * xyPoint.X;
                a[i + numPoints, 7] = -uvPoint.Y * xyPoint.Y;

            }

            var aInverse = a.Inverse();

            var guess = aInverse * b;
            // Coefficients go into columns so that [x y 1]·M = [g0x+g1y+g2, g3x+g4y+g5,
            // g6x+g7y+1]. If the corners are exactly the unit square, g0 = g4 = 1 and the rest are
            // 0, so M is the identity.
            transformMatInv[0, 0] = guess[0, 0];
            transformMatInv[1, 0] = guess[1, 0];
            transformMatInv[2, 0] = guess[2, 0];
            transformMatInv[0, 1] = guess[3, 0];
            transformMatInv[1, 1] = guess[4, 0];
            transformMatInv[2, 1] = guess[5, 0];
            transformMatInv[0, 2] = guess[6, 0];
            transformMatInv[1, 2] = guess[7, 0];

            var transformMat = transformMatInv.Inverse();

            this.transformMatrix = transformMat;
            this.invTransformMatrix = transformMatInv;
        }

        public override Vector2d Trans(Vector2d aDstPoint, Vector2d aDstSize)
        {
            Vector2d output = new Vector2d(0, 0);
            if (IsOnPlaneAbcd(aDstPoint))
            {
                // Scales the unit-square result per component by the size, so the quad's corners
                // land on the rectangle's corners.
                output = Transform(aDstPoint, transformMatrix) * aDstSize;
            }
            return output;

        }

        public override Vector2d InvTrans(Vector2d aSrcPoint, Vector2d aSrcSize)
        {
            return Transform(new Vector2d(aSrcPoint.X / aSrcSize.X, aSrcPoint.Y / aSrcSize.Y), invTransformMatrix);

        }

        static Vector2d Transform(Vector2d u, Matrix<double> trans)
        {
            var uvw = Matrix<double>.Build.Dense(1, 3);
            uvw[0, 0] = u.X;
            uvw[0, 1] = u.Y;
            uvw[0, 2] = 1;


            var xyzCalc = uvw * trans;

            // Dividing by the third component is what lets the mapping bend straight quad edges
            // onto the square, unlike an affine map.
            return new Vector2d { X = xyzCalc[0, 0] / xyzCalc[0, 2], Y = xyzCalc[0, 1] / xyzCalc[0, 2] };
        }


        #region old

        bool IsOnPlaneAbcd(Vector2d pt)
        {
            // Only a strictly positive cross product rejects, so points on an edge or corner count
            // as inside.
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
