/*
 * Performs binary dilation on an 8-bit grayscale bitmap. A destination pixel is set to 255 when
 * any kernel cell equal to 1 covers a non-zero source pixel; otherwise it is left as the new
 * bitmap was created. Both bitmaps are locked as 8bpp indexed and walked with raw pointers, one
 * byte per pixel, skipping row padding at each row end.
 */
using System;
using EvlaLin.Parameter;
using System.Drawing;
using System.Drawing.Imaging;
using EvlaLin.ImageProcessing;

namespace ImageProcessing.MorphFilter
{
    public class DilateBinary : ImageFilterBase
    {
        readonly short[,] kernel;
        readonly int kernelRow;
        readonly int kernelCol;
        static readonly short[,] DefaultKernel = new short[,] { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } };
        public DilateBinary() : this(DefaultKernel)
        {

        }

        public DilateBinary(short[,] aKernel)
        {
            kernelRow = aKernel.GetLength(0);
            kernelCol = aKernel.GetLength(1);

            // Odd sides from 3 to 25 give the kernel a centre cell; other sizes throw. Cells other
            // than 1 are ignored by Apply.
            if (kernelRow < 3 || kernelRow > 25 || kernelRow % 2 == 0 ||
               kernelCol < 3 || kernelCol > 25 || kernelCol % 2 == 0)
                // Mask sizes : 3, 5, 7, 9, 11, 13, 15, 17, 19, 21, 23, 25.
                throw new ArgumentException();

            this.kernel = aKernel;
        }

        public override unsafe Bitmap Apply(Bitmap srcImg)
        {
            int width = srcImg.Width;
            int height = srcImg.Height;

            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);

            Bitmap dstImage = ImageTools.CreateGrayscaleImage(width, height);
            BitmapData dstData = dstImage.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

            int stride = dstData.Stride;
            // Padding bytes after each row; the source pointer is advanced with the destination's
            // stride too.
            int offset = stride - width;

            int i, j, tx, ty;
            int rowKernel = kernelRow >> 1;
            int colKernel = kernelCol >> 1;


            byte* srcPtr = (byte*)srcData.Scan0.ToPointer();
            byte* dstPtr = (byte*)dstData.Scan0.ToPointer();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++, srcPtr++, dstPtr++)
                {

                    for (i = 0; i < kernelRow; i++)
                    {
                        tx = i - rowKernel;
                        ty = y + tx;

                        // Rows above the image are skipped and the first row below ends the loop,
                        // since later rows lie further down. Example: at (0,0) a 3×3 kernel checks
                        // only the four in-image pixels.
                        if (ty < 0)
                            continue;

                        if (ty >= height)
                            break;



                        for (j = 0; j < kernelCol; j++)
                        {
                            tx = j - colKernel;

                            int ttx = x + tx;
                            if (ttx < 0)
                                continue;

                            if (ttx < width)
                            {
                                // The neighbour is reached from the current pixel by the column
                                // offset plus the row offset times stride; the first hit writes
                                // 255 and leaves both kernel loops.
                                if ((kernel[i, j] == 1) && (srcPtr[tx + (i - rowKernel) * stride] > 0))
                                {
                                    *dstPtr = 255;
                                    goto breaktwo;
                                }
                            }
                        }


                    }
                breaktwo: ;
                }
                srcPtr += offset;
                dstPtr += offset;
            }
            dstImage.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);

            return dstImage;
        }
    }
}
