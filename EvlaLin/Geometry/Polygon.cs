/*
 * Represents 2D polygons as vertex arrays, in a single-precision class (Polygon over OpenTK
 * Vector2) and a double-precision twin (PolygonD over Vector2d), plus a small segment type used
 * while halving. Most operations are static and take the polygon as an argument: area by the
 * shoelace formula, point containment by ray crossing, offsetting, conversion to flat arrays and
 * to closed 3D paths. The overlap and containment tests and the strip slicing hand the clipping to
 * ClipperWrapper, then either check how many polygons it returns or keep the largest one.
 * GetHalveOfPolygon sweeps the vertices along a direction, collects cross-section segments through
 * IntersetWithLine or IntersectWithLine, and builds the kept half from their midpoints and one
 * chosen end of each. Both classes keep the array passed to their constructor in a settable Points
 * property, so changes made through one reference are seen through the other.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EvlaLin.OpenTkHelpers;
using OpenTK;

namespace EvlaLin.Geometry
{
    /// <summary>
    /// Single-precision polygon whose vertex order is the array order. Its methods treat the last
    /// vertex as joined back to the first, so callers need not repeat the first vertex. Points is
    /// public and settable, and no member checks it, so a null array makes Count and every method
    /// that reads Points throw.
    /// </summary>
    public class Polygon
    {
        /// <summary>
        /// Leaves Points null, so Points must be set before any other member is used. XmlSerializer
        /// requires a public parameterless constructor like this one.
        /// </summary>
        public Polygon() { }

        /// <summary>
        /// Stores the given array itself rather than a copy, so later writes to that array change
        /// this polygon, and the reverse.
        /// </summary>
        public Polygon(Vector2[] aPoints)
        {
            Points = aPoints;
        }

        /// <summary>
        /// Builds text such as "Points: 4 Area: 1.0" for a unit square: the vertex count, then the
        /// unsigned shoelace area with one decimal, formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            string theReturnString = "";
            theReturnString += "Points: " + Points.Length;
            theReturnString += " Area: " + PolygonArea(this).ToString("F1");
            return theReturnString;
        }

        public Vector2[] Points
        {
            get;
            set;
        }

        /// <summary>
        /// Left out of XML serialization because it is derived from Points and has no setter. It
        /// throws if Points is null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int Count
        {
            get { return Points.Length; }
        }

        public static Polygon Move(Polygon aPolygon, Vector2 aVector2)
        {
            // Clone gives a new array of the same Vector2 values, so the loop shifts the copy and
            // the input polygon keeps its points.
            Polygon moved = new Polygon((Vector2[])aPolygon.Points.Clone());
            for (int i = 0; i < moved.Points.Length; ++i)
            {
                moved.Points[i] = moved.Points[i] + aVector2;
            }
            return moved;
        }

        public static bool DoPolygonsIntersect(Polygon polyA, Polygon polyB)
        {
            // Reports an overlap whenever ClipperWrapper returns at least one polygon for the
            // intersection. Only the count is read, not the shape of the result.
            List<Polygon> result = ClipperWrapper.IntersectPolygons(polyA, polyB);
            return result.Count > 0;
        }

        /// <summary>
        /// Does polygon A contain Polygon B
        /// </summary>
        public static bool DoesPolygonsContain(Polygon polyA, Polygon polyB)
        {
            // B minus A is empty exactly when no part of B lies outside A, so an empty difference
            // means containment. The argument order matters: swapping the arguments tests whether
            // B contains A.
            List<Polygon> result = ClipperWrapper.DifferencePolygons(polyB, polyA);
            return result.Count == 0;
        }

        public static RectangleF GetBoundingBox(Polygon aPolygon)
        {
            return PointHelper.GetMinSupport(aPolygon.Points);
        }

        public static float PolygonArea(Polygon aPolygon)
        {
            Vector2[] vertices = aPolygon.Points;
            // elements is the index of the last vertex, not the count. Fewer than three vertices
            // give zero area, including an empty array, where elements is -1.
            int elements = vertices.Length - 1;
            if (elements < 2) return 0.0f;

            // The shoelace sum starts with the closing edge from the last vertex to the first,
            // then adds the cross term of each consecutive pair. For the unit square
            // (0,0),(1,0),(1,1),(0,1) the terms are 0, 0, 1 and 1, so sum is 2 and the area is 1.
            float sum = vertices[elements].X * vertices[0].Y - vertices[0].X * vertices[elements].Y;
            for (int i = 0; i < elements; i++)
                sum += vertices[i].X * vertices[i + 1].Y - vertices[i + 1].X * vertices[i].Y;

            // Abs drops the sign that encodes winding, so clockwise and counter-clockwise vertex
            // orders give the same area.
            return System.Math.Abs(sum * 0.5f);
        }

        public static Vector2 GetCentroid(Polygon aPolygon)
        {
            return aPolygon.Points.GetCentroid();
        }

        /// <summary>
        /// Even-odd crossing test. It walks each edge from the previous vertex (oldPoint) to the
        /// current one, starting with the closing edge, and flips inPolygon for every edge that
        /// lies above aPoint within an X range containing aPoint.X. An odd count of such edges
        /// means inside. Fewer than three vertices always give false.
        /// </summary>
        public static bool IsPointInPolygon(Polygon aPolygon, Vector2 aPoint)
        {
            Vector2 temp, p;
            bool inPolygon = false;

            Vector2[] vertices = aPolygon.Points;
            int elements = vertices.Length;
            if (elements < 3) return inPolygon;

            Vector2 oldPoint = new Vector2(
                 vertices[elements - 1].X, vertices[elements - 1].Y);
            for (int i = 0; i < elements; i++)
            {
                Vector2 newPoint = new Vector2(vertices[i].X, vertices[i].Y);
                // Orders the edge ends by X, so temp is the left end and p the right end. The
                // slope comparison below relies on p.X - temp.X being positive.
                if (newPoint.X > oldPoint.X)
                {
                    temp = oldPoint;
                    p = newPoint;
                }
                else
                {
                    temp = newPoint;
                    p = oldPoint;
                }
                // The first clause holds only when aPoint.X lies in the half-open range
                // (newPoint.X, oldPoint.X] or (oldPoint.X, newPoint.X], so vertical edges never
                // count. The second clause is a cross-product comparison that holds when aPoint is
                // strictly below the edge line. For the unit square and point (0.5,0.5), only the
                // top edge passes both clauses, giving one crossing, so the point is inside.
                if ((newPoint.X < aPoint.X) == (aPoint.X <= oldPoint.X)
                && (aPoint.Y - temp.Y) * (p.X - temp.X)
                 < (p.Y - temp.Y) * (aPoint.X - temp.X))
                {
                    inPolygon = !inPolygon;
                }
                // The current vertex becomes the start of the next edge.
                oldPoint = newPoint;
            }
            return inPolygon;
        }

        public static Vector3[] GetClosed3dPath(Polygon aPolygon, float aHeight)
        {
            Vector3[] path = PointHelper.GetVector3s(aPolygon.Points, aHeight);
            // Appends the first 3D point again so the path ends where it starts. Indexing path[0]
            // needs at least one point.
            path = path.Concat(new[] { path[0] }).ToArray();
            return path;
        }

        /// <summary>
        /// Tests every edge, including the closing edge from the last vertex to the first, against
        /// the line through startLine and aSecondPoint using LineHelper.LineIntersectsSegment. A
        /// NaN X counts as no hit. Hits come back in edge order, not sorted along the line.
        /// </summary>
        public static List<Vector2> IntersetWithLine(Polygon aPolygon, Vector2 startLine, Vector2 aSecondPoint)
        {
            List<Vector2> result = new List<Vector2>();
            for (int i = 0; i < aPolygon.Count; i++)
            {
                int nextPoint = i + 1;
                if (nextPoint >= aPolygon.Count) nextPoint = 0;

                Vector2 intersection = LineHelper.LineIntersectsSegment(startLine, aSecondPoint, aPolygon.Points[i], aPolygon.Points[nextPoint]);
                if (!float.IsNaN(intersection.X))
                    result.Add(intersection);
            }

            // Distinct drops only hits that compare exactly equal, such as one vertex reported
            // identically by both edges that meet there. Values that differ by rounding stay
            // separate.
            result = result.Distinct().ToList();
            return result;
        }

        //http://www.mathopenref.com/constdivideregion.html https://discuss.dizzycoding.com/dividing-an-irregular-polygon-into-about-equal-pieces-in-c/
        public static List<Polygon> GetPartPolygons(Polygon aPolygon, Vector2 aMainDirection, float aLength)
        {
            // Cuts aPolygon into consecutive strips of width aLength across mainDir, starting at
            // the vertex with the smallest projection onto mainDir. Each strip is a rectangle that
            // ClipperWrapper intersects with the polygon. Only the largest piece per strip is
            // kept, so other pieces a concave outline leaves in the same strip are dropped. Strips
            // with no result are skipped, so the list can be shorter than partsCount.
            List<Polygon> polys = new List<Polygon>();

            // Normalizing makes the offsets below measured in the same units as aLength, whatever
            // the length of the input vector.
            Vector2 mainDir = aMainDirection.Normalized();
            Vector2 perpMainDir = mainDir.PerpendicularLeft;

            Vector2[] polyPoints = aPolygon.Points;

            //compute extent along mainDir
            int maxIdx, minIdx;
            // minPoint is where the first strip starts. maxPoint only bounds the extent.
            FindMinMaxIdxAlongDirection(polyPoints, mainDir, out minIdx, out maxIdx);
            Vector2 minPoint = polyPoints[minIdx];
            Vector2 maxPoint = polyPoints[maxIdx];

            //project min and max idx onto mainDir
            float minDot = Vector2.Dot(mainDir, minPoint);
            float maxDot = Vector2.Dot(mainDir, maxPoint);
            // Both projected points lie on the line through the origin along mainDir, so their
            // distance is maxDot - minDot, the polygon's extent along mainDir.
            Vector2 projectedMinPoint = mainDir * minDot;
            Vector2 projectedMaxPoint = mainDir * maxDot;

            //compute extent along perp mainDir
            int minIdxPerp, maxIdxPerp;
            FindMinMaxIdxAlongDirection(polyPoints, perpMainDir, out minIdxPerp, out maxIdxPerp);
            Vector2 radiusMinPoint = polyPoints[minIdxPerp];
            Vector2 radiusMaxPoint = polyPoints[maxIdxPerp];
            //project radius min max idx onto perpMainDir
            float radiusMinDot = Vector2.Dot(perpMainDir, radiusMinPoint);
            float radiusMaxDot = Vector2.Dot(perpMainDir, radiusMaxPoint);
            Vector2 projectedRadiusMin = perpMainDir * radiusMinDot;
            Vector2 projectedRadiusMax = perpMainDir * radiusMaxDot;

            Vector2 projectedRadiusMinExtented = perpMainDir * radiusMinDot * 2.0f;
            Vector2 projectedRadiusMaxExtented = perpMainDir * radiusMaxDot * 2.0f;

            Vector2 projDiff = (projectedRadiusMax - projectedRadiusMin);
            // diffRadiusLength is the polygon's width across mainDir, taken from the extreme
            // perpendicular projections.
            float diffRadiusLength = projDiff.Length;

            Vector2 diff = (projectedMaxPoint - projectedMinPoint);
            float diffLength = diff.Length;

            // Strip count: the whole multiples of aLength in the extent, plus one to cover the
            // remainder. An extent of 10 with aLength 3 gives 3 + 1 = 4 strips covering 12 units.
            // An extent of 9 also gives 4, and the last strip starts exactly at the far extreme.
            int partsCount = (int)(diffLength / aLength) + 1;


            // The rectangle reaches twice the width to each side of minPoint. Because minPoint's
            // perpendicular projection lies inside the polygon's width, this span covers the whole
            // polygon across mainDir.
            float pushFactor = diffRadiusLength * 2.0f;
            Vector2 headSearch = minPoint - perpMainDir * pushFactor;
            Vector2 followUpSearch = minPoint - perpMainDir * pushFactor + mainDir * aLength;
            Vector2 followUpSearch2 = minPoint + perpMainDir * pushFactor + mainDir * aLength;
            Vector2 endSearch = minPoint + perpMainDir * pushFactor;
            // Two corners lie on the line through minPoint, and the other two are advanced by
            // aLength along mainDir.
            Polygon SearchHelperPolygon = new Polygon(new Vector2[] { headSearch, followUpSearch, followUpSearch2, endSearch });
            Vector2 offset = mainDir * aLength;
            for (int i = 0; i < partsCount; i++)
            {
                // Strip i is the rectangle moved by i * aLength along mainDir. Move works on a
                // copy, so SearchHelperPolygon stays at the start for every pass.
                Polygon nextMoved = Polygon.Move(SearchHelperPolygon, offset * i);
                List<Polygon> theNewPolys = ClipperWrapper.IntersectPolygons(aPolygon, nextMoved);
                // GetLargestPolygon returns null for an empty clip result, and the null check
                // skips that strip.
                Polygon biggestPoly = Polygon.GetLargestPolygon(theNewPolys);
                if (biggestPoly != null)
                    polys.Add(biggestPoly);
            }


            return polys;
        }

        /// <summary>
        /// Builds one half of aPolygon, split lengthwise along aHalfingDirection. It sweeps the
        /// vertices in order of their projection onto that direction and cuts a cross-section
        /// perpendicular to it at each vertex visited. The half is then formed by joining the
        /// cross-section midpoints with one end of each cross-section. left picks the end: true
        /// keeps the end with the smaller projection onto perpHalvingDir, false the larger.
        /// </summary>
        public static Polygon GetHalveOfPolygon(Polygon aPolygon, Vector2 aHalfingDirection, bool left)
        {
            Vector2 halvingDir = aHalfingDirection.Normalized();
            // perpHalvingDir is taken from the input vector rather than the normalized one, so it
            // has the input's length. That only scales the perpendicular projections below; it
            // does not change which of them is smaller.
            Vector2 perpHalvingDir = aHalfingDirection.PerpendicularLeft;

            Vector2[] polyPoints = aPolygon.Points;

            int maxIdx, minIdx;
            // minIdx and maxIdx are the vertices where the sweep starts and ends.
            FindMinMaxIdxAlongDirection(polyPoints, halvingDir, out minIdx, out maxIdx);

            List<LineSegment2> halveLines = new List<LineSegment2>();

            // Neighbors of the start vertex, with wrap-around: index Length maps to 0, and -1 maps
            // to Length - 1.
            int nextMinIdx = minIdx + 1;
            int prevMinIdx = minIdx - 1;
            if (nextMinIdx >= polyPoints.Length) nextMinIdx = 0;
            if (prevMinIdx < 0) prevMinIdx = polyPoints.Length - 1;
            Vector2 nextMinPoint = polyPoints[nextMinIdx];
            Vector2 prevMinPoint = polyPoints[prevMinIdx];
            float dotNextMin = Vector2.Dot(perpHalvingDir, nextMinPoint);
            float dotPrevMin = Vector2.Dot(perpHalvingDir, prevMinPoint);
            Vector2 radiusMinPoint = prevMinPoint;
            int radiusMinIdx = prevMinIdx;
            // The first segment runs from the start vertex to the neighbor with the smaller
            // perpendicular projection. When both projections are equal, the previous neighbor is
            // used.
            if (dotNextMin < dotPrevMin)
            {
                radiusMinPoint = nextMinPoint;
                radiusMinIdx = nextMinIdx;
            }

            halveLines.Add(new LineSegment2(polyPoints[minIdx], radiusMinPoint));

            int nextMaxIdx = maxIdx + 1;
            int prevMaxIdx = maxIdx - 1;
            if (nextMaxIdx >= polyPoints.Length) nextMaxIdx = 0;
            if (prevMaxIdx < 0) prevMaxIdx = polyPoints.Length - 1;
            Vector2 nextMaxPoint = polyPoints[nextMaxIdx];
            Vector2 prevMaxPoint = polyPoints[prevMaxIdx];
            float dotNextMax = Vector2.Dot(perpHalvingDir, nextMaxPoint);
            float dotPrevMax = Vector2.Dot(perpHalvingDir, prevMaxPoint);
            Vector2 radiusMaxPoint = prevMaxPoint;
            int radiusMaxIdx = prevMaxIdx;
            if (dotNextMax < dotPrevMax)
            {
                radiusMaxPoint = nextMaxPoint;
                radiusMaxIdx = nextMaxIdx;
            }
            // The far vertex's segment is built the same way but held back, so it is appended
            // after all cross-sections.
            LineSegment2 endPointLine = new LineSegment2(polyPoints[maxIdx], radiusMaxPoint);

            // Sweep: nextMinIdx walks forward and prevMinIdx walks backward from the start vertex.
            // Each pass takes whichever of the two candidates has the smaller projection along
            // halvingDir, like merging two sorted chains, and then advances only that side. The
            // loop runs Length - 1 times, visiting every vertex other than the start once.
            int i = 1;
            nextMinIdx = minIdx + 1;
            prevMinIdx = minIdx - 1;
            while (i < polyPoints.Length)
            {
                if (nextMinIdx >= polyPoints.Length) nextMinIdx = 0;
                if (prevMinIdx < 0) prevMinIdx = polyPoints.Length - 1;
                nextMinPoint = polyPoints[nextMinIdx];
                prevMinPoint = polyPoints[prevMinIdx];
                dotNextMin = Vector2.Dot(halvingDir, nextMinPoint);
                dotPrevMin = Vector2.Dot(halvingDir, prevMinPoint);
                Vector2 movingPoint = prevMinPoint;
                if (dotNextMin < dotPrevMin)
                    movingPoint = nextMinPoint;

                // Casts a line through the chosen vertex along perpHalvingDir. With two or more
                // hits, the segment from the first to the last hit in edge order becomes a
                // cross-section; a single hit or none adds nothing.
                List<Vector2> hitpoints = IntersetWithLine(aPolygon, movingPoint, movingPoint + perpHalvingDir);
                if (hitpoints.Count > 1)
                    halveLines.Add(new LineSegment2(hitpoints[0], hitpoints[hitpoints.Count - 1]));
                if (dotNextMin < dotPrevMin)
                    nextMinIdx++;
                else
                    prevMinIdx--;
                i++;
            }

            // halveLines now holds the start segment, the cross-sections in sweep order, and the
            // end segment.
            halveLines.Add(endPointLine);



            //determine side of polygon that we want to keep
            List<Vector2> beginSorter = new List<Vector2>();
            List<Vector2> endSorter = new List<Vector2>();
            // Each segment adds its midpoint to endSorter and its kept end to beginSorter. When
            // both ends have equal projections, End is kept in both branches.
            if (left)
            {
                foreach (LineSegment2 line in halveLines)
                {
                    float dotStart = Vector2.Dot(line.Start, perpHalvingDir);
                    float dotEnd = Vector2.Dot(line.End, perpHalvingDir);
                    if (dotStart < dotEnd)
                    {
                        beginSorter.Add(line.Start);
                        endSorter.Add(line.GetCenter());
                    }
                    else
                    {
                        beginSorter.Add(line.End);
                        endSorter.Add(line.GetCenter());
                    }
                }
            }
            else
            {
                foreach (LineSegment2 line in halveLines)
                {
                    float dotStart = Vector2.Dot(line.Start, perpHalvingDir);
                    float dotEnd = Vector2.Dot(line.End, perpHalvingDir);
                    if (dotStart > dotEnd)
                    {
                        beginSorter.Add(line.Start);
                        endSorter.Add(line.GetCenter());
                    }
                    else
                    {
                        beginSorter.Add(line.End);
                        endSorter.Add(line.GetCenter());
                    }
                }
            }

            // The result walks the midpoints forward and then the kept ends backward, which closes
            // a ring. Midpoints M0, M1, M2 with kept ends E0, E1, E2 give the vertices M0, M1, M2,
            // E2, E1, E0.
            List<Vector2> sortedPoints = new List<Vector2>();
            sortedPoints.AddRange(endSorter);
            beginSorter.Reverse();
            sortedPoints.AddRange(beginSorter);

            return new Polygon(sortedPoints.ToArray());
        }

        /// <summary>
        /// Makes one pass that projects each point onto mainDir. Strict comparisons keep the
        /// earliest index on ties, and an empty array leaves both indices at 0. mainDir is not
        /// normalized here; any nonzero length scales the projections without changing which
        /// indices are chosen.
        /// </summary>
        public static void FindMinMaxIdxAlongDirection(Vector2[] polyPoints, Vector2 mainDir, out int minIdx, out int maxIdx)
        {
            float minVal = float.MaxValue;
            float maxVal = float.MinValue;
            maxIdx = 0;
            minIdx = 0;
            for (int i = 0; i < polyPoints.Length; i++)
            {
                Vector2 temp = polyPoints[i];
                float dot = Vector2.Dot(mainDir, temp);
                if (dot < minVal)
                {
                    minVal = dot;
                    minIdx = i;
                }
                if (dot > maxVal)
                {
                    maxVal = dot;
                    maxIdx = i;
                }
            }
        }

        /// <summary>
        /// projects polyPoints along mainDir computing range of projected positions: [minVal, maxVal]
        /// </summary>
        public static void ProjectOntoLine(Vector2[] polyPoints, Vector2 mainDir, out float minVal, out float maxVal)
        {
            // An empty array leaves minVal at float.MaxValue and maxVal at float.MinValue, so
            // minVal is greater than maxVal. Unlike FindMinMaxIdxAlongDirection, this returns the
            // projected values themselves, and they scale with the length of mainDir.
            minVal = float.MaxValue;
            maxVal = float.MinValue;
            for (int i = 0; i < polyPoints.Length; i++)
            {
                Vector2 temp = polyPoints[i];
                float dot = Vector2.Dot(mainDir, temp);
                if (dot < minVal)
                {
                    minVal = dot;
                }
                if (dot > maxVal)
                {
                    maxVal = dot;
                }
            }
        }



        /// <summary>
        /// Picks the polygon with the largest unsigned area. Areas are never negative, so the first
        /// polygon always replaces the float.MinValue seed. Ties keep the earlier polygon, and an
        /// empty list returns null.
        /// </summary>
        public static Polygon GetLargestPolygon(List<Polygon> aPolygons)
        {
            float maxArea = float.MinValue;
            Polygon maxPolygon = null;
            foreach (Polygon poly in aPolygons)
            {
                float area = PolygonArea(poly);
                if (area > maxArea)
                {
                    maxArea = area;
                    maxPolygon = poly;
                }
            }
            return maxPolygon;
        }


        #region Conversion
        /// <summary>
        /// Interleaves the coordinates as x0, y0, x1, y1 and so on, so points (1,2),(3,4) give [1,
        /// 2, 3, 4]. j steps by two while i steps by one.
        /// </summary>
        public static float[] ToFloatArray(Polygon poly)
        {
            float[] theArray = new float[poly.Count * 2];
            for (int j = 0, i = 0; i < poly.Points.Length; i++, j += 2)
            {
                Vector2 pos = poly.Points[i];
                theArray[j] = pos.X;
                theArray[j + 1] = pos.Y;
            }
            return theArray;
        }

        /// <summary>
        /// Reverses ToFloatArray. Integer division means an odd-length array drops its last value,
        /// so five floats give two points. The new polygon owns the freshly built array.
        /// </summary>
        public static Polygon ToPolygon(float[] anInArray)
        {
            Vector2[] theArray = new Vector2[anInArray.Length / 2];
            for (int j = 0, i = 0; i < theArray.Length; i++, j += 2)
            {
                theArray[i] = new Vector2(
                    anInArray[j], anInArray[j + 1]);
            }
            return new Polygon(theArray);
        }
        #endregion
    }

    /// <summary>
    /// Mutable pair of points that GetHalveOfPolygon uses as a cross-section. Start and End are
    /// public fields, and neither is required to come before the other in any direction.
    /// </summary>
    public class LineSegment2
    {
        public Vector2 Start;
        public Vector2 End;

        public LineSegment2(Vector2 start, Vector2 end)
        {
            Start = start;
            End = end;
        }

        public Vector2 GetCenter()
        {
            // Midpoint of the segment: for (0,0) and (2,4) it is (1,2).
            return Start + (End - Start) * 0.5f;
        }

        public override string ToString()
        {
            string result = "";
            // Formats as [start,end], using Vector2's own ToString for each point.
            result += "[" + Start.ToString() + "," + End.ToString() + "]";

            return result;
        }
    }



    /// <summary>
    /// Double-precision counterpart of Polygon over Vector2d. It shares most of Polygon's
    /// operations and adds list constructors, in-place scaling, circumference, roundness and a
    /// segment-based intersection.
    /// </summary>
    public class PolygonD
    {
        public PolygonD() { }

        #region Constructors
        public PolygonD(List<double> xDoubles, List<double> yDoubles)
        {
            // The x list sets the point count. A shorter y list makes the indexing throw, and
            // extra y values are ignored.
            Points = new Vector2d[xDoubles.Count];
            for (int i = 0; i < Points.Length; ++i)
            {
                Points[i] = new Vector2d(xDoubles[i], yDoubles[i]);
            }
        }

        public PolygonD(List<int> xInts, List<int> yInts)
        {
            // The integers are widened to double. As in the double constructor, the x list sets
            // the count.
            Points = new Vector2d[xInts.Count];
            for (int i = 0; i < Points.Length; ++i)
            {
                Points[i] = new Vector2d(xInts[i], yInts[i]);
            }
        }

        public PolygonD(Vector2d[] aPoints)
        {
            // Keeps the caller's array, so Scale on this polygon also changes that array.
            Points = aPoints;
        }
        #endregion

        /// <summary>
        /// Scales every point in place, each axis by its own factor, about the origin.
        /// </summary>
        public void Scale(Vector2d aVector2d)
        {
            // Because the constructor keeps the caller's array, every other holder of that array
            // sees the scaled values.
            for (int i = 0; i < Points.Length; ++i)
                Points[i] = Points[i].Mult(aVector2d);
        }

        public Vector2d[] Points
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore]
        public int Count
        {
            get { return Points.Length; }
        }

        public static PolygonD Move(PolygonD aPolygon, Vector2d aVector2)
        {
            // Uses the same copy-then-shift approach as Polygon.Move, so the source PolygonD is
            // not changed.
            PolygonD moved = new PolygonD((Vector2d[])aPolygon.Points.Clone());
            for (int i = 0; i < moved.Points.Length; ++i)
            {
                moved.Points[i] = moved.Points[i] + aVector2;
            }
            return moved;
        }

        public static bool DoPolygonsIntersect(PolygonD polyA, PolygonD polyB)
        {
            // Uses the same count-based test as the single-precision version, through the PolygonD
            // overload of ClipperWrapper.IntersectPolygons.
            List<PolygonD> result = ClipperWrapper.IntersectPolygons(polyA, polyB);
            return result.Count > 0;
        }

        /// <summary>
        /// Does polygon A contain Polygon B
        /// </summary>
        public static bool DoesPolygonsContain(PolygonD polyA, PolygonD polyB)
        {
            // An empty B-minus-A difference means containment. The argument order matters, as in
            // Polygon.
            List<PolygonD> result = ClipperWrapper.DifferencePolygons(polyB, polyA);
            return result.Count == 0;
        }

        public static RectangleF GetBoundingBox(PolygonD aPolygon)
        {
            // The result is a single-precision RectangleF, so double coordinates lose precision
            // here.
            return PointHelper.GetMinSupport(aPolygon.Points);
        }

        public static double PolygonArea(PolygonD aPolygon)
        {
            Vector2d[] vertices = aPolygon.Points;
            // Same shoelace formula in double. Fewer than three vertices return 0.
            int elements = vertices.Length - 1;
            if (elements < 2) return 0.0;

            double sum = vertices[elements].X * vertices[0].Y - vertices[0].X * vertices[elements].Y;
            for (int i = 0; i < elements; i++)
                sum += vertices[i].X * vertices[i + 1].Y - vertices[i + 1].X * vertices[i].Y;

            return System.Math.Abs(sum * 0.5);
        }

        /// <summary>
        /// Perimeter: the closing edge from the last vertex to the first plus each consecutive
        /// edge. The unit square gives 1 + 1 + 1 + 1 = 4, and a single point gives 0. It needs at
        /// least one point: with none, elements is -1 and the indexing throws.
        /// </summary>
        public static double GetCircumference(PolygonD aPolygon)
        {
            Vector2d[] points = aPolygon.Points;
            int elements = points.Length - 1;
            double circum = (points[elements] - points[0]).Length;

            for (int i = 0; i < points.Length - 1; ++i)
            {
                circum += (points[i] - points[i + 1]).Length;
            }
            return circum;
        }

        public static Vector2d GetCentroid(PolygonD aPolygon)
        {
            return aPolygon.Points.GetCentroid();
        }

        public static bool IsPointInPolygon(PolygonD aPolygon, Vector2d aPoint)
        {
            Vector2d temp, p;
            bool inPolygon = false;

            Vector2d[] vertices = aPolygon.Points;
            int elements = vertices.Length;
            if (elements < 3) return inPolygon;

            Vector2d oldPoint = new Vector2d(
                 vertices[elements - 1].X, vertices[elements - 1].Y);
            for (int i = 0; i < elements; i++)
            {
                Vector2d newPoint = new Vector2d(vertices[i].X, vertices[i].Y);
                // temp is the left end of the edge and p the right end, so p.X - temp.X stays
                // positive in the comparison below.
                if (newPoint.X > oldPoint.X)
                {
                    temp = oldPoint;
                    p = newPoint;
                }
                else
                {
                    temp = newPoint;
                    p = oldPoint;
                }
                // This is the same crossing test as the single-precision version, in double
                // precision.
                if ((newPoint.X < aPoint.X) == (aPoint.X <= oldPoint.X)
                && (aPoint.Y - temp.Y) * (p.X - temp.X)
                 < (p.Y - temp.Y) * (aPoint.X - temp.X))
                {
                    inPolygon = !inPolygon;
                }
                oldPoint = newPoint;
            }
            return inPolygon;
        }

        /// <summary>
        /// Ratio of the polygon's area to that of a circle with the same perimeter, using radius =
        /// circumference / 2π and circle area = π r². A circle scores 1 and a simple polygon less.
        /// The unit square has perimeter 4, r = 2/π and circle area 4/π, so its roundness is π/4 ≈
        /// 0.785. A zero perimeter gives 0/0, which is NaN.
        /// </summary>
        public static double GetRoundness(PolygonD aPolygon)
        {
            double circum = GetCircumference(aPolygon);
            double area = PolygonArea(aPolygon);
            double radius = circum / (2 * System.Math.PI);
            double circle = System.Math.PI * radius * radius;

            return area / circle;
        }

        public static Vector3d[] GetClosed3dPath(PolygonD aPolygon, double aHeight)
        {
            Vector3d[] path = PointHelper.GetVector3s(aPolygon.Points, aHeight);
            // Closes the path by repeating the first point, so the result from GetVector3s must
            // not be empty.
            path = path.Concat(new[] { path[0] }).ToArray();
            return path;
        }

        /// <summary>
        /// Same edge walk as IntersectWithLine, but it passes startLine and aSecondPoint to
        /// LineHelper.SegmentIntersectsSegment instead. A NaN X counts as no hit, and exact
        /// duplicates are removed.
        /// </summary>
        public static List<Vector2d> IntersectWithSegment(PolygonD aPolygon, Vector2d startLine, Vector2d aSecondPoint)
        {
            List<Vector2d> result = new List<Vector2d>();
            for (int i = 0; i < aPolygon.Count; i++)
            {
                int nextPoint = i + 1;
                if (nextPoint >= aPolygon.Count) nextPoint = 0;

                Vector2d intersection = LineHelper.SegmentIntersectsSegment(startLine, aSecondPoint, aPolygon.Points[i], aPolygon.Points[nextPoint]);
                if (!double.IsNaN(intersection.X))
                    result.Add(intersection);
            }

            result = result.Distinct().ToList();
            return result;
        }

        /// <summary>
        /// Double version of Polygon.IntersetWithLine: each edge, including the closing one, goes
        /// to LineHelper.LineIntersectsSegment, and the hits stay in edge order after Distinct.
        /// </summary>
        public static List<Vector2d> IntersectWithLine(PolygonD aPolygon, Vector2d startLine, Vector2d aSecondPoint)
        {
            List<Vector2d> result = new List<Vector2d>();
            for (int i = 0; i < aPolygon.Count; i++)
            {
                int nextPoint = i + 1;
                if (nextPoint >= aPolygon.Count) nextPoint = 0;

                Vector2d intersection = LineHelper.LineIntersectsSegment(startLine, aSecondPoint, aPolygon.Points[i], aPolygon.Points[nextPoint]);
                if (!double.IsNaN(intersection.X))
                    result.Add(intersection);
            }

            result = result.Distinct().ToList();
            return result;
        }

        //http://www.mathopenref.com/constdivideregion.html https://discuss.dizzycoding.com/dividing-an-irregular-polygon-into-about-equal-pieces-in-c/
        public static List<PolygonD> GetPartPolygons(PolygonD aPolygon, Vector2d aMainDirection, double aLength)
        {
            // Same strip slicing as Polygon.GetPartPolygons in double precision. The 2.0f literals
            // widen exactly to double.
            List<PolygonD> polys = new List<PolygonD>();

            Vector2d mainDir = aMainDirection.Normalized();
            Vector2d perpMainDir = mainDir.PerpendicularLeft;

            Vector2d[] polyPoints = aPolygon.Points;

            //compute extent along mainDir
            int maxIdx, minIdx;
            FindMinMaxIdxAlongDirection(polyPoints, mainDir, out minIdx, out maxIdx);
            Vector2d minPoint = polyPoints[minIdx];
            Vector2d maxPoint = polyPoints[maxIdx];

            //project min and max idx onto mainDir
            double minDot = Vector2d.Dot(mainDir, minPoint);
            double maxDot = Vector2d.Dot(mainDir, maxPoint);
            Vector2d projectedMinPoint = mainDir * minDot;
            Vector2d projectedMaxPoint = mainDir * maxDot;

            //compute extent along perp mainDir
            int minIdxPerp, maxIdxPerp;
            FindMinMaxIdxAlongDirection(polyPoints, perpMainDir, out minIdxPerp, out maxIdxPerp);
            Vector2d radiusMinPoint = polyPoints[minIdxPerp];
            Vector2d radiusMaxPoint = polyPoints[maxIdxPerp];
            //project radius min max idx onto perpMainDir
            double radiusMinDot = Vector2d.Dot(perpMainDir, radiusMinPoint);
            double radiusMaxDot = Vector2d.Dot(perpMainDir, radiusMaxPoint);
            Vector2d projectedRadiusMin = perpMainDir * radiusMinDot;
            Vector2d projectedRadiusMax = perpMainDir * radiusMaxDot;

            Vector2d projectedRadiusMinExtented = perpMainDir * radiusMinDot * 2.0f;
            Vector2d projectedRadiusMaxExtented = perpMainDir * radiusMaxDot * 2.0f;

            Vector2d projDiff = (projectedRadiusMax - projectedRadiusMin);
            double diffRadiusLength = projDiff.Length;

            Vector2d diff = (projectedMaxPoint - projectedMinPoint);
            double diffLength = diff.Length;

            // An extent of 10 with aLength 2.5 gives 4 + 1 = 5 strips.
            int partsCount = (int)(diffLength / aLength) + 1;


            double pushFactor = diffRadiusLength * 2.0f;
            Vector2d headSearch = minPoint - perpMainDir * pushFactor;
            Vector2d followUpSearch = minPoint - perpMainDir * pushFactor + mainDir * aLength;
            Vector2d followUpSearch2 = minPoint + perpMainDir * pushFactor + mainDir * aLength;
            Vector2d endSearch = minPoint + perpMainDir * pushFactor;
            PolygonD SearchHelperPolygon = new PolygonD(new Vector2d[] { headSearch, followUpSearch, followUpSearch2, endSearch });
            Vector2d offset = mainDir * aLength;
            for (int i = 0; i < partsCount; i++)
            {
                PolygonD nextMoved = PolygonD.Move(SearchHelperPolygon, offset * i);
                List<PolygonD> theNewPolys = ClipperWrapper.IntersectPolygons(aPolygon, nextMoved);
                PolygonD biggestPoly = PolygonD.GetLargestPolygon(theNewPolys);
                if (biggestPoly != null)
                    polys.Add(biggestPoly);
            }


            return polys;
        }

        /// <summary>
        /// Double version of Polygon.GetHalveOfPolygon. It uses the same sweep, the same
        /// cross-sections and the same ring of midpoints and kept ends, with IntersectWithLine and
        /// LineSegment2D.
        /// </summary>
        public static PolygonD GetHalveOfPolygon(PolygonD aPolygon, Vector2d aHalfingDirection, bool left)
        {
            Vector2d halvingDir = aHalfingDirection.Normalized();
            Vector2d perpHalvingDir = aHalfingDirection.PerpendicularLeft;

            Vector2d[] polyPoints = aPolygon.Points;

            int maxIdx, minIdx;
            FindMinMaxIdxAlongDirection(polyPoints, halvingDir, out minIdx, out maxIdx);

            List<LineSegment2D> halveLines = new List<LineSegment2D>();

            int nextMinIdx = minIdx + 1;
            int prevMinIdx = minIdx - 1;
            if (nextMinIdx >= polyPoints.Length) nextMinIdx = 0;
            if (prevMinIdx < 0) prevMinIdx = polyPoints.Length - 1;
            Vector2d nextMinPoint = polyPoints[nextMinIdx];
            Vector2d prevMinPoint = polyPoints[prevMinIdx];
            double dotNextMin = Vector2d.Dot(perpHalvingDir, nextMinPoint);
            double dotPrevMin = Vector2d.Dot(perpHalvingDir, prevMinPoint);
            Vector2d radiusMinPoint = prevMinPoint;
            int radiusMinIdx = prevMinIdx;
            if (dotNextMin < dotPrevMin)
            {
                radiusMinPoint = nextMinPoint;
                radiusMinIdx = nextMinIdx;
            }

            halveLines.Add(new LineSegment2D(polyPoints[minIdx], radiusMinPoint));

            int nextMaxIdx = maxIdx + 1;
            int prevMaxIdx = maxIdx - 1;
            if (nextMaxIdx >= polyPoints.Length) nextMaxIdx = 0;
            if (prevMaxIdx < 0) prevMaxIdx = polyPoints.Length - 1;
            Vector2d nextMaxPoint = polyPoints[nextMaxIdx];
            Vector2d prevMaxPoint = polyPoints[prevMaxIdx];
            double dotNextMax = Vector2d.Dot(perpHalvingDir, nextMaxPoint);
            double dotPrevMax = Vector2d.Dot(perpHalvingDir, prevMaxPoint);
            Vector2d radiusMaxPoint = prevMaxPoint;
            int radiusMaxIdx = prevMaxIdx;
            if (dotNextMax < dotPrevMax)
            {
                radiusMaxPoint = nextMaxPoint;
                radiusMaxIdx = nextMaxIdx;
            }
            LineSegment2D endPointLine = new LineSegment2D(polyPoints[maxIdx], radiusMaxPoint);

            // Merge-style sweep over the remaining Length - 1 vertices by projection on
            // halvingDir. Each cast line adds a cross-section only when it hits the outline at
            // least twice.
            int i = 1;
            nextMinIdx = minIdx + 1;
            prevMinIdx = minIdx - 1;
            while (i < polyPoints.Length)
            {
                if (nextMinIdx >= polyPoints.Length) nextMinIdx = 0;
                if (prevMinIdx < 0) prevMinIdx = polyPoints.Length - 1;
                nextMinPoint = polyPoints[nextMinIdx];
                prevMinPoint = polyPoints[prevMinIdx];
                dotNextMin = Vector2d.Dot(halvingDir, nextMinPoint);
                dotPrevMin = Vector2d.Dot(halvingDir, prevMinPoint);
                Vector2d movingPoint = prevMinPoint;
                if (dotNextMin < dotPrevMin)
                    movingPoint = nextMinPoint;

                List<Vector2d> hitpoints = IntersectWithLine(aPolygon, movingPoint, movingPoint + perpHalvingDir);
                if (hitpoints.Count > 1)
                    halveLines.Add(new LineSegment2D(hitpoints[0], hitpoints[hitpoints.Count - 1]));
                if (dotNextMin < dotPrevMin)
                    nextMinIdx++;
                else
                    prevMinIdx--;
                i++;
            }

            halveLines.Add(endPointLine);



            //determine side of polygon that we want to keep
            List<Vector2d> beginSorter = new List<Vector2d>();
            List<Vector2d> endSorter = new List<Vector2d>();
            // left keeps the end with the smaller projection onto perpHalvingDir. Equal
            // projections take End in both branches.
            if (left)
            {
                foreach (LineSegment2D line in halveLines)
                {
                    double dotStart = Vector2d.Dot(line.Start, perpHalvingDir);
                    double dotEnd = Vector2d.Dot(line.End, perpHalvingDir);
                    if (dotStart < dotEnd)
                    {
                        beginSorter.Add(line.Start);
                        endSorter.Add(line.GetCenter());
                    }
                    else
                    {
                        beginSorter.Add(line.End);
                        endSorter.Add(line.GetCenter());
                    }
                }
            }
            else
            {
                foreach (LineSegment2D line in halveLines)
                {
                    double dotStart = Vector2d.Dot(line.Start, perpHalvingDir);
                    double dotEnd = Vector2d.Dot(line.End, perpHalvingDir);
                    if (dotStart > dotEnd)
                    {
                        beginSorter.Add(line.Start);
                        endSorter.Add(line.GetCenter());
                    }
                    else
                    {
                        beginSorter.Add(line.End);
                        endSorter.Add(line.GetCenter());
                    }
                }
            }

            // Midpoints run forward, then the kept ends run in reverse, closing the half into a
            // ring.
            List<Vector2d> sortedPoints = new List<Vector2d>();
            sortedPoints.AddRange(endSorter);
            beginSorter.Reverse();
            sortedPoints.AddRange(beginSorter);

            return new PolygonD(sortedPoints.ToArray());
        }

        /// <summary>
        /// Private here, unlike the public float version. Ties keep the first index, and an empty
        /// array yields 0 for both indices.
        /// </summary>
        private static void FindMinMaxIdxAlongDirection(Vector2d[] polyPoints, Vector2d mainDir, out int minIdx, out int maxIdx)
        {
            double minVal = float.MaxValue;
            double maxVal = float.MinValue;
            maxIdx = 0;
            minIdx = 0;
            for (int i = 0; i < polyPoints.Length; i++)
            {
                Vector2d temp = polyPoints[i];
                double dot = Vector2d.Dot(mainDir, temp);
                if (dot < minVal)
                {
                    minVal = dot;
                    minIdx = i;
                }
                if (dot > maxVal)
                {
                    maxVal = dot;
                    maxIdx = i;
                }
            }
        }



        /// <summary>
        /// The largest unsigned area wins. Ties keep the first polygon, and an empty list returns
        /// null.
        /// </summary>
        public static PolygonD GetLargestPolygon(List<PolygonD> aPolygons)
        {
            double maxArea = double.MinValue;
            PolygonD maxPolygon = null;
            foreach (PolygonD poly in aPolygons)
            {
                double area = PolygonArea(poly);
                if (area > maxArea)
                {
                    maxArea = area;
                    maxPolygon = poly;
                }
            }
            return maxPolygon;
        }
    }
}
