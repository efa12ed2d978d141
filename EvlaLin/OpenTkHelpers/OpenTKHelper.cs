/*
 * Static helpers for 2D and 3D geometry on OpenTK types: projecting a point onto an infinite line,
 * bounding boxes and rectangles of point sets, centroids, pointer-based copies that extract or
 * swap components, and 2D transforms through Matrix2, Matrix3 and Matrix3d. The Matrix3 transforms
 * treat a point as the row vector (x, y, 1) and add Row2 as the translation, which is exactly what
 * the CreateTranslation methods here and in OpenTkExtensions write. No method keeps state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using EvlaLin.PointCloud;

namespace EvlaLin.OpenTkHelpers
{
    public static class OpenTkHelper
    {
        /// <summary>
        /// Projects onto the infinite line, not a segment, so the result can lie behind origin. The
        /// direction is normalised on a local copy; a zero direction produces NaN components. For
        /// example, origin (0,0), direction (2,0) and point (3,4) give a dot product of 3 and the
        /// result (3,0).
        /// </summary>
        public static Vector2 FindNearestPointOnLine(Vector2 origin, Vector2 direction, Vector2 point)
        {
            //Get heading
            Vector2 heading = (point - origin);
            direction.Normalize();
            //Do projection from the point
            float dot = Vector2.Dot(heading, direction);
            return origin + direction*dot;
        }

        public static Vector3 FindNearestPointOnLine(Vector3 origin, Vector3 direction, Vector3 point)
        {
            //Get heading
            Vector3 heading = (point - origin);
            direction.Normalize();
            //Do projection from the point
            float dot = Vector3.Dot(heading, direction);
            return origin + direction * dot;
        }

        public static Vector3d FindNearestPointOnLine(Vector3d origin, Vector3d direction, Vector3d point)
        {
            //Get heading
            Vector3d heading = (point - origin);
            direction.Normalize();
            //Do projection from the point
            double dot = Vector3d.Dot(heading, direction);
            return origin + direction * dot;
        }

        /// <summary>
        /// Min starts at double.MaxValue and max at double.MinValue (the most negative double), so
        /// the first point replaces both. An empty sequence passes these inverted starting values
        /// through unchanged. A NaN coordinate fails every comparison and is skipped.
        /// </summary>
        public static BoundingBoxD GetBoundingBox(IEnumerable<Vector3d> someVectors)
        {
            //Bounding Box parse #####################
            Vector3d min = new Vector3d(double.MaxValue,
            double.MaxValue,
            double.MaxValue);
            Vector3d max = new Vector3d(double.MinValue,
                    double.MinValue,
                    double.MinValue);

            foreach (Vector3d vec in someVectors)
            {
                if (vec.X < min.X) min.X = vec.X;
                if (vec.Y < min.Y) min.Y = vec.Y;
                if (vec.Z < min.Z) min.Z = vec.Z;

                if (vec.X > max.X) max.X = vec.X;
                if (vec.Y > max.Y) max.Y = vec.Y;
                if (vec.Z > max.Z) max.Z = vec.Z;
            }

            return new BoundingBoxD(min, max);
        }

        /// <summary>
        /// Same scan in single precision.
        /// </summary>
        public static BoundingBox GetBoundingBox(IEnumerable<Vector3> someVectors)
        {
            //Bounding Box parse #####################
            Vector3 min = new Vector3(float.MaxValue,
            float.MaxValue,
            float.MaxValue);
            Vector3 max = new Vector3(float.MinValue,
                    float.MinValue,
                    float.MinValue);

            foreach (Vector3 vec in someVectors)
            {
                if (vec.X < min.X) min.X = vec.X;
                if (vec.Y < min.Y) min.Y = vec.Y;
                if (vec.Z < min.Z) min.Z = vec.Z;

                if (vec.X > max.X) max.X = vec.X;
                if (vec.Y > max.Y) max.Y = vec.Y;
                if (vec.Z > max.Z) max.Z = vec.Z;
            }

            return new BoundingBox(min, max);
        }

        /// <summary>
        /// For example, (1,5) and (4,2) give min (1,2) and max (4,5), which becomes a rectangle at
        /// (1,2) of size 3×3. An empty sequence leaves the starting values, and max - min overflows
        /// to negative infinity in both width and height.
        /// </summary>
        public static RectangleF GetBoundingBox(IEnumerable<Vector2> someVectors)
        {
            //Bounding Box parse #####################
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);

            foreach (Vector2 vec in someVectors)
            {
                if (vec.X < min.X) min.X = vec.X;
                if (vec.Y < min.Y) min.Y = vec.Y;

                if (vec.X > max.X) max.X = vec.X;
                if (vec.Y > max.Y) max.Y = vec.Y;
            }

            return new RectangleF(min.ToPointF(), (max - min).ToSizeF());
        }
        
        /// <summary>
        /// The arithmetic mean of the points: (0,0), (2,0) and (2,2) give (4/3, 2/3). An empty
        /// array divides zero by zero and returns NaN components.
        /// </summary>
        public static Vector2d GetCentroid(this Vector2d[] somePoints)
        {
            Vector2d centroid = new Vector2d();

            foreach (var t in somePoints) centroid += t;
            centroid /= somePoints.Length;

            return centroid;
        }

        public static Vector2 GetCentroid(this Vector2[] somePoints)
        {
            Vector2 centroid = new Vector2();

            foreach (var t in somePoints) centroid += t;
            centroid /= somePoints.Length;

            return centroid;
        }

        /// <summary>
        /// Returns a new array with each point's X and Y exchanged, so (1,2) becomes (2,1); the
        /// input is left unchanged.
        /// </summary>
        public static Vector2d[] SwapXy(Vector2d[] somePoints)
        {
            var result = new Vector2d[somePoints.Length];
            unsafe
            {
                // Fixed pins both arrays so the garbage collector cannot move them while the two
                // pointers step through in lockstep with i.
                fixed (Vector2d* p1 = somePoints, p2 = result)
                {
                    var p2T = p2;
                    var p1T = p1;
                    for (var i = 0; i < somePoints.Length;
                        //increment after the access in the loop body
                        ++i, ++p2T, ++p1T)
                    {
                        p2T->X = p1T->Y;
                        p2T->Y = p1T->X;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies every X into a new float array in the same order.
        /// </summary>
        public static float[] GetX(Vector2[] somePoints)
        {
            var result = new float[somePoints.Length];
            unsafe
            {
                fixed (Vector2* p1 = somePoints)
                {
                    fixed (float* p2 = result)
                    {
                        var p2T = p2;
                        var p1T = p1;
                        for (var i = 0; i < somePoints.Length;
                            //increment after the access in the loop body
                            ++i, ++p2T, ++p1T) *p2T += p1T->X;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Same as GetX but copies Y.
        /// </summary>
        public static float[] GetY(Vector2[] somePoints)
        {
            var result = new float[somePoints.Length];
            unsafe
            {
                fixed (Vector2* p1 = somePoints)
                {
                    fixed (float* p2 = result)
                    {
                        var p2T = p2;
                        var p1T = p1;
                        for (var i = 0; i < somePoints.Length;
                            //increment after the access in the loop body
                            ++i, ++p2T, ++p1T) *p2T += p1T->Y;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Width and height are plain differences, so corners given in the wrong order produce a
        /// negative size that is kept as it is.
        /// </summary>
        public static RectangleF RectangleFromCorners(Vector2 topLeft, Vector2 bottomRight)
        {
            return new RectangleF(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
        }

        #region Matrix and Vector

        public static Vector2d Transform(Matrix2 mat, Vector2d pos)
        {
            Vector2d vec;
            Transform(ref mat, ref pos, out vec);
            return vec;
        }
        public static Vector2 Transform(Matrix2 mat, Vector2 pos)
        {
            Vector2 vec;
            Transform(ref mat, ref pos, out vec);
            return vec;
        }
        /// <summary>
        /// Row-vector times matrix: with Row0 = (0,1) and Row1 = (-1,0), (1,0) maps to (0,1). The
        /// Vector2d overload reads a float matrix, so the matrix entries are single-precision.
        /// </summary>
        static public void Transform(ref Matrix2 mat, ref Vector2d pos, out Vector2d result)
        {
            result.X = mat.Row0.X * pos.X + mat.Row1.X * pos.Y;
            result.Y = mat.Row0.Y * pos.X + mat.Row1.Y * pos.Y;
        }
        static public void Transform(ref Matrix2 mat, ref Vector2 pos, out Vector2 result)
        {
            result.X = mat.Row0.X * pos.X + mat.Row1.X * pos.Y;
            result.Y = mat.Row0.Y * pos.X + mat.Row1.Y * pos.Y;
        }

        public static Vector2 Transform(Matrix3 mat, Vector2 pos)
        {
            Vector2 vec;
            Transform(ref mat, ref pos, out vec);
            return vec;
        }
        /// <summary>
        /// Column0.X/Y are Row0.X and Row1.X, so this is (x, y, 1) times the matrix, keeping only X
        /// and Y. The third column is ignored, so there is no projective divide.
        /// </summary>
        static public void Transform(ref Matrix3 mat, ref Vector2 pos, out Vector2 result)
        {
            result.X = OpenTkHelper.Dot(pos, new Vector2(mat.Column0.X, mat.Column0.Y)) + mat.Row2.X;
            result.Y = OpenTkHelper.Dot(pos, new Vector2(mat.Column1.X, mat.Column1.Y)) + mat.Row2.Y;
        }

        public static Vector2d Transform(Matrix3 mat, Vector2d pos)
        {
            Vector2d vec;
            Transform(ref mat, ref pos, out vec);
            return vec;
        }
        static public void Transform(ref Matrix3 mat, ref Vector2d pos, out Vector2d result)
        {
            result.X = OpenTkHelper.Dot(pos, new Vector2d(mat.Column0.X, mat.Column0.Y)) + mat.Row2.X;
            result.Y = OpenTkHelper.Dot(pos, new Vector2d(mat.Column1.X, mat.Column1.Y)) + mat.Row2.Y;
        }

        public static Vector2d Transform(Matrix3d mat, Vector2d pos)
        {
            Vector2d vec;
            Transform(ref mat, ref pos, out vec);
            return vec;
        }

        /// <summary>
        /// Double-precision matrix version of the same affine transform.
        /// </summary>
        static public void Transform(ref Matrix3d mat, ref Vector2d pos, out Vector2d result)
        {
            result.X = Dot(pos, new Vector2d(mat.Column0.X, mat.Column0.Y)) + mat.Row2.X;
            result.Y = Dot(pos, new Vector2d(mat.Column1.X, mat.Column1.Y)) + mat.Row2.Y;
        }


        /// <summary>
        /// Plain component dot products used by the Matrix3 transforms above.
        /// </summary>
        public static float Dot(Vector2 left, Vector2 right)
        {
            return left.X * right.X + left.Y * right.Y;
        }
        public static double Dot(Vector2d left, Vector2d right)
        {
            return left.X * right.X + left.Y * right.Y;
        }

        #endregion

        #region CreateTranslation
        /// <summary>
        /// Every overload sets Row2 to (x, y, 1) on an identity matrix, matching the layout the
        /// Matrix3 transforms read.
        /// </summary>
        public static Matrix3 CreateTranslation(float x, float y)
        {
            Matrix3 result;
            CreateTranslation(x, y, out result);
            return result;
        }

        public static Matrix3 CreateTranslation(Vector2 vector)
        {
            Matrix3 result;
            CreateTranslation(vector.X, vector.Y, out result);
            return result;
        }

        public static Matrix3d CreateTranslation(Vector2d vector)
        {
            Matrix3d result;
            CreateTranslation(vector.X, vector.Y, out result);
            return result;
        }


        public static void CreateTranslation(double x, double y, out Matrix3d result)
        {
            result = Matrix3d.Identity;
            result.Row2 = new Vector3d(x, y, 1);
        }

        public static void CreateTranslation(float x, float y, out Matrix3 result)
        {
            result = Matrix3.Identity;
            result.Row2 = new Vector3(x, y, 1);
        }

        /// <summary>
        /// Only X and Y of the vector are used; Z is ignored.
        /// </summary>
        public static void CreateTranslation(ref Vector3 vector, out Matrix3 result)
        {
            result = Matrix3.Identity;
            result.Row2 = new Vector3(vector.X, vector.Y, 1);
        }
        #endregion
    }

    /// <summary>
    /// Reference type with two public mutable Vector3 fields, so every holder of the same instance
    /// sees changes to them.
    /// </summary>
    public class LocationOrientation
    {
        public Vector3 Location;
        public Vector3 Orientation;
    }



}
