/*
 * Performs repeated binary erosion in one method, alternating between two scratch bitmaps instead
 * of allocating one per pass. The first pass reads the source and writes tempImg. Each later pass
 * reads the bitmap written last and writes the other. After the loop the bitmap holding the last
 * pass is returned and the other disposed.
 */
using System;
using EvlaLin.Parameter;
using System.Drawing;
using System.Drawing.Imaging;
using EvlaLin.ImageProcessing;

namespace ImageProcessing.MorphFilter
{
    public class MultiErodeBinary : ImageFilterBase
    {
        int numberOfTimes;
        readonly short[,] kernel;
        readonly int kernelRow;
        readonly int kernelCol;
        static readonly short[,] DefaultKernel = new short[,] { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } };
        public MultiErodeBinary(int aNumberOfTimes) : this(DefaultKernel, aNumberOfTimes)
        {

        }

        public MultiErodeBinary(short[,] aKernel, int aNumberOfTimes)
        {
            numberOfTimes = aNumberOfTimes;

            kernelRow = aKernel.GetLength(0);
            kernelCol = aKernel.GetLength(1);

            // Odd sides from 3 to 25 give the kernel a centre cell; other sizes throw.
            if (kernelRow < 3 || kernelRow > 25 || kernelRow % 2 == 0 ||
               kernelCol < 3 || kernelCol > 25 || kernelCol % 2 == 0)
                // Mask sizes : 3, 5, 7, 9, 11, 13, 15, 17, 19, 21, 23, 25.
                throw new ArgumentException();

            this.kernel = aKernel;
        }

        /// <summary>
        /// Not validated; a negative count runs no pass and returns one of the freshly created
        /// bitmaps, chosen by the sign-preserving remainder at the end.
        /// </summary>
        public int NumberOfTimes
        {
            get { return numberOfTimes; }
            set { numberOfTimes = value; }
        }

        public override unsafe Bitmap Apply(Bitmap srcImg)
        {
            // With zero passes nothing is eroded, so a copy of the source is returned.
            if (numberOfTimes == 0) return srcImg.Clone(true);
            int width = srcImg.Width;
            int height = srcImg.Height;

            BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);

            Bitmap tempImg = ImageTools.CreateGrayscaleImage(width, height);
            BitmapData tempData = tempImg.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);


            Bitmap dstImage = ImageTools.CreateGrayscaleImage(width, height);
            BitmapData dstData = dstImage.LockBits(new Rectangle(0, 0, width, height),
                ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

            // All three bitmaps are stepped with the destination stride.
            int stride2 = dstData.Stride;
            int offset2 = stride2 - width;

            int i, j, tx, ty;
            int rowKernel = kernelRow >> 1;
            int colKernel = kernelCol >> 1;


            byte* srcPtr = (byte*)srcData.Scan0.ToPointer();
            byte* tempPtr = (byte*)tempData.Scan0.ToPointer();
            byte* dstPtr = (byte*)dstData.Scan0.ToPointer();
            // Example: two passes with the 3×3 default shrink a white 7×7 block away from the
            // border to 3×3.
            for (int iter = 0; iter < numberOfTimes; iter++)
            {
                // Swap trace: pass 1 reads the source and writes tempImg, pass 2 reads tempImg and
                // writes dstImage, pass 3 reads dstImage and writes tempImg, and so on; srcPtr and
                // tempPtr are left on the next pass's input and output.
                byte* sPtr = srcPtr;
                byte* dPtr = tempPtr;

                srcPtr = tempPtr;
                byte* swapTemp = tempPtr;
                tempPtr = dstPtr;
                dstPtr = swapTemp;

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++, sPtr++, dPtr++)
                    {

                        for (i = 0; i < kernelRow; i++)
                        {
                            tx = i - rowKernel;
                            ty = y + tx;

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
                                    // Unlike ErodeBinary, 0 is written explicitly, because from
                                    // the third pass on the output bitmap still holds an older
                                    // pass's pixels.
                                    if ((kernel[i, j] == 1) && (sPtr[tx + (i - rowKernel) * stride2] == 0))
                                    {
                                        *dPtr = 0;
                                        goto breakthree;
                                    }
                                }
                            }


                        }

                        *dPtr = 255;


                    breakthree: ;

                    }
                    sPtr += offset2;
                    dPtr += offset2;
                }
            }


            // Every lock is released before any bitmap is disposed or returned.
            tempImg.UnlockBits(tempData);
            dstImage.UnlockBits(dstData);
            srcImg.UnlockBits(srcData);

            // The parity picks whichever scratch bitmap received the last pass; the other one is
            // disposed.
            if (numberOfTimes % 2 == 0)
            {
                // Example: two passes end in dstImage, so tempImg is disposed; three passes end in
                // tempImg.
                tempImg.Dispose();
                return dstImage;
            }
            else
            {
                dstImage.Dispose();
                return tempImg;
            }
        }
    }
}
