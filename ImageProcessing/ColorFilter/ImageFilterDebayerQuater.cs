/*
 * Turns an 8-bit single-channel mosaic image into a 24-bit RGB image at half width and half
 * height, with one output pixel for each 2x2 source cell. Apply reads the cell's top-left byte as
 * red, the larger of its top-right and bottom-left bytes as green, and its bottom-right byte as
 * blue. It scales each by GainR, GainG or GainB and clamps the result to 255. Both bitmaps stay
 * locked while four source pointers and one destination pointer walk them in step.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using EvlaLin;

namespace ImageProcessing.ColorFilter
{
    public class ImageFilterDebayerQuater : ImageFilterBase
    {
        public enum BayerPatterns
        {
            RGGB = 0,
            GBRG = 1,
            BGGR = 2,
            GRBG = 3
        }

        float gainR = 1.5f;
        float gainG = 1.0f;
        float gainB = 1.5f;

        public ImageFilterDebayerQuater()
        {
        }

        public float GainR
        {
            get => gainR;
            set => gainR = value;
        }

        public float GainG
        {
            get => gainG;
            set => gainG = value;
        }

        public float GainB
        {
            get => gainB;
            set => gainB = value;
        }

        // The filter applying routine.
        public override unsafe Bitmap Apply(Bitmap srcImg)
        {
            // check pixel format
            if (srcImg.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Error, "srcImg.PixelFormat != PixelFormat.Format8bppIndexed, srcImg.PixelFormat: " + srcImg.PixelFormat);
                // Other formats are reported through the messenger first and then rejected with an
                // exception.
                throw new ArgumentException();
            }

            // get source image size
            var width = srcImg.Width;
            var height = srcImg.Height;

            // Floor drops a trailing odd column or row, so a 641x481 source gives a 320x240
            // result.
            var width2 = (int)Math.Floor(width * 0.5);  // Source uses even pixels
            var height2 = (int)Math.Floor(height * 0.5); // Source uses even lines

            // lock source bitmap data
            var srcData = srcImg.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);

            var dstImg = new Bitmap(width2, height2, PixelFormat.Format24bppRgb);

            // lock destination bitmap data
            var dstData = dstImg.LockBits(
                new Rectangle(0, 0, width2, height2),
                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            // After a row of cells the pointers have moved width2*2 bytes, so srcOffset2 skips the
            // row padding plus the whole second line of the pair. With width 641 and stride 644
            // this is 644-640+644 = 648, which moves a pointer from byte 640 to byte 1288, the
            // start of line two.
            var srcOffset = srcData.Stride - width2 * 2;
            var srcOffset2 = srcOffset + srcData.Stride;

            var dstStride = dstData.Stride;
            var dstOffset = dstStride - width2 * 3;

            ushort r;
            ushort g;
            ushort b;

            // do the job
                var src = (byte*) srcData.Scan0.ToPointer();
                var src2 = (byte*) srcData.Scan0.ToPointer() + 1;
                var src3 = (byte*) srcData.Scan0.ToPointer() + srcData.Stride;
                var src4 = (byte*) srcData.Scan0.ToPointer() + srcData.Stride + 1;

                var dst = (byte*) dstData.Scan0.ToPointer();

                for (var y = 0; y < height2; y++)
                {
                    for (var x = 0; x < width2; x++, src += 2, src2 += 2, src3 += 2, src4 += 2, dst += 3)
                    {
                        // Gains are applied in float and the result is truncated. With the default
                        // 1.5, a red byte of 200 gives 300, which the clamp below turns into 255.
                        r = (ushort) (*src  * gainR);
                        g = (ushort) ((*src2 > *src3 ? *src2 : *src3) * gainG);
                        b = (ushort) (*src4  * gainB);

                        // normalize
                        *(dst + 2) = r > 255 ? (byte)255 : (byte) r;
                        *(dst + 1) = g > 255 ? (byte)255 : (byte) g;
                        *dst = b > 255 ? (byte)255 : (byte) b;
                    }

                    src += srcOffset2;
                    src2 += srcOffset2;
                    src3 += srcOffset2;
                    src4 += srcOffset2;
                    dst += dstOffset;
                }

            dstImg.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);

            return dstImg;
        }
    }


}
