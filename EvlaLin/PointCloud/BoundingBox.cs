/*
 * Stores an axis-aligned box in single precision as two public corner vectors, and derives
 * per-axis bounds and extents from them. The extents are computed on each read, so assigning a new
 * corner changes Width, Height and Depth at once. Combine merges two boxes into one that encloses
 * both, and the two ToString forms print the corners and extents.
 */
using OpenTK;
using EvlaLin.OpenTkHelpers;

namespace EvlaLin.PointCloud
{
    public class BoundingBox
    {
        public Vector3 MinCorner;
        public Vector3 MaxCorner;

        private const string numFormat = "f2";

        /// <summary>
        /// Corners are stored as given, and nothing checks that each component of minCorner is at
        /// most that of maxCorner, so an extent can come out negative.
        /// </summary>
        public BoundingBox(Vector3 minCorner, Vector3 maxCorner)
        {
            MinCorner = minCorner;
            MaxCorner = maxCorner;
        }

        public float MinX => MinCorner.X;

        public float MaxX => MaxCorner.X;

        public float MinY => MinCorner.Y;

        public float MaxY => MaxCorner.Y;

        public float MinZ => MinCorner.Z;

        public float MaxZ => MaxCorner.Z;

        public float Width => MaxCorner.X - MinCorner.X;

        public float Height => MaxCorner.Y - MinCorner.Y;

        public float Depth => MaxCorner.Z - MinCorner.Z;

        /// <summary>
        /// Constructs a new bounding box, which contains two old ones
        /// </summary>
        /// <param name="a">The first bounding box.</param>
        /// <param name="b">The second bounding box.</param>
        /// <returns>The new bounding box, containing both a and b.</returns>
        public static BoundingBox Combine(BoundingBox a, BoundingBox b)
        {
            // Takes the smaller of each component for the min corner and the larger for the max;
            // for example, min corners (0,2,1) and (1,0,3) give (0,0,1).
            Vector3 minCorner = Vector3.ComponentMin(a.MinCorner, b.MinCorner);
            Vector3 maxCorner = Vector3.ComponentMax(a.MaxCorner, b.MaxCorner);

            return new BoundingBox(minCorner, maxCorner);
        }

        /// <summary>
        /// Depth (Z) is printed before Height (Y), with two decimals each.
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
        /// Same layout as ToString(), but the caller's numeric format replaces the two-decimal
        /// default for every value.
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
