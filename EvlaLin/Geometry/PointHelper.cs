using System.Drawing;
using System.Linq;
using EvlaLin.OpenTkHelpers;
using OpenTK;

namespace EvlaLin.Geometry
{
    public static class PointHelper
    {
        /// <summary>
        /// The axis-aligned bounding box of the points (see OpenTkHelper.GetBoundingBox).
        /// </summary>
        public static RectangleF GetMinSupport(Vector2[] points)
        {
            return OpenTkHelper.GetBoundingBox(points);
        }

        public static RectangleF GetMinSupport(Vector2d[] points)
        {
            return OpenTkHelper.GetBoundingBox(points.Select(p => p.ToVector2()));
        }

        /// <summary>
        /// Lifts a 2D outline to 3D: X and Y are kept and Z is the given height.
        /// </summary>
        public static Vector3[] GetVector3s(Vector2[] points, float aHeight)
        {
            return points.Select(p => new Vector3(p.X, p.Y, aHeight)).ToArray();
        }

        public static Vector3d[] GetVector3s(Vector2d[] points, double aHeight)
        {
            return points.Select(p => new Vector3d(p.X, p.Y, aHeight)).ToArray();
        }
    }
}
