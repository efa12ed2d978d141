/*
 * Draws an open polyline whose points are stored relative to the first one. The first point is the
 * overlay location, so the overlay transform puts the shape back in place.
 */
using System.Drawing;
using OpenTK;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;
using EvlaLin.OpenTkHelpers;

namespace RapidGui.Overlays {
    public class OverlayLines : OverlayBase {
        private PointF[] _points;

        /// <summary>
        /// At least one point is needed, since aPoints[0] is read for the base location before the
        /// copy; for example, (10,10) and (12,15) are stored as (0,0) and (2,5).
        /// </summary>
        public OverlayLines(PointF[] aPoints) : base(aPoints[0]) {
            // point0 relative to 0
            Vector2 pnt0 = aPoints[0].ToVector2();
            _points = new PointF[aPoints.Length];
            for (int i = 0; i < aPoints.Length; i++) {
                _points[i] = (aPoints[i].ToVector2() - pnt0).ToPointF();
            }
        }

        public OverlayLines(Vector2d[] aPoints)
            : base(aPoints[0].ToPointF()) {
            // point0 relative to 0
            var pnt0 = aPoints[0];
            _points = new PointF[aPoints.Length];
            for (int i = 0; i < aPoints.Length; i++) {
                // Differences are taken in Vector2d before conversion to PointF.
                _points[i] = (aPoints[i]- pnt0).ToPointF();
            }
        }

        public override void Draw(Graphics aGraphics, TransFormation2D aTransFormation2D) {
            if (_hide) return;
            aGraphics.MultiplyTransform(Transform.TheMatrix);
            // DrawLines needs two or more points, so a single-point polyline draws nothing.
            if (_points.Length > 1) aGraphics.DrawLines(thePen, _points);
        }

        public override string ToString() {
            string text = "";
            text += "Location: [" + location.X.ToString("F2") + "," + location.Y.ToString("F2") + "]";
            text += " with " + _points.Length.ToString() + " points";
            return text;
        }
    }
}
