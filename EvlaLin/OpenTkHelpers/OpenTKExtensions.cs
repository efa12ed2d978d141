/*
 * Extension methods that convert between OpenTK vectors and matrices and System.Drawing points,
 * sizes and rectangles, format vectors as bracketed strings, and apply quaternions and matrices to
 * vectors. Two matrix conventions appear side by side: the Mult(Matrix4, vector) overloads
 * multiply the matrix by a column vector, while the Mult(vector, Matrix4), TransformVector and
 * Transform methods multiply a row vector by the matrix, the way OpenTK's Vector4.Transform does.
 * The 2D translation matrices built here put the offset in Row2, which is the layout the Matrix3
 * Transform methods in OpenTkHelper read. Every method is static and returns a new value.
 */
using System;
using System.Drawing;
using OpenTK;

namespace EvlaLin.OpenTkHelpers
{
    public static class OpenTkExtensions
    {
        /// <summary>
        /// Starts from identity and overwrites only the bottom row, so a row vector (px, py, 1)
        /// times this matrix becomes (px + x, py + y, 1); for example, OpenTkHelper.Transform on
        /// point (2, 3) with translation (5, -1) gives (7, 2).
        /// </summary>
        public static Matrix3 CreateTranslation(this Vector2 translation)
        {
            var result = Matrix3.Identity;
            result.Row2 = new Vector3(translation.X, translation.Y, 1);
            return result;
        }

        /// <summary>
        /// Each double row is cast down to a float Vector4, so values lose precision and very large
        /// ones become infinity.
        /// </summary>
        public static Matrix4 ToMatrix4(this Matrix4d aMatrix)
        {
            return new Matrix4((Vector4) aMatrix.Row0,
                (Vector4) aMatrix.Row1,
                (Vector4) aMatrix.Row2,
                (Vector4) aMatrix.Row3);
        }

        /// <summary>
        /// The same format string is applied to each component under the current culture; for
        /// example, "F2" on (1, 2.5, -3) gives "[1.00,2.50,-3.00]".
        /// </summary>
        public static string ToString(this Vector3d aVec3D, string aFormat)
        {
            return "[" + aVec3D.X.ToString(aFormat) + "," + aVec3D.Y.ToString(aFormat) + "," +
                   aVec3D.Z.ToString(aFormat) + "]";
        }

        public static string ToString(this Vector2d aVec2D, string aFormat)
        {
            return "[" + aVec2D.X.ToString(aFormat) + "," + aVec2D.Y.ToString(aFormat) + "]";
        }

        public static string ToString(this Vector2 aVec2D, string aFormat)
        {
            return "[" + aVec2D.X.ToString(aFormat) + "," + aVec2D.Y.ToString(aFormat) + "]";
        }

        public static string ToString(this Vector3 aVec3D, string aFormat)
        {
            return "[" + aVec3D.X.ToString(aFormat) + "," + aVec3D.Y.ToString(aFormat) + "," +
                   aVec3D.Z.ToString(aFormat) + "]";
        }

        public static string ToString(this Vector4 aVec, string aFormat)
        {
            return "[" + aVec.X.ToString(aFormat) + "," + aVec.Y.ToString(aFormat) + "," + aVec.Z.ToString(aFormat) + "," + aVec.W.ToString(aFormat) + "]";
        }


        public static PointF ToPointF(this Vector2 aVec)
        {
            return new PointF(aVec.X, aVec.Y);
        }

        /// <summary>
        /// The float-to-int casts truncate toward zero, so (2.7, -2.7) becomes (2, -2) rather than
        /// being rounded.
        /// </summary>
        public static Point ToPoint(this Vector2 aVec)
        {
            return new Point((int) aVec.X, (int) aVec.Y);
        }

        public static PointF ToPointF(this Vector2d aVec)
        {
            return new PointF((float) aVec.X, (float) aVec.Y);
        }

        public static Vector2 ToVector2(this Vector2d aVec)
        {
            return new Vector2((float) aVec.X, (float) aVec.Y);
        }

        public static Point ToPoint(this Vector2d aVec)
        {
            return new Point((int) aVec.X, (int) aVec.Y);
        }

        /// <summary>
        /// Truncates toward zero the same way as ToPoint.
        /// </summary>
        public static Size ToSize(this Vector2 aVec)
        {
            return new Size((int) aVec.X, (int) aVec.Y);
        }

        public static SizeF ToSizeF(this Vector2 aVec)
        {
            return new SizeF(aVec.X, aVec.Y);
        }

        public static Size ToSize(this Vector2d aVec)
        {
            return new Size((int) aVec.X, (int) aVec.Y);
        }

        public static SizeF ToSizeF(this Vector2d aVec)
        {
            return new SizeF((float) aVec.X, (float) aVec.Y);
        }

        /// <summary>
        /// The left and right edges bound X and the top and bottom edges bound Y, each passed to
        /// Clamp as its two bounds.
        /// </summary>
        public static Vector2 Constrain(this Vector2 aPoint, RectangleF aRectangleF)
        {
            var x = aPoint.X.Clamp(aRectangleF.X, aRectangleF.Right);
            var y = aPoint.Y.Clamp(aRectangleF.Y, aRectangleF.Bottom);

            return new Vector2(x, y);
        }

        public static Vector2 Abs(this Vector2 aPoint)
        {
            return new Vector2(Math.Abs(aPoint.X), Math.Abs(aPoint.Y));
        }

        /// <summary>
        /// The comparison is exact, so a tiny value such as 1e-7 is not zero, while -0 equals 0 and
        /// counts as zero.
        /// </summary>
        public static bool IsZero(this Vector2 aPoint)
        {
            return (aPoint.X == 0 && aPoint.Y == 0);
        }

        /// <summary>
        /// This is the exact negation of IsZero, so a NaN component makes it true.
        /// </summary>
        public static bool IsNotZero(this Vector2 aPoint)
        {
            return (aPoint.X != 0 || aPoint.Y != 0);
        }


        public static Vector2 ToVector2(this PointF aPoint)
        {
            return new Vector2(aPoint.X, aPoint.Y);
        }

        public static Vector2 ToVector2(this Point aPoint)
        {
            return new Vector2(aPoint.X, aPoint.Y);
        }

        public static Vector2d ToVector2d(this Vector2 aPoint)
        {
            return new Vector2d(aPoint.X, aPoint.Y);
        }

        public static Vector2d ToVector2d(this PointF aPoint)
        {
            return new Vector2d(aPoint.X, aPoint.Y);
        }

        public static Vector2d ToVector2d(this Point aPoint)
        {
            return new Vector2d(aPoint.X, aPoint.Y);
        }

        public static Vector2 ToVector2(this SizeF aSize)
        {
            return new Vector2(aSize.Width, aSize.Height);
        }

        public static Vector2d ToVector2d(this SizeF aSize)
        {
            return new Vector2d(aSize.Width, aSize.Height);
        }

        public static Vector2 ToVector2(this Size aSize)
        {
            return new Vector2(aSize.Width, aSize.Height);
        }

        /// <summary>
        /// Size already holds ints, so nothing is truncated here.
        /// </summary>
        public static MathAndStats.Vector2I ToVector2I(this Size aSize)
        {
            return new MathAndStats.Vector2I(aSize.Width, aSize.Height);
        }

        public static Vector2d ToVector2d(this Size aSize)
        {
            return new Vector2d(aSize.Width, aSize.Height);
        }

        public static Vector3 ToVector3(this Vector3d vec3d)
        {
            return new Vector3((float)vec3d.X, (float)vec3d.Y, (float)vec3d.Z);
        }

        public static Vector3d ToVector3d(this Vector3 vec3)
        {
            return new Vector3d(vec3.X, vec3.Y, vec3.Z);
        }

        /// <summary>
        /// The vector is lifted to a quaternion with W = 0, and the code computes conjugate(q) * v
        /// * q. For a unit q this rotates by the inverse of q, which is the opposite direction to
        /// Mult(Quaternion, Vector3): with q a 90° turn about Z, (1,0,0) becomes (0,-1,0) here but
        /// (0,1,0) in Mult. q is not normalised, so a non-unit q also scales the result.
        /// </summary>
        public static Vector3 Apply(this Quaternion quat, Vector3 vector)
        {
            var resQuat = new Quaternion {X = vector.X, Y = vector.Y, Z = vector.Z, W = 0};

            var conjug = Quaternion.Conjugate(quat);

            var vec = conjug*resQuat;
            resQuat = vec*quat;

            return new Vector3(resQuat.X, resQuat.Y, resQuat.Z);
        }

        /// <summary>
        /// The three axes become the columns of the upper-left 3×3. The fourth row and column are
        /// zero, and only the 3×3 part feeds ExtractRotation.
        /// </summary>
        public static Quaternion FromAxis(Vector3 xvec, Vector3 yvec, Vector3 zvec)
        {
            var m = new Matrix4(new Vector4(xvec.X, yvec.X, zvec.X, 0.0f),
                                 new Vector4(xvec.Y, yvec.Y, zvec.Y, 0.0f),
                                 new Vector4(xvec.Z, yvec.Z, zvec.Z, 0.0f), Vector4.Zero);
            return m.ExtractRotation();
        }

        #region Vector & Quat

        /// <summary>
        /// Rotates with v + 2w(u×v) + 2u×(u×v), where u is the vector part, which assumes a unit
        /// quaternion. For q = (0,0,sin45°,cos45°): uv = (0,s,0) and uuv = (-s²,0,0); after scaling
        /// these are (0,1,0) and (-1,0,0), so (1,0,0) maps to (0,1,0).
        /// </summary>
        public static Vector3 Mult(this Quaternion value, Vector3 vec3)
        {
            Vector3 vec = new Vector3(value.X, value.Y, value.Z);
            var uv = Vector3.Cross(vec, vec3);
            var uuv = Vector3.Cross(vec, uv);
            uv *= 2.0f*value.W;
            uuv *= 2.0f;

            return vec3 + uv + uuv;
        }

        #endregion

        #region Vector & Vector
        /// <summary>
        /// Multiplies component by component, not a dot product; for example, (2,3) and (4,5) give
        /// (8,15).
        /// </summary>
        public static Vector2d Mult(this Vector2d v1, Vector2d v2)
        {
            return new Vector2d(v1.X * v2.X, v1.Y * v2.Y);
        }
        #endregion

        #region Vector & Matrix

        /// <summary>
        /// Each output component is the dot product of one matrix row with v, that is, matrix times
        /// column vector. The result equals Mult(v, m) with m transposed, not Mult(v, m) itself.
        /// </summary>
        static public Vector4 Mult(this Matrix4 m1, Vector4 v)
        {
            return new Vector4(m1.Row0.X * v.X + m1.Row0.Y * v.Y + m1.Row0.Z * v.Z + m1.Row0.W * v.W,
                               m1.Row1.X * v.X + m1.Row1.Y * v.Y + m1.Row1.Z * v.Z + m1.Row1.W * v.W,
                               m1.Row2.X * v.X + m1.Row2.Y * v.Y + m1.Row2.Z * v.Z + m1.Row2.W * v.W,
                               m1.Row3.X * v.X + m1.Row3.Y * v.Y + m1.Row3.Z * v.Z + m1.Row3.W * v.W);
        }

        /// <summary>
        /// Only the upper-left 3×3 is used, so Row3 and the W column (translation and projection)
        /// have no effect.
        /// </summary>
        public static Vector3 Mult(this Matrix4 m1, Vector3 v)
        {
            return new Vector3(m1.Row0.X * v.X + m1.Row0.Y * v.Y + m1.Row0.Z * v.Z,
                               m1.Row1.X * v.X + m1.Row1.Y * v.Y + m1.Row1.Z * v.Z,
                               m1.Row2.X * v.X + m1.Row2.Y * v.Y + m1.Row2.Z * v.Z);
        }

        /// <summary>
        /// A row vector times the upper-left 3×3, which gives the same result as TransformVector
        /// and as Transform without the translation.
        /// </summary>
        public static Vector3 Mult(this Vector3 v, Matrix4 m1)
        {
            return new Vector3(v.X*m1.Row0.X + v.Y*m1.Row1.X + v.Z*m1.Row2.X,
                               v.X*m1.Row0.Y + v.Y*m1.Row1.Y + v.Z*m1.Row2.Y,
                               v.X*m1.Row0.Z + v.Y*m1.Row1.Z + v.Z*m1.Row2.Z);
        }

        /// <summary>
        /// A full row-vector product, the same convention as Vector4.Transform used below.
        /// </summary>
        static public Vector4 Mult(this Vector4 v, Matrix4 m1)
        {
            return new Vector4(v.X * m1.Row0.X + v.Y * m1.Row1.X + v.Z * m1.Row2.X + v.W * m1.Row3.X,
                               v.X * m1.Row0.Y + v.Y * m1.Row1.Y + v.Z * m1.Row2.Y + v.W * m1.Row3.Y,
                               v.X * m1.Row0.Z + v.Y * m1.Row1.Z + v.Z * m1.Row2.Z + v.W * m1.Row3.Z,
                               v.X * m1.Row0.W + v.Y * m1.Row1.W + v.Z * m1.Row2.W + v.W * m1.Row3.W);
        }

        /// <summary>
        /// Transforms a normal by the given matrix. Make sure only the top corner 3x3 part of the matrix contains the rotation!!! 
        /// Compare with TransformPosition which takes the translation in account
        /// </summary>
        /// <param name="vec">The normal to transform</param>
        /// <param name="mat">The transformation matrix</param>
        /// <returns></returns>
        public static Vector3 TransformVector(this Vector3 vec, Matrix4 mat)
        {
            Vector3 v;
            // Column0.Xyz is (Row0.X, Row1.X, Row2.X), so each dot product matches Mult(Vector3,
            // Matrix4), and Row3 translation is never read.
            v.X = Vector3.Dot(vec, new Vector3(mat.Column0));
            v.Y = Vector3.Dot(vec, new Vector3(mat.Column1));
            v.Z = Vector3.Dot(vec, new Vector3(mat.Column2));

            return v;
        }
        
        /// <summary>
        /// Gives the same result as the extension TransformVector but reads the rows directly
        /// instead of building column vectors.
        /// </summary>
        static public void TransformVector(ref Vector3 vec, ref Matrix4 mat, out Vector3 result)
        {
            result.X = vec.X * mat.Row0.X +
                       vec.Y * mat.Row1.X +
                       vec.Z * mat.Row2.X;
            result.Y = vec.X * mat.Row0.Y +
                       vec.Y * mat.Row1.Y +
                       vec.Z * mat.Row2.Y;
            result.Z = vec.X * mat.Row0.Z +
                       vec.Y * mat.Row1.Z +
                       vec.Z * mat.Row2.Z;
        }

        /// <summary>
        /// The vector is treated as a point (W = 1), so Row3 translation is added; for example,
        /// Row3 = (5,0,0,1) moves (1,2,3) to (6,2,3).
        /// </summary>
        public static Vector3 Transform(this Vector3 vec, Matrix4 mat)
        {
            Vector3 vec3;
            Transform(ref vec, ref mat, out vec3);
            return vec3;
        }

        /// <summary>
        /// Keeps the resulting W so the caller can do the perspective divide itself.
        /// </summary>
        static public void Transform(ref Vector3 vec, ref Matrix4 mat, out Vector4 result)
        {
            var v4 = new Vector4(vec.X, vec.Y, vec.Z, 1.0f);
            Vector4.Transform(ref v4, ref mat, out result);
        }

        static public void Transform(ref Vector3 vec, ref Matrix4 mat, out Vector3 result)
        {
            var v4 = new Vector4(vec.X, vec.Y, vec.Z, 1.0f);
            Vector4.Transform(ref v4, ref mat, out v4);
            // W is dropped without dividing, so for a projective matrix this is not the projected
            // point.
            result = v4.Xyz;
        }

        /// <summary>
        /// The double-precision counterpart of Transform(Vector3, Matrix4), with the same W = 1
        /// point convention.
        /// </summary>
        public static Vector3d Transform(this Vector3d vec, Matrix4d mat)
        {
            Vector3d vec3;
            Transform(ref vec, ref mat, out vec3);
            return vec3;
        }

        static public void Transform(ref Vector3d vec, ref Matrix4d mat, out Vector4d result)
        {
            var v4 = new Vector4d(vec.X, vec.Y, vec.Z, 1.0f);
            Vector4d.Transform(ref v4, ref mat, out result);
        }

        static public void Transform(ref Vector3d vec, ref Matrix4d mat, out Vector3d result)
        {
            var v4 = new Vector4d(vec.X, vec.Y, vec.Z, 1.0f);
            Vector4d.Transform(ref v4, ref mat, out v4);
            result = v4.Xyz;
        }

        #endregion  Vector
    }
}
