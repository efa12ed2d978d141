using OpenTK;

namespace ImageProcessing.DeformationFilter
{
    /// <summary>
    /// Geometry of a source or destination image: its full size and the cropped part that is used.
    /// </summary>
    public class DeformImageProps
    {
        public Vector2d OrigSize { get; set; }
        public Vector2d CropOffset { get; set; }
        public Vector2d CropSize { get; set; }
    }
}
