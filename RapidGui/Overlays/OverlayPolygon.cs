/*
 * Draws a polyline or polygon overlay, stored as a GraphicsPath of line segments between
 * consecutive points. The first point serves as the location. Draw applies the overlay's own
 * transform matrix before outlining and optionally filling. The static FromPolygon factories
 * convert vector arrays and repeat the first point at the end to close the shape, unless told not
 * to.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;
using EvlaLin.Geometry;
using EvlaLin.ImageProcessing;
using EvlaLin.OpenTkHelpers;
using OpenTK;

namespace RapidGui.Overlays
{
    public class OverlayPolygon : OverlayBase
    {
        /// <summary>
        /// The first point is read before the setter's empty check, so an empty array throws here.
        /// </summary>
        public OverlayPolygon(PointF[] aPathPoints) : base(aPathPoints[0])
        {
            PathPoints = aPathPoints;
        }
        
        [XmlArrayItem]
        [XmlArrayItem("pathPointArray", typeof(PointF))]
        public PointF[] PathPoints
        {
            // The getter reads the points back from the path. A one-point array adds no segment,
            // so the path then reports no points.
            get => thePath.PathPoints;
            // Setting the points replaces the path's segments, and an empty array changes nothing.
            set
            {
                PointF[] pathPoints = value;
                if (pathPoints.Length == 0) return;
                thePath.Reset();
                location = pathPoints[0];
                PointF lastPoint = pathPoints[0];
                for (int ix = 1; ix < pathPoints.Length; ix++)
                {
                    PointF currentPoint = pathPoints[ix];
                    thePath.AddLine(lastPoint, currentPoint);
                    lastPoint = currentPoint;
                }
            }
        }

        public override PointF Location
        {
            get
            {
                // The getter resyncs the field from the path's first point on every read, so a
                // value given to the setter is returned only while the path is empty. Unlike the
                // base setter, this one leaves Transform.Offset unchanged.
                if (thePath.PathPoints.Length > 0) { location = thePath.PathPoints[0]; }
                return base.Location;
            }
            set
            {
                location = value;
            }
        }

        [XmlIgnore]
        public Brush FillBrush
        {
            get => _fillBrush;
            set => _fillBrush = value;
        }

        public override void Draw(Graphics aGraphics, TransFormation2D aTransFormation2D)
        {
            if (_hide) return;
            // Multiplies the passed Graphics' transform by this overlay's matrix and leaves it
            // that way after returning.
            aGraphics.MultiplyTransform(Transform.TheMatrix);
            aGraphics.DrawPath(thePen, thePath);
            // The fill is painted after the outline, on top of it.
            if (_fillBrush != null)
                aGraphics.FillPath(_fillBrush, thePath);
        }

        private Brush _fillBrush;
        public object Tag;

        private GraphicsPath thePath = new GraphicsPath();

        public RectangleF GetBoudingBox()
        {
            // Bounds in path coordinates, without this overlay's transform.
            return thePath.GetBounds();
        }

        public static OverlayPolygon FromPolygon(PolygonD aPolygon)
        {
            return FromPolygon(aPolygon.Points);
        }

        public static OverlayPolygon FromPolygon(Vector2d[] aPolygon)
        {
            return FromPolygon(aPolygon, false);
        }


        /// <summary>
        /// Example: points A, B, C become A, B, C, A, giving three segments that close the
        /// triangle. With dontClose they stay A, B, C, giving two segments.
        /// </summary>
        public static OverlayPolygon FromPolygon(Vector2d[] aPolygon, bool dontClose)
        {
            List<PointF> c = new List<PointF>();
            foreach (Vector2d p in aPolygon)
            {
                c.Add(p.ToPointF());
            }
            if (!dontClose)
            {
                c.Add(aPolygon[0].ToPointF()); // Close the polygon - not really needed, however ..
            }
            return new OverlayPolygon(c.ToArray());
        }

        public static OverlayPolygon FromPolygon(Vector2[] aPolygon, bool dontClose = false)
        {
            List<PointF> c = new List<PointF>();
            foreach (Vector2 p in aPolygon)
            {
                c.Add(p.ToPointF());
            }
            if (!dontClose)
            {
                c.Add(aPolygon[0].ToPointF()); // Close the polygon - not really needed, however ..
            }
            return new OverlayPolygon(c.ToArray());
        }

    }
}
