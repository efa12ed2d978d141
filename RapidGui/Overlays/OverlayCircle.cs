/*
 * Draws a circle outline, with an optional fill, centred on the local origin of the overlay
 * transform that Draw applies to the graphics. The stored ellipse rectangle is rebuilt from the
 * radius by the Radius and FixedSize setters. In fixed-size mode, Draw recomputes it on every call
 * from the radius passed through InvScaleDistance.
 */
using System.Drawing;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;

namespace RapidGui.Overlays {
    public class OverlayCircle : OverlayBase {
        private RectangleF _ellipseRec;
        private Brush _fillBrush;
        private bool _fixedSize;
        private float _radius;

        public OverlayCircle(PointF aLocation, float aRadius) : base(aLocation) {
            this._radius = aRadius;
            // The rectangle is centred on the local origin, so a radius of 5 gives the rectangle
            // (-5, -5, 10, 10).
            this._ellipseRec = new RectangleF(-_radius, -_radius, _radius * 2, _radius * 2);
        }

        public Brush FillBrush {
            get { return _fillBrush; }
            set { _fillBrush = value; }
        }

        public bool FixedSize {
            get { return _fixedSize; }
            set { _fixedSize = value;
                // Rebuilt from the current radius, as a Radius change does.
                _ellipseRec = new RectangleF(-_radius, -_radius, _radius * 2, _radius * 2);
            }
        }

        public float Radius {
            get { return _radius; }
            set { _radius = value; _ellipseRec = new RectangleF(-_radius, -_radius, _radius * 2, _radius * 2); }
        }

        public override void Draw(Graphics aGraphics, TransFormation2D aTransFormation2D) {
            if (_hide) return;
            aGraphics.MultiplyTransform(Transform.TheMatrix);
            if (_fixedSize) {
                var scaledRadius = (float)aTransFormation2D.InvScaleDistance(_radius);
                // This overwrites the stored rectangle, so after a fixed-size draw it holds the
                // scaled size until Radius or FixedSize rebuilds it.
                _ellipseRec = new RectangleF(-scaledRadius, -scaledRadius, scaledRadius * 2, scaledRadius * 2);
                aGraphics.DrawEllipse(thePen, _ellipseRec);
                // The fill is painted after the outline, so it covers the inner part of the
                // stroke.
                if (_fillBrush != null) aGraphics.FillEllipse(_fillBrush, _ellipseRec);
            } else {
                aGraphics.DrawEllipse(thePen, _ellipseRec);
                if (_fillBrush != null) aGraphics.FillEllipse(_fillBrush, _ellipseRec);
            }
        }

        public override string ToString() {
            string text = "";
            text += "Location: [" + location.X.ToString("F2") + "," + location.Y.ToString("F2") + "]";
            text += " radius: " + _radius.ToString();
            return text;
        }
    }
}
