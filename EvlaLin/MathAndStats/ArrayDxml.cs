/*
 * Holds a width, a height and a flat array of doubles, with no check that they agree.
 */
namespace EvlaLin.MathAndStats
{
    public class ArrayDxml
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public double[] Data { get; set; }
    }
}
