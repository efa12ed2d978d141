/*
 * Draws a straight segment stored as a start point, an end point and their difference. Draw
 * applies the overlay transform and strokes from ZeroF to that difference, with the base location
 * set to the start point.
 */
using System.Drawing;
using OpenTK;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;

using EvlaLin.OpenTkHelpers;

namespace RapidGui.Overlays {
    public class OverlayLine : OverlayBase {
        private Vector2 _endPoint;
        private PointF _relVector;
        private Vector2 _startPoint;

        public Vector2 EndPoint {
            get { return _endPoint; }
        }

        public Vector2 StartPoint {
            get { return _startPoint; }
        }

        /// <summary>
        /// Moves both ends to the same X, which makes the segment vertical; for example, start
        /// (2,3) and end (4,9) with ChangeX(5) give (5,3) to (5,9) and a relative vector of (0,6).
        /// ChangeY does the same for Y.
        /// </summary>
        public void ChangeX(float X) {
            _startPoint.X = X;
            _endPoint.X = X;

            Location = _startPoint.ToPointF();
            // The relative vector is recomputed so Draw uses the new length.
            _relVector = (_endPoint - _startPoint).ToPointF();
        }

        public void ChangeY(float Y) {
            _startPoint.Y = Y;
            _endPoint.Y = Y;
            Location = _startPoint.ToPointF();
            _relVector = (_endPoint - _startPoint).ToPointF();
        }

        public OverlayLine(PointF aStartPoint, PointF anEndPoint) : base(aStartPoint) {
            this._startPoint = aStartPoint.ToVector2();
            this._endPoint = anEndPoint.ToVector2();
            this._relVector = (_endPoint - _startPoint).ToPointF();
        }

        public override void Draw(Graphics aGraphics, TransFormation2D aTransFormation2D) {
            if (!_hide) {
                aGraphics.MultiplyTransform(Transform.TheMatrix);
                aGraphics.DrawLine(thePen, ZeroF, _relVector);
            }
        }

        public override string ToString() {
            string text = "";
            text += "Location: [" + location.X.ToString("F2") + "," + location.Y.ToString("F2") + "]";
            text += " to [" + _endPoint.X.ToString("F2") + "," + _endPoint.Y.ToString("F2") + "]";
            return text;
        }
    }
}
