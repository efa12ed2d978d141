using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing.DeformationFilter
{
    /// <summary>
    /// Remaps a 24bpp RGB image through TheDeformMap into an image of the destination crop size.
    /// </summary>
    public class DeformationFilter : ImageFilterBase
    {
        IDeformMap theDeformMap;

        public DeformationFilter()
        {
        }

        public IDeformMap TheDeformMap
        {
            get => theDeformMap;
            set => theDeformMap = value;
        }

        /// <summary>
        /// Output pixel i takes the source pixel (SrcX[i], SrcY[i]); a source pixel outside the
        /// image leaves the output pixel black.
        /// </summary>
        public override unsafe Bitmap Apply(Bitmap srcImg)
        {
            int srcWidth = srcImg.Width;
            int srcHeight = srcImg.Height;
            int width = (int)theDeformMap.DstImageProps.CropSize.X;
            int height = (int)theDeformMap.DstImageProps.CropSize.Y;

            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, srcWidth, srcHeight),
                ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

            var dstImg = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData dstData = dstImg.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            byte* src = (byte*)srcData.Scan0.ToPointer();
            byte* dst = (byte*)dstData.Scan0.ToPointer();
            int[] srcX = theDeformMap.SrcX;
            int[] srcY = theDeformMap.SrcY;

            for (int y = 0, i = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++, i++)
                {
                    if (srcX[i] < 0 || srcX[i] >= srcWidth || srcY[i] < 0 || srcY[i] >= srcHeight)
                        continue;

                    byte* s = src + srcY[i] * srcData.Stride + srcX[i] * 3;
                    byte* d = dst + y * dstData.Stride + x * 3;
                    d[0] = s[0];
                    d[1] = s[1];
                    d[2] = s[2];
                }
            }

            dstImg.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);

            return dstImg;
        }
    }
}
