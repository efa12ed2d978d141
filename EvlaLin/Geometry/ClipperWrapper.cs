using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using EvlaLin.OpenTkHelpers;
using OpenTK;

namespace EvlaLin.Geometry
{
    /// <summary>
    /// Boolean operations on polygons, done by the Clipper2 library on double paths. Each outline of
    /// the result (a hole too) comes back as one polygon; an empty list means nothing is left.
    /// </summary>
    public static class ClipperWrapper
    {
        /// <summary>
        /// Decimal places the clipper keeps of each coordinate.
        /// </summary>
        private const int Precision = 6;

        public static List<Polygon> IntersectPolygons(Polygon a, Polygon b)
        {
            return ToPolygons(Clipper.Intersect(ToPaths(a), ToPaths(b), FillRule.NonZero, Precision));
        }

        public static List<Polygon> DifferencePolygons(Polygon a, Polygon b)
        {
            return ToPolygons(Clipper.Difference(ToPaths(a), ToPaths(b), FillRule.NonZero, Precision));
        }

        public static List<PolygonD> IntersectPolygons(PolygonD a, PolygonD b)
        {
            return Clipper.Intersect(ToPaths(a.Points), ToPaths(b.Points), FillRule.NonZero, Precision).Select(ToPolygonD).ToList();
        }

        public static List<PolygonD> DifferencePolygons(PolygonD a, PolygonD b)
        {
            return Clipper.Difference(ToPaths(a.Points), ToPaths(b.Points), FillRule.NonZero, Precision).Select(ToPolygonD).ToList();
        }

        private static PathsD ToPaths(IEnumerable<Vector2d> somePoints)
        {
            return new PathsD { new PathD(somePoints.Select(p => new PointD(p.X, p.Y))) };
        }

        private static PathsD ToPaths(Polygon aPolygon)
        {
            return ToPaths(aPolygon.Points.Select(p => p.ToVector2d()));
        }

        private static PolygonD ToPolygonD(PathD aPath)
        {
            return new PolygonD(aPath.Select(p => new Vector2d(p.x, p.y)).ToArray());
        }

        private static List<Polygon> ToPolygons(PathsD somePaths)
        {
            return somePaths.Select(path => new Polygon(path.Select(p => new Vector2((float)p.x, (float)p.y)).ToArray())).ToList();
        }
    }
}
