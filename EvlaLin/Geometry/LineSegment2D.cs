using OpenTK;

namespace EvlaLin.Geometry
{
    /// <summary>
    /// The Vector2d twin of LineSegment2: a plain pair of end points, kept in the order given.
    /// </summary>
    public class LineSegment2D
    {
        public Vector2d Start;
        public Vector2d End;

        public LineSegment2D(Vector2d start, Vector2d end)
        {
            Start = start;
            End = end;
        }

        public Vector2d GetCenter()
        {
            return Start + (End - Start) * 0.5;
        }
    }
}
