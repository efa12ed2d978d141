using System.Drawing;
using OpenTK;

namespace ImageProcessing.Blobs
{
    /// <summary>
    /// A connected pixel region: its bounding box and how many pixels it holds.
    /// </summary>
    public class BlobBase
    {
        public Rectangle BoundingBox { get; set; }
        public int PixelCount { get; set; }
    }

    /// <summary>
    /// A blob with its centroid; a NaN X means it has none.
    /// </summary>
    public class Blob : BlobBase
    {
        public Vector2 Centroid { get; set; }
    }
}
