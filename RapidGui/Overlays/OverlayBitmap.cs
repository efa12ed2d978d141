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
            if (_hide) return;
            // Appends the overlay's transform, so the destination rectangle is in overlay-local
            // coordinates starting at the origin. (A rectangle, not destination points: Mono's
            // GDI+ draws points-placed images without the world transform.)
            aGraphics.MultiplyTransform(Transform.TheMatrix);
            // Source rectangle shifted by half a pixel so that pixel centres map to integer
            // coordinates.
            aGraphics.DrawImage(_theBitmap, new Rectangle(Point.Empty, _theBitmap.Size), -0.5f, -0.5f, _theBitmap.Width, _theBitmap.Height,
                GraphicsUnit.Pixel, _theImageAttributes.ImageAttrib);
        }
    }
}
