namespace ImageProcessing.DeformationFilter
{
    /// <summary>
    /// A per-output-pixel lookup table, as the DeformationFilter reads it.
    /// </summary>
    public interface IDeformMap
    {
        DeformImageProps DstImageProps { get; }
        int[] SrcX { get; }
        int[] SrcY { get; }
    }

    /// <summary>
    /// Entry i belongs to pixel (i % width, i / width) of the cropped output and holds the source
    /// pixel (SrcX[i], SrcY[i]) it takes.
    /// </summary>
    public class DeformMap : IDeformMap
    {
        public DeformImageProps SrcImageProps { get; set; }
        public DeformImageProps DstImageProps { get; set; }
        public int[] SrcX { get; set; }
        public int[] SrcY { get; set; }
    }
}
