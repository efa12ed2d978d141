using System.Drawing;

namespace ImageProcessing
{
    /// <summary>
    /// An image filter: Apply gives a new bitmap made from srcImg.
    /// </summary>
    public interface IImageFilter
    {
        Bitmap Apply(Bitmap srcImg);
    }
}
