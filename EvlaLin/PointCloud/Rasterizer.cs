using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using EvlaLin.MathAndStats;
using EvlaLin.OpenTkHelpers;

namespace EvlaLin.PointCloud
{
    /// <summary>
    /// This class represents a raster.
    /// It initializes and works autonomously. It is setup for 3D->2D-projection, but should work also in 2D.
    /// </summary>
    public class Rasterizer
    {
        /// <summary>
        /// Sum adds the value axis, Count counts hits, Average keeps a sum and a count, and MinMax
        /// keeps the minimum in raster and the maximum in count.
        /// </summary>
        public enum RasterTypes
        {
            Sum,
            Count,
            Average,
            MinMax
        }

        /// <summary>
        /// Indexed [x, y]. count is allocated only for Average and MinMax and stays null otherwise.
        /// </summary>
        private ArrayF raster;
        private ArrayF count;

        private int numBinsWidth = 10;
        private int numBinsHeight = 10;
        private RasterTypes theRasterType = RasterTypes.Sum;

        private Vector2d topLeft;
        private Vector2d bottomRight;
        private Vector2d scale;
        private Vector2d size;

        private bool cropData = true; // When true, points outside the raster are skipped

        /// <summary>
        /// Chosen once in Init from the raster type, so the type cannot change after construction.
        /// </summary>
        private AddFuncDel theAddFunction;
        private delegate void AddFuncDel(int indexX, int indexY, double y);

        private Matrix4d? transformation = null;

        /// <summary>
        /// This class represents a raster, which is filled via point drawing.
        /// The raster is initialized with top left coordinate and bottom right coordinate, as well as the number of
        /// bins used for width and height.
        /// The scale is calculated internally
        /// </summary>
        /// <param name="aRasterType"></param>
        /// <param name="aTopLeft"></param>
        /// <param name="aBottomRight"></param>
        /// <param name="aNumBinsWidth"></param>
        /// <param name="aNumBinsHeight"></param>
        public Rasterizer(RasterTypes aRasterType,
            Vector2d aTopLeft, Vector2d aBottomRight,
            int aNumBinsWidth, int aNumBinsHeight)
        {
            theRasterType = aRasterType;
            topLeft = aTopLeft;
            bottomRight = aBottomRight;
            numBinsWidth = aNumBinsWidth;
            numBinsHeight = aNumBinsHeight;

            Init();
        }

        /// <summary>
        /// This class represents a raster, which is filled via point drawing.
        /// The raster is initialized with top left coordinate and bottom right coordinate, as well as the scale
        /// The number of bins in each direction is calculated internally.
        /// The new bottomright coordinate is also internally calculated
        /// </summary>
        /// <param name="aRasterType">The type of raster (Sum, Count, MinMax or Average).</param>
        /// <param name="aTopLeft">The top left coordinate.</param>
        /// <param name="aBottomRight">The bottom right coordinate.</param>
        /// <param name="aScale">The scale. Represents bins/coord unit </param>
        public Rasterizer(RasterTypes aRasterType,
            Vector2d aTopLeft, Vector2d aBottomRight, Vector2d aScale)
        {
            // Example: a size of 10 x 4.5 at 2 bins per unit gives 20 x 9 bins; the width is
            // ceiled to whole bins and bottomRight is moved to match.
            theRasterType = aRasterType;
            topLeft = aTopLeft;
            bottomRight = aBottomRight;
            size = bottomRight - topLeft;

            numBinsWidth = (int)Math.Ceiling(aScale.X * size.X);
            numBinsHeight = (int)Math.Ceiling(aScale.Y * size.Y);

            Vector2d newSize = new Vector2d(numBinsWidth / aScale.X, numBinsHeight / aScale.Y);
            bottomRight = topLeft + newSize;

            Init();
        }

        /// <summary>
        /// Gets or sets an optional transformation matrix, which will be applied to each point from a point cloud 
        /// on insert in the raster.
        /// Used to transform the points to a better view, e.g. a bird's view based on transforming a point from 
        /// a camera location to an birdview location.
        /// This omits constructing a new point cloud, and works quite ok in case of a small amout of points, or in cases
        /// where memory is a problem (or when this step is not a bottleneck) 
        /// </summary>
        public Matrix4d? Transformation
        {
            get { return transformation; }
            set { transformation = value; }
        }

        public Vector2d TopLeft
        {
            get { return topLeft; }
        }

        public Vector2d BottomRight
        {
            get { return bottomRight; }
        }

        public Vector2d Scale
        {
            get { return scale; }
        }

        public Vector2d Size
        {
            get { return size; }
        }

        public int NumBinsWidth
        {
            get { return numBinsWidth; }
        }

        public int NumBinsHeight
        {
            get { return numBinsHeight; }
        }

        /// <summary>
        /// A helper class, used for tagging a raster
        /// </summary>
        public object Tag;

        /// <summary>
        /// Scale is bins per world unit. Equal corners give a size of zero and an infinite scale.
        /// </summary>
        private void Init()
        {
            raster = new ArrayF(numBinsWidth, numBinsHeight);
            size = bottomRight - topLeft;
            scale.X = numBinsWidth / size.X;
            scale.Y = numBinsHeight / size.Y;

            switch (theRasterType)
            {
                case RasterTypes.Sum:
                    theAddFunction = AddFuncSum;
                    break;

                case RasterTypes.Count:
                    theAddFunction = AddFuncCount;
                    break;

                case RasterTypes.Average:
                    count = new ArrayF(numBinsWidth, numBinsHeight);
                    theAddFunction = AddFuncAverage;
                    break;

                case RasterTypes.MinMax:
                    count = new ArrayF(numBinsWidth, numBinsHeight);
                    // Min starts at the largest float and max at the smallest, so the first point
                    // in a bin overwrites both; empty bins keep these sentinels.
                    raster.SetToValue(float.MaxValue);
                    count.SetToValue(float.MinValue);
                    theAddFunction = AddFuncMinMax;
                    break;


                default:
                    theAddFunction = AddFuncSum;
                    break;
            }
        }

        /// <summary>
        /// Gets the bitmap (if the raster was of type sum, count or average)
        /// </summary>
        /// <returns>bitmap</returns>
        public Bitmap GetBitmap()
        {
            // Get the correct representation of the raster.
            ArrayF rasterMatrix = null;
            Bitmap result = null;
            switch (theRasterType)
            {
                case RasterTypes.Sum:
                case RasterTypes.Count:
                case RasterTypes.MinMax:
                    rasterMatrix = raster;
                    break;

                // The average is computed on each call, and bins with a zero count come from
                // dividing by zero.
                case RasterTypes.Average:
                    rasterMatrix = Average;
                    break;
            }

            if (!ArrayF.IsNull(rasterMatrix))
                result = ArrayF.GetBitmapScaled(rasterMatrix);

            return result;
        }

        public override string ToString()
        {
            string s = "";
            s += "RasterType: " + theRasterType;
            s += " topLeft: " + topLeft.ToString("F2");
            s += " bottomRight: " + bottomRight.ToString("F2");
            s += " scale: " + scale.ToString("F2");
            s += " size: " + size.ToString("F2");
            s += " raster size: " + numBinsWidth + "x" + numBinsHeight;
            s += " cropData: " + cropData;
            if (Tag != null)
                s += " Tag: " + Tag;

            return s;
        }

        /// <summary>
        /// Gets the world coordinate from an index
        /// </summary>
        /// <param name="anIndexCoord">The index coordinate.</param>
        /// <returns>World coordinate</returns>
        public Vector2d? IndexToCoordinates(Point anIndexCoord)
        {
            Vector2d? result = null;
            if (IsIndexCoordInRaster(anIndexCoord))
            {
                Vector2d idxCoordVector2d = anIndexCoord.ToVector2d();
                // Returns the corner of the bin nearest topLeft, not its centre.
                result = Vector2d.Divide(idxCoordVector2d, scale) + topLeft;
            }

            return result;
        }

        /// <summary>
        /// Determines whether an index coordinate is in the raster
        /// </summary>
        /// <param name="anIndexCoord">The index coordinate.</param>
        /// <returns>
        ///   <c>true</c> if [is index coordinate in raster] [the specified an index coordinate]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsIndexCoordInRaster(Point anIndexCoord)
        {
            return anIndexCoord.X >= 0 && anIndexCoord.X < numBinsWidth &&
                   anIndexCoord.Y >= 0 && anIndexCoord.Y < numBinsHeight;
        }


        /// <summary>
        /// Determines whether point is inside the raster.
        /// </summary>
        /// <param name="aWorldPoint">The world Coordinate.</param>
        /// <returns>
        ///   <c>true</c> if [is point in raster] [the specified a world coordinate]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPointInRaster(Vector2d aWorldPoint)
        {
            Point p = CoordinatesToIndex(aWorldPoint);
            return IsIndexCoordInRaster(p);
        }

        /// <summary>
        /// Converts a world coordinate to a raster coordinate (which could be stored in the Raster).
        /// </summary>
        /// <param name="aWorldCoord">The world coordinate.</param>
        /// <returns>A coordinate into a Raster.</returns>
        public Point CoordinatesToIndex(Vector2d aWorldCoord)
        {
            // Floor, so points within one bin width in front of topLeft map to -1 and not to 0.
            int indexX = (int)Math.Floor((aWorldCoord.X - topLeft.X) * scale.X);
            int indexY = (int)Math.Floor((aWorldCoord.Y - topLeft.Y) * scale.Y);

            return new Point(indexX, indexY);
        }

        /// <summary>
        /// Gets the correct index as double of a raster.
        /// </summary>
        /// <param name="aWorldCoord">The world coordinate.</param>
        /// <returns>An index to a raster.</returns>
        public Vector2d CoordinatesToIndex2d(Vector2d aWorldCoord)
        {
            return (aWorldCoord - topLeft) * scale;
        }


        #region "REGION: ADD POINTS"

        /// <summary>
        /// Adds a single point to the raster.
        /// </summary>
        /// <param name="aVector2">The point to add.</param>
        /// <returns>the index of the raster, to where it was stored.</returns>
        public Point AddPoint(Vector2 aVector2)
        {
            // A 2D point fills the x and value axes as given, with a constant value of 1 for y, so
            // Sum behaves like Count here.
            return AddPoint(aVector2.X, 1, aVector2.Y);
        }

        /// <summary>
        /// Adds a single point to the raster
        /// </summary>
        /// <param name="aVec">a point in 3D</param>
        /// <returns>A Point with the x and y, as indices in the raster</returns>
        public Point AddPoint(Vector3 aVec)
        {
            if (!transformation.HasValue)
                return AddPoint(aVec.X, aVec.Y, aVec.Z);
            else
            {
                // The matrix is converted to single precision once per point; AddPoints converts
                // it once per batch.
                Matrix4 trafo = transformation.Value.ToMatrix4();
                Vector3 trafoVec = aVec.Transform(trafo);
                return AddPoint(trafoVec.X, trafoVec.Y, trafoVec.Z);
            }
        }

        /// <summary>
        /// Adds a single point to the raster
        /// </summary>
        /// <param name="aVec">a point in 3D</param>
        /// <returns>A Point with the x and y, as indices in the raster</returns>
        public Point AddPoint(Vector3d aVec)
        {
            if (!transformation.HasValue)
                return AddPoint(aVec.X, aVec.Y, aVec.Z);
            else
            {
                Matrix4d trafo = transformation.Value;
                Vector3d trafoVec = aVec.Transform(trafo);
                return AddPoint(trafoVec.X, trafoVec.Y, trafoVec.Z);
            }
        }

        /// <summary>
        /// Adds a set of points to the raster.
        /// </summary>
        /// <param name="aPoints">A set of points.</param>
        public void AddPoints(IEnumerable<Vector3> aPoints)
        {
            if (!transformation.HasValue)
                foreach (Vector3 pt in aPoints)
                    AddPoint(pt.X, pt.Y, pt.Z);
            else
            {
                Matrix4 trafo = transformation.Value.ToMatrix4();
                foreach (Vector3 vec in aPoints)
                {
                    Vector3 trafoVec = vec.Transform(trafo);
                    AddPoint(trafoVec.X, trafoVec.Y, trafoVec.Z);
                }
            }
        }

        /// <summary>
        /// Adds a set of points to the raster.
        /// </summary>
        /// <param name="aPoints">A set of points.</param>
        public void AddPoints(IEnumerable<Vector3d> aPoints)
        {
            if (!transformation.HasValue)
                foreach (Vector3d pt in aPoints)
                    AddPoint(pt.X, pt.Y, pt.Z);
            else
            {
                Matrix4d trafo = transformation.Value;
                foreach (Vector3d vec in aPoints)
                {
                    Vector3d trafoVec = vec.Transform(trafo);
                    AddPoint(trafoVec.X, trafoVec.Y, trafoVec.Z);
                }
            }
        }

        /// <summary>
        /// Adds a single point to the raster, and returns the index to where it was added.
        /// </summary>
        /// <param name="x">The x - coordinate of the new point.</param>
        /// <param name="y">The y - coordinate of the new point.</param>
        /// <param name="z">The z - coordinate of the new point (could be height).</param>
        /// <returns>The 2D index where the point is stored.</returns>
        private Point AddPoint(double x, double y, double z)
        {
            // X maps to the raster columns and Z to the raster rows; Y is the value written into
            // the bin.
            int indexX = (int)Math.Floor((x - topLeft.X) * scale.X);
            int indexZ = (int)Math.Floor((z - topLeft.Y) * scale.Y);

            if (cropData)
            {
                if (indexX >= 0 && indexX < numBinsWidth && indexZ >= 0 && indexZ < numBinsHeight)
                    theAddFunction(indexX, indexZ, y);
            }
            else
            {
                // The results of Clamp are not assigned, so these lines leave the indices
                // unchanged.
                indexX.Clamp(0, numBinsWidth - 1);
                indexZ.Clamp(0, numBinsHeight - 1);
                theAddFunction(indexX, indexZ, y);
            }

            // The unclamped index is returned even when a cropped point was not stored.
            return new Point(indexX, indexZ);
        }
        #endregion

        #region "REGION: PUBLIC PROPERTIES"

        /// <summary>
        /// Gets the raster.
        /// </summary>
        public ArrayF Count
        {
            // Shares the same array as Raster; it holds counts only when the type is Count.
            get { return raster; } // alias 
        }

        /// <summary>
        /// Gets the raster.
        /// </summary>
        public ArrayF Raster
        {
            get { return raster; }
        }

        /// <summary>
        /// Gets the min raster. Equals the Raster, only used when raster type == minmax
        /// </summary>
        public ArrayF Min
        {
            get { return raster; } // alias, since minmax uses the Raster as the min of all added functions
        }

        /// <summary>
        /// Gets the max raster. Count is only used when raster type = Max, else its the raster
        /// </summary>
        public ArrayF Max
        {
            // Null unless the raster type is MinMax or Average; for Average it holds counts, not
            // maxima.
            get { return count; } // alias, since count is only used when minmax 
        }

        /// <summary>
        /// Gets the average raster (= sum/(count > 0)).
        /// </summary>
        public ArrayF Average
        {
            get { return raster / count; } // Using operator overloading here
        }

        #endregion

        #region "REGION: Add functions"

        private void AddFuncSum(int indexX, int indexZ, double y)
        {
            raster[indexX, indexZ] += (float) y;
        }

        private void AddFuncCount(int indexX, int indexZ, double y)
        {
            raster[indexX, indexZ] += 1f;
        }

        private void AddFuncAverage(int indexX, int indexZ, double y)
        {
            raster[indexX, indexZ] += (float) y;
            count[indexX, indexZ] += 1f;
        }

        private void AddFuncMinMax(int indexX, int indexZ, double y)
        {
            // Both tests run, so the first point in a bin sets both the minimum and the maximum.
            if (y < raster[indexX, indexZ])
                raster[indexX, indexZ] = (float) y;

            if (y > count[indexX, indexZ])
                count[indexX, indexZ] = (float) y;
        }

        #endregion
    }
}
