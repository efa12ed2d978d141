/*
 * Draws a rectangle outline with an optional fill. The rectangle's position becomes the overlay
 * location, and Draw uses only its size, drawn from the local origin after the overlay transform
 * is applied.
 */
using System;
using System.Drawing;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;
using EvlaLin.MathAndStats;

namespace RapidGui.Overlays {
    public class OverlayRectangle : OverlayBase {
        protected RectangleF _theRectangle;
        protected Brush _fillBrush;

        public OverlayRectangle(RectangleF aRectangle) : base(aRectangle.Location) {
            _theRectangle = aRectangle;
        }

        public OverlayRectangle(Rectangle aRectangle) : base(aRectangle.Location) {
            _theRectangle = aRectangle;
        }

        public RectangleF TheRectangle {
            get { return _theRectangle; }
            set { _theRectangle = value; }
        }

        public SizeF TheRectangleSize {
            get { return _theRectangle.Size; }
            // Because _theRectangle is a field, assigning Size changes the stored rectangle in
            // place.
            set { _theRectangle.Size = value; }
        }

        /// <summary>
        /// Normalizes two corner points into a top-left location and a non-negative size; for
        /// example, A (8,2) and B (3,6) give location (3,2) and size 5 by 4.
        /// </summary>
        public void UpdateFromTwoPoints(Vector2I aPointA, Vector2I aPointB) {
            int xMin = Math.Min(aPointA.X, aPointB.X);
            int yMin = Math.Min(aPointA.Y, aPointB.Y);
            int xMax = Math.Max(aPointA.X, aPointB.X);
            int yMax = Math.Max(aPointA.Y, aPointB.Y);
            Location = new PointF(xMin, yMin);
            TheRectangleSize = new SizeF(xMax - xMin, yMax - yMin);
        }

        public Brush FillBrush {
            get { return _fillBrush; }
            set { _fillBrush = value; }
        }


        public override void Draw(Graphics aGraphics, TransFormation2D aTransFormation2D) {
            if (!_hide) {
                aGraphics.MultiplyTransform(Transform.TheMatrix);
                var drawingRec = new RectangleF(new PointF(0, 0), _theRectangle.Size);
                aGraphics.DrawRectangle(thePen, drawingRec.X, drawingRec.Y, drawingRec.Width, drawingRec.Height);
                // The fill is painted after the outline, so it covers the inner part of the
                // stroke.
                if (_fillBrush != null) aGraphics.FillRectangle(_fillBrush, drawingRec.X, drawingRec.Y, drawingRec.Width, drawingRec.Height);
            }
        }
    }
}
