/*
 * Keeps a double-precision axis-aligned box as two public Vector3d corners, and computes Width,
 * Height and Depth along X, Y and Z from them on each read. Unlike the single-precision box, it
 * has no Combine and no per-axis bound properties.
 */
using OpenTK;
using EvlaLin.OpenTkHelpers;

namespace EvlaLin.PointCloud
{
    /// <summary>
    /// an axis aligned double precision bounding box
    /// </summary>
    public class BoundingBoxD
    {
        private const string numFormat = "f2";
        public Vector3d MinCorner;
        public Vector3d MaxCorner;

        public double Width => MaxCorner.X - MinCorner.X;
        public double Height => MaxCorner.Y - MinCorner.Y;
        public double Depth => MaxCorner.Z - MinCorner.Z;

        public BoundingBoxD(Vector3d minCorner, Vector3d maxCorner)
        {
            MinCorner = minCorner;
            MaxCorner = maxCorner;
        }


        /// <summary>
        /// Prints the corners and extents to two decimals, with Depth (Z) before Height (Y).
        /// </summary>
        public override string ToString()
        {
            string s = "";
            s += "Min: " + MinCorner.ToString(numFormat);
            s += " Max: " + MaxCorner.ToString(numFormat);
            s += " Width: " + Width.ToString(numFormat);
            s += " Depth: " + Depth.ToString(numFormat);
            s += " Height: " + Height.ToString(numFormat);
            return s;
        }

        /// <summary>
        /// The given format string applies to both corner vectors and all three extents.
        /// </summary>
        public string ToString(string aNumFormat)
        {
            string s = "";
            s += "Min: " + MinCorner.ToString(aNumFormat);
            s += " Max: " + MaxCorner.ToString(aNumFormat);
            s += " Width: " + Width.ToString(aNumFormat);
            s += " Depth: " + Depth.ToString(aNumFormat);
            s += " Height: " + Height.ToString(aNumFormat);
            return s;
        }
    }
}
