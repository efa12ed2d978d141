/*
 * Exposes repeated binary dilation under a separate type by delegating each Apply to a
 * MultiDilateBinary built from this instance's kernel and pass count.
 */
using System;
using EvlaLin.Parameter;
using System.Drawing;
using System.Drawing.Imaging;
using EvlaLin.ImageProcessing;

namespace ImageProcessing.MorphFilter
{
    public partial class MultiDilateBinaryMainlyBlack : ImageFilterBase
    {
        int numberOfTimes;
        readonly short[,] kernel;
        readonly int kernelRow;
        readonly int kernelCol;
        static readonly short[,] DefaultKernel = new short[,] { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } };
        public MultiDilateBinaryMainlyBlack(int aNumberOfTimes) : this(DefaultKernel, aNumberOfTimes)
        {

        }

        public MultiDilateBinaryMainlyBlack(short[,] aKernel, int aNumberOfTimes)
        {
            numberOfTimes = aNumberOfTimes;

            kernelRow = aKernel.GetLength(0);
            kernelCol = aKernel.GetLength(1);

            // Checked here as well, so a bad kernel fails at construction rather than on the first
            // Apply.
            if (kernelRow < 3 || kernelRow > 25 || kernelRow % 2 == 0 ||
               kernelCol < 3 || kernelCol > 25 || kernelCol % 2 == 0)
                // Mask sizes : 3, 5, 7, 9, 11, 13, 15, 17, 19, 21, 23, 25.
                throw new ArgumentException();

            this.kernel = aKernel;
        }

        /// <summary>
        /// Read at every Apply, since the delegate filter is built anew each call, so a change
        /// takes effect on the next call.
        /// </summary>
        public int NumberOfTimes
        {
            get { return numberOfTimes; }
            set { numberOfTimes = value; }
        }

        /// <summary>
        /// Gives the same result as MultiDilateBinary with this kernel and pass count.
        /// </summary>
        public override Bitmap Apply(Bitmap srcImg)
        {
            return new MultiDilateBinary(kernel, numberOfTimes).Apply(srcImg);
        }
    }
}
