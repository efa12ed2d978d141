/*
 * Performs binary erosion on an 8-bit grayscale bitmap. A destination pixel becomes 255 only when
 * every kernel cell equal to 1 that falls inside the image covers a non-zero source pixel. Cells
 * outside the image are not tested, so border pixels are judged only by in-image neighbours.
 * Pixels that fail are left as the new bitmap was created.
 */
using System;
using EvlaLin.Parameter;
using System.Drawing;
using System.Drawing.Imaging;
using EvlaLin.ImageProcessing;

namespace ImageProcessing.MorphFilter
{
    public class ErodeBinary : ImageFilterBase
    {
        readonly short[,] kernel;
        readonly int kernelRow;
        readonly int kernelCol;
        static readonly short[,] DefaultKernel = new short[,] { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } };
        public ErodeBinary() : this(DefaultKernel)
        {

        }

        public ErodeBinary(short[,] aKernel)
        {
            kernelRow = aKernel.GetLength(0);
            kernelCol = aKernel.GetLength(1);

            // Odd sides from 3 to 25 give the kernel a centre cell; other sizes throw.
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
            // Padding skipped after each row for both pointers, using the destination stride.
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

                        // Rows above the image are skipped, and the loop ends at the first row
                        // below it.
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
                                // A single zero under a 1 cell jumps past the write below, so the
                                // pixel stays as created. Example: with the 3×3 default, a white
                                // 5×5 block away from the border keeps only its inner 3×3.
                                if ((kernel[i, j] == 1) && (srcPtr[tx + (i - rowKernel) * stride] == 0))
                                {
                                    goto breakthree;
                                }
                            }
                        }


                    }

                    *dstPtr = 255;


                breakthree: ;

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
