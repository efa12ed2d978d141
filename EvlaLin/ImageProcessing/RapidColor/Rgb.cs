namespace EvlaLin.ImageProcessing.RapidColor
{
    /// <summary>
    /// Byte twin of RgbFloat: one red, green, blue triple of 0..255.
    /// </summary>
    public class Rgb
    {
        public byte Red;
        public byte Green;
        public byte Blue;

        public Rgb()
        {
        }

        public Rgb(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }
    }
}
