/*
 * Checks float and double polygons, clipping through ClipperWrapper, splitting into strips,
 * intersections with lines and segments, rasterizing points in each mode, and the OpenTK helper
 * extensions. The inputs are axis-aligned squares and a few hand-placed points, so each expected
 * value can be worked out by hand.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EvlaLin.Geometry;
using EvlaLin.OpenTkHelpers;
using EvlaLin.PointCloud;
using OpenTK;
using Xunit;

public class GeometryTests
{
    static Polygon Square(float x, float y, float size) =>
        new Polygon(new[] { new Vector2(x, y), new Vector2(x + size, y), new Vector2(x + size, y + size), new Vector2(x, y + size) });

    /// <summary>
    /// ToD converts each corner to double so the PolygonD methods get the same shape.
    /// </summary>
    static PolygonD ToD(Polygon p) => new PolygonD(p.Points.Select(v => v.ToVector2d()).ToArray());

    [Fact]
    public void TwoOverlappingSquares()
    {
        // a spans (0, 0) to (10, 10) and b spans (5, 5) to (15, 15); their overlap is the 5 x 5
        // square, area 25, so a minus b leaves 100 - 25 = 75.
        Polygon a = Square(0, 0, 10), b = Square(5, 5, 10);
        Assert.Equal(100f, Polygon.PolygonArea(a));
        Assert.Equal(new Vector2(5, 5), Polygon.GetCentroid(a));
        Assert.Equal(new RectangleF(0, 0, 10, 10), Polygon.GetBoundingBox(a));
        Assert.True(Polygon.IsPointInPolygon(a, new Vector2(2, 2)));
        Assert.False(Polygon.IsPointInPolygon(a, new Vector2(12, 2)));
        Assert.True(Polygon.DoPolygonsIntersect(a, b));
        Assert.False(Polygon.DoPolygonsIntersect(a, Square(20, 0, 1)));
        // b overlaps a but reaches past it, so it is not contained, while the 3 x 3 square at (2,
        // 2) lies wholly inside.
        Assert.False(Polygon.DoesPolygonsContain(a, b));
        Assert.True(Polygon.DoesPolygonsContain(a, Square(2, 2, 3)));
        Assert.Equal(25f, Polygon.PolygonArea(ClipperWrapper.IntersectPolygons(a, b).Single()), 3);
        // The double twin, through its own clipper path.
        Assert.Equal(75.0, PolygonD.PolygonArea(ClipperWrapper.DifferencePolygons(ToD(a), ToD(b)).Single()), 6);
        Assert.True(PolygonD.DoesPolygonsContain(ToD(a), ToD(Square(2, 2, 3))));
        // The circumference is four sides of 10, which is 40.
        Assert.Equal(40.0, PolygonD.GetCircumference(ToD(a)));
    }

    [Fact]
    public void PartitionPiecesAddUpToTheWhole()
    {
        // A direction that is not of length 1 once lost the strips' width across it.
        Polygon square = Square(0, 0, 10);
        // Strips 3 wide across the 10-unit width give ceil(10 / 3) = 4 pieces, and their areas
        // must still sum to the whole 100.
        List<Polygon> parts = Polygon.GetPartPolygons(square, new Vector2(0.5f, 0), 3);
        Assert.Equal(4, parts.Count);
        Assert.Equal(100f, parts.Sum(p => Polygon.PolygonArea(p)), 2);
        List<PolygonD> partsD = PolygonD.GetPartPolygons(ToD(square), new Vector2d(0, 4), 5);
        Assert.Equal(100.0, partsD.Sum(p => PolygonD.PolygonArea(p)), 6);
    }

    [Fact]
    public void LineThroughPolygon()
    {
        // The line through (-5, 5) and (-4, 5) is y = 5; it crosses the right edge at x = 10 and
        // the left edge at x = 0, in the order asserted.
        List<Vector2> hits = Polygon.IntersetWithLine(Square(0, 0, 10), new Vector2(-5, 5), new Vector2(-4, 5));
        Assert.Equal(new[] { new Vector2(10, 5), new Vector2(0, 5) }, hits);
        PolygonD d = ToD(Square(0, 0, 10));
        // The segment form only keeps hits between its two points; a line parallel to an edge
        // hits the other two edges.
        Assert.Equal(new[] { new Vector2d(10, 5) }, PolygonD.IntersectWithSegment(d, new Vector2d(5, 5), new Vector2d(15, 5)));
        Assert.Equal(2, PolygonD.IntersectWithLine(d, new Vector2d(5, 5), new Vector2d(15, 5)).Count);
        Assert.Empty(PolygonD.IntersectWithLine(d, new Vector2d(0, 20), new Vector2d(1, 20)));
    }

    [Fact]
    public void RasterOfAFewPointsInEachMode()
    {
        // x picks the column, z the row and y is the value; (9,1,1) lies outside and is dropped.
        var points = new[] { new Vector3(0.5f, 2, 0.5f), new Vector3(0.7f, 4, 0.2f), new Vector3(2.5f, 1, 3.5f), new Vector3(9, 1, 1) };
        Rasterizer Raster(Rasterizer.RasterTypes aType)
        {
            // Four cells over the range 0 to 4 in each direction make each cell 1 wide.
            var r = new Rasterizer(aType, Vector2d.Zero, new Vector2d(4, 4), 4, 4);
            r.AddPoints(points);
            return r;
        }
        Rasterizer sum = Raster(Rasterizer.RasterTypes.Sum);
        Assert.Equal(6f, sum.Raster[0, 0]);
        Assert.Equal(7f, sum.Raster.Sum());
        Assert.Equal(2f, Raster(Rasterizer.RasterTypes.Count).Count[0, 0]);
        Assert.Equal(3f, Raster(Rasterizer.RasterTypes.Average).Average[0, 0]);
        Rasterizer minMax = Raster(Rasterizer.RasterTypes.MinMax);
        Assert.Equal(2f, minMax.Min[0, 0]);
        Assert.Equal(4f, minMax.Max[0, 0]);
        Assert.Equal(new Size(4, 4), sum.GetBitmap().Size);

        // A transformation moves each point before it is binned.
        var moved = new Rasterizer(Rasterizer.RasterTypes.Sum, Vector2d.Zero, new Vector2d(4, 4), new Vector2d(1, 1))
        { Transformation = Matrix4d.CreateTranslation(2, 0, 0) };
        moved.AddPoint(new Vector3d(0.5, 5, 0.5));
        // Moved by x + 2, the point (0.5, 5, 0.5) lands at x 2.5, so its value 5 goes into cell
        // [2, 0].
        Assert.Equal(5f, moved.Raster[2, 0]);
        Assert.Equal(new Point(3, 1), moved.CoordinatesToIndex(new Vector2d(3.5, 1.5)));
        // IndexToCoordinates gives the cell's lower corner, (3, 1), not the point (3.5, 1.5) that
        // was looked up.
        Assert.Equal(new Vector2d(3, 1), moved.IndexToCoordinates(new Point(3, 1)));
        Assert.False(moved.IsPointInRaster(new Vector2d(4.5, 1)));
    }

    [Fact]
    public void APointJustBeforeTheTopLeftIsDropped()
    {
        var r = new Rasterizer(Rasterizer.RasterTypes.Sum, Vector2d.Zero, new Vector2d(4, 4), 4, 4);
        r.AddPoint(new Vector3(-0.5f, 3, 0.5f));
        // A cast to int alone would put -0.5 into index 0, so these points check that anything
        // left of or above the origin is dropped.
        r.AddPoint(new Vector3(0.5f, 3, -0.5f));
        Assert.Equal(0f, r.Raster.Sum());
    }

    [Fact]
    public void HelpersConvertAndTransform()
    {
        Assert.Equal(new PointF(1.5f, 2), new Vector2(1.5f, 2).ToPointF());
        // Constrain clamps x from 12 to 10 and y from -3 to 0.
        Assert.Equal(new Vector2(10, 0), new Vector2(12, -3).Constrain(new RectangleF(0, 0, 10, 5)));
        Assert.Equal(new Vector2(4, 6), OpenTkHelper.Transform(OpenTkHelper.CreateTranslation(3, 4), new Vector2(1, 2)));
        // The nearest point on the infinite line through (0, 0) and (2, 0) is (3, 0), beyond the
        // second point, so the result is not clipped to the segment.
        Assert.Equal(new Vector2(3, 0), OpenTkHelper.FindNearestPointOnLine(Vector2.Zero, new Vector2(2, 0), new Vector2(3, 5)));
        PolygonD p = ToD(Square(1, 1, 1));
        p.Scale(new Vector2d(2, 3));
        // Corner (2, 2) scaled by (2, 3) becomes (4, 6).
        Assert.Equal(new Vector2d(4, 6), p.Points[2]);
        // The closed path repeats the first corner, (1, 1), as its fifth point, with z set to 7.
        Assert.Equal(new Vector3(1, 1, 7), Polygon.GetClosed3dPath(Square(1, 1, 1), 7)[4]);
        // Apply turns by the inverse: a quarter turn about Z takes x to -y.
        Vector3 turned = Quaternion.FromAxisAngle(Vector3.UnitZ, MathHelper.PiOver2).Apply(Vector3.UnitX);
        Assert.Equal(0f, turned.X, 5);
        Assert.Equal(-1f, turned.Y, 5);
    }
}
