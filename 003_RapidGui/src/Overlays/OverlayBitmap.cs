using System.Drawing;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;

namespace RapidGui.Overlays {
    /// <summary>
    /// Bitmap overlay drawn with its top-left at the overlay location, one image pixel per world
    /// unit before the overlay transform.
    /// </summary>
    public class OverlayBitmap : OverlayBase {
        protected Bitmap _theBitmap;
        protected RapidImageAttributes _theImageAttributes = new RapidImageAttributes();

        public OverlayBitmap(PointF aLocation, Bitmap aBitmap) : base(aLocation) {
            this._theBitmap = aBitmap;
        }

        public Bitmap TheBitmap {
            get { return _theBitmap; }
            set { _theBitmap = value; }
        }

        public float Alpha {
            get { return _theImageAttributes.Alpha; }
            set { _theImageAttributes.Alpha = value; }
        }

        public override void Draw(Graphics aGraphics, TransFormation2D aTransFormation2D) {
            var _imageSize = (SizeF)_theBitmap.Size;
            PointF p0 = new PointF(0f, 0f);
            PointF p1 = new PointF(_imageSize.Width, 0f);
            PointF p2 = new PointF(0f, _imageSize.Height);
            PointF[] pnts = new PointF[3] { p0, p1, p2 };

            // Appends the overlay's transform, so the three destination points are in
            // overlay-local coordinates starting at the origin.
            aGraphics.MultiplyTransform(Transform.TheMatrix);
            // Source rectangle shifted by half a pixel so that pixel centres map to integer
            // coordinates.
            aGraphics.DrawImage(_theBitmap, pnts, new RectangleF(new PointF(-0.5f, -0.5f), _theBitmap.Size),
                GraphicsUnit.Pixel, _theImageAttributes.ImageAttrib);
        }
    }
}
