/*
 * Makes a binary copy of an 8-bit indexed image: every pixel brighter than the threshold is
 * written as 255 in a new bitmap of the same size, and all other destination bytes are left
 * unwritten. Row padding is skipped on both bitmaps by advancing the pointers after each row.
 */
using System.Drawing;
using System.Drawing.Imaging;
using EvlaLin;

namespace ImageProcessing.ColorFilter
{
    public class ImageGrayThreshold : ImageFilterBase
    {
        byte _threshold = 125;

        public ImageGrayThreshold()
        {
        }

        public ImageGrayThreshold(byte threshold)
        {
            _threshold = threshold;
        }

        // The filter applying routine.
        public override Bitmap Apply(Bitmap srcImg)
        {
            // check pixel format
            if (srcImg.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Error, "srcImg.PixelFormat != PixelFormat.Format8bppRgb srcImg.PixelFormat: " + srcImg.PixelFormat);
                // A wrong format yields null instead of an image, so callers must check the
                // result.
                return null;
            }

            // get source image size
            var width = srcImg.Width;
            var height = srcImg.Height;

            // lock source bitmap data
            var srcData = srcImg.LockBits(new Rectangle(0, 0, width, height),
                                               ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            var dstImg = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            // lock destination bitmap data
            var dstData = dstImg.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

            // Stride can exceed width because rows are padded, so these offsets move each pointer
            // from the end of a row's pixels to the start of the next row.
            var srcOffset = srcData.Stride - width;
            var dstStride = dstData.Stride;
            var dstOffset = dstStride - width;

            unsafe
            {
                var src = (byte*)srcData.Scan0.ToPointer();
                var dst = (byte*)dstData.Scan0.ToPointer();

                for (var y = 0; y < height; y++)
                {
                    // The test is strictly greater: with the default 125, a pixel of 126 becomes
                    // 255, while a pixel of 125 is not written.
                    for (var x = 0; x < width; x++, src++, dst++)
                        if (*src > _threshold)
                            *dst = 255;
                    src += srcOffset;
                    dst += dstOffset;
                }
            }

            dstImg.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);

            return dstImg;
        }
    }


}
