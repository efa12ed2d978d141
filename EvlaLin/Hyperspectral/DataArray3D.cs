namespace EvlaLin.Hyperspectral
{
    /// <summary>
    /// A width x height x depth cube of raw samples (for example 16-bit camera frames), laid out
    /// like ArrayF3D: x fastest, then y, then z. Data is kept as given, not copied.
    /// </summary>
    public class DataArray3D<T>
    {
        public int Width { get; }
        public int Height { get; }
        public int Depth { get; }
        public T[] Data { get; }

        public DataArray3D(int width, int height, int depth, T[] aData)
        {
            Width = width;
            Height = height;
            Depth = depth;
            Data = aData;
        }
    }
}
