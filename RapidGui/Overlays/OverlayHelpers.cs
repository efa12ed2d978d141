/*
 * Turns blob results into overlay lists. Each blob gets a rectangle on its bounding box and a
 * fixed-size label of its pixel count, at font size 12, on the box's top-left corner. A Blob with
 * a usable centroid also gets a fixed-size centroid circle of radius 1. The collection overloads
 * concatenate the per-blob lists in input order.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ImageProcessing.Blobs;
using EvlaLin.Interfaces;
using EvlaLin.OpenTkHelpers;

namespace RapidGui.Overlays {
    public class OverlayHelpers {
        private static Color _colorCentroid = Color.Green;
        /// <summary>
        /// One pen is shared by every centroid circle these methods create.
        /// </summary>
        private static Pen _penCentroid = new Pen(_colorCentroid, 1f);
        private static Brush _fillBrushCentroid = new SolidBrush(_colorCentroid);

        public static List<IOverlay> GetOverlays(IEnumerable<BlobBase> aBlobBases) {
            List<IOverlay> overLays = new List<IOverlay>();
            // Each element is typed BlobBase, so the BlobBase overload is chosen and no centroid
            // circles are added, even for Blob instances; a List<Blob> goes to the last overload
            // instead.
            foreach (var blobBase in aBlobBases)
                overLays.AddRange(GetOverlays(blobBase));
            return overLays;
        }

        public static List<IOverlay> GetOverlays(BlobBase aBlobBase) {
            var overLays = new List<IOverlay>();
            if (aBlobBase != null) {
                var ovrRec = new OverlayRectangle(aBlobBase.BoundingBox);
                overLays.Add(ovrRec);
                var ovrTxt = new OverlayText(aBlobBase.BoundingBox.Location, aBlobBase.PixelCount.ToString())
                {FixedSize = true, FontSize = 12};
                overLays.Add(ovrTxt);
            }
            return overLays;
        }

        public static List<IOverlay> GetOverlays(Blob aBlob) {
            var overLays = new List<IOverlay>();
            // The cast picks the BlobBase overload instead of recursing into this one.
            overLays.AddRange(GetOverlays((BlobBase) aBlob));
            if (!float.IsNaN(aBlob.Centroid.X)) {
                var ovrCircle = new OverlayCircle(aBlob.Centroid.ToPointF(), 1f) {FixedSize = true, ThePen = _penCentroid};
                overLays.Add(ovrCircle);
            }
            return overLays;
        }

        public static List<IOverlay> GetOverlays(List<Blob> aBlobs) {
            var overLays = new List<IOverlay>();
            foreach (var blob in aBlobs) {
                overLays.AddRange(GetOverlays(blob));
            }
            return overLays;
        }
    }
}
