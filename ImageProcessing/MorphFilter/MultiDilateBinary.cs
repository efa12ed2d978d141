/*
 * Repeats binary dilation a configurable number of times by chaining single-pass DilateBinary
 * filters that share one kernel.
 */
using System;
using EvlaLin.Parameter;
using System.Drawing;
using System.Drawing.Imaging;
using EvlaLin.ImageProcessing;

namespace ImageProcessing.MorphFilter
{
    public partial class MultiDilateBinary : ImageFilterBase
    {
        int numberOfTimes;
        readonly short[,] kernel;
        readonly int kernelRow;
        readonly int kernelCol;
        static readonly short[,] DefaultKernel = new short[,] { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } };
        public MultiDilateBinary(int aNumberOfTimes) : this(DefaultKernel, aNumberOfTimes)
        {

        }

        public MultiDilateBinary(short[,] aKernel, int aNumberOfTimes)
        {
            numberOfTimes = aNumberOfTimes;

            kernelRow = aKernel.GetLength(0);
            kernelCol = aKernel.GetLength(1);

            // Same size rule as DilateBinary: odd sides from 3 to 25, otherwise it throws.
            if (kernelRow < 3 || kernelRow > 25 || kernelRow % 2 == 0 ||
               kernelCol < 3 || kernelCol > 25 || kernelCol % 2 == 0)
                // Mask sizes : 3, 5, 7, 9, 11, 13, 15, 17, 19, 21, 23, 25.
                throw new ArgumentException();

            this.kernel = aKernel;
        }

        /// <summary>
        /// Not validated; a zero or negative count runs no pass.
        /// </summary>
        public int NumberOfTimes
        {
            get { return numberOfTimes; }
            set { numberOfTimes = value; }
        }

        /// <summary>
        /// This runs NumberOfTimes single DilateBinary passes, each on the result of the one
        /// before. As with MultiErodeBinary, zero passes give a new black image.
        /// </summary>
        public override Bitmap Apply(Bitmap srcImg)
        {
            var dilate = new DilateBinary(kernel);
            // For a positive count the first pass replaces the source, so the returned bitmap is a
            // new one and the caller's bitmap is only read. Example: two passes with the 3×3
            // default grow a single white pixel into a 5×5 block.
            Bitmap image = numberOfTimes > 0 ? srcImg : ImageTools.CreateGrayscaleImage(srcImg.Width, srcImg.Height);
            for (int iter = 0; iter < numberOfTimes; iter++)
                image = dilate.Apply(image);
            return image;
        }
    }
}
