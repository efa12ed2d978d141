/*
 * Holds a width × height × depth grid of doubles in one flat array, with x varying fastest, then
 * y, then z. Each z index therefore selects a contiguous plane of width*height values, and each
 * (y, z) pair selects a contiguous row of width values. Static helpers use that layout in several
 * ways: they cut two-dimensional slices (XY, XZ, ZY, ZX); they reduce over z or over y to means
 * and sample standard deviations; they apply a two-dimensional array in place to every plane or
 * every row; and they turn three chosen y rows into an RGB bitmap. Element-wise operators build
 * new arrays shaped like their left operand, and the comparison operators yield 0/1 masks. Binary
 * helpers save and load the data either behind a three-integer dimension header or as bare doubles
 * whose depth is inferred from a given width and height.
 */
using System;
using System.Runtime.InteropServices;
using System.CodeDom;
using EvlaLin.MathAndStats;
using System.IO;
using EvlaLin.IO;

namespace EvlaLin.Hyperspectral
{
    /// <summary>
    /// Serializable covers the five fields below. The flat _data array is what every pointer loop
    /// in this class walks directly, pinned with fixed so the garbage collector cannot move it
    /// while a loop runs.
    /// </summary>
    [Serializable]
    public class ArrayD3D
    {
        /// <summary>
        /// _data can be longer than _length when a caller supplies it, as ReadFromDoubleFile can.
        /// Loops here bound themselves by _length or by dimension products, never by _data.Length.
        /// </summary>
        private double[] _data;
        private int _height;
        /// <summary>
        /// _length is width*height*depth, computed once in each sizing constructor. The
        /// parameterless constructor leaves it and all three dimensions at zero.
        /// </summary>
        private int _length;
        private int _width;
        private int _depth;


        public double[] Data { get { return _data; } }
        public int Width { get { return _width; } }
        public int Height { get { return _height; } }
        public int Depth { get { return _depth; } }
        public int Length { get { return _length; } }

        /// <summary>
        /// Flat access by position in _data, without coordinate arithmetic. Any index valid for
        /// _data is accepted, even one at or past Length.
        /// </summary>
        public double this[int anIndex]
        {
            get { return _data[anIndex]; }
            set { _data[anIndex] = value; }
        }

        /// <summary>
        /// Coordinate access through Coord2Ind. x, y and z are not range-checked individually, so
        /// an x of width or more spills into the next row instead of failing, as long as the
        /// combined index still lies inside _data.
        /// </summary>
        public double this[int x, int y, int z]
        {
            get { return _data[Coord2Ind(x, y, z)]; }
            set { _data[Coord2Ind(x, y, z)] = value; }
        }

        /// <summary>
        /// Maps coordinates to the flat index x + width*y + width*height*z. With width 4 and height
        /// 3, (1, 2, 1) gives 1 + 4*(2 + 1*3) = 21.
        /// </summary>
        public int Coord2Ind(int x, int y, int z)
        {
            return x + _width * (y + z * _height);
        }

        /// <summary>
        /// Inverse of Coord2Ind for indices in range. With width 4 and height 3, index 21 gives x =
        /// 21 % 4 = 1, y = (21 / 4) % 3 = 5 % 3 = 2 and z = 21 / 12 = 1. A width or height of zero
        /// makes the integer division throw DivideByZeroException.
        /// </summary>
        public void Ind2Coord(int index, out int x, out int y, out int z)
        {
            x = index % _width;
            y = (index / _width) % _height;
            z = index / (_width * _height);
        }

        /// <summary>
        /// Prints NULL for an instance made by the parameterless constructor. Otherwise it prints
        /// the three dimensions, the element count, and a readable byte size from RapidNiceUnits.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            // The byte size shown is Length times the 8-byte size of a stored double.
            str += (_data == null) ? "NULL" : string.Format(" {0} x {1} x {2} size: {3} ({4})", _width, _height, _depth, _length, RapidNiceUnits.GetNiceByteString((long)(_length * Marshal.SizeOf(typeof(double)))));
            return str;
        }

        /// <summary>
        /// Mean over z for each (x, y). Every plane is added position by position onto the new
        /// width × height ArrayD, then the sums are divided by depth. Returns null when the input
        /// is null or has zero width or height.
        /// </summary>
        public static ArrayD ToXyAverageArrayD(ArrayD3D array3D)
        {
            ArrayD arrayD = null;

            // The cast to object is needed because == and != are overloaded for ArrayD3D to return
            // element-wise masks. Casting to object makes the test a plain reference comparison
            // with null that yields a bool.
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z1 = array3D._depth;
                int l1 = array3D._length;

                int wy = w * h;
                arrayD = new ArrayD(w, h);
                unsafe
                {
                    fixed (double* p = array3D.Data, pS = arrayD.Data)
                    {
                        // pWX is never reset between planes. The planes lie back to back, so after
                        // wy steps it already points at the start of the next plane; only the
                        // output pointer pF returns to the start each time.
                        double* pWX = p;
                        for (int z = 0; z < z1; z++)
                        {
                            double* pF = pS;
                            for (int yw = 0; yw < wy; yw++, pF++, pWX++)
                                *pF = *pF + *pWX;
                        }

                    }
                }
                // Dividing by depth turns the sums into means. For example, values 2, 4 and 9 at
                // one position over three planes give 15 / 3 = 5.
                arrayD = arrayD / z1;
            }
            return arrayD;
        }
        /// <summary>
        /// Mean over rows yStart to yStart + yLength - 1 for each (x, z), returned as an ArrayD
        /// sized (w, depth) whose row z holds the w averages for plane z. The row range is not
        /// checked against height.
        /// </summary>
        public static ArrayD ToXzAverageArrayD(ArrayD3D array3D, int yStart, int yLength)
        {
            ArrayD arrayD = null;

            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z1 = array3D._depth;
                int l1 = array3D._length;

                int wh = w * h;
                int yEnd = yStart + yLength;
                arrayD = new ArrayD(w, z1);
                unsafe
                {
                    fixed (double* p = array3D.Data, pS = arrayD.Data)
                    {
                        double* pWX = p;
                        double* pF = pS;
                        for (int z = 0; z < z1; z++)
                        {
                            // Moves to row yStart of plane z: an offset of yStart*w plus one plane
                            // of w*h per z. With w 4, h 3, yStart 1 and z 2 this is 4 + 24 = 28.
                            // The selected rows are contiguous within the plane, so pWX then just
                            // keeps advancing through them.
                            pWX = p + (yStart * w) + w * h * z;
                            for (int y = yStart; y < yEnd; y++)
                            {
                                // Each source row restarts the output pointer at row z, so all
                                // yLength rows of one plane accumulate into the same w output
                                // values.
                                pF = pS + (z * w);
                                for (int x = 0; x < w; x++, pWX++, pF++)
                                    *pF = *pF + *pWX;
                            }
                        }

                    }
                }
                // The divisor is the number of rows actually summed, yLength, not height.
                arrayD = arrayD / yLength;
            }
            return arrayD;
        }
        /// <summary>
        /// Same reduction as the ranged overload, but over all rows 0 to height - 1. Here pWX is
        /// never repositioned, because visiting z, then y, then x in this nesting order reads _data
        /// strictly in storage order from start to end.
        /// </summary>
        public static ArrayD ToXzAverageArrayD(ArrayD3D array3D)
        {
            ArrayD arrayD = null;

            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z1 = array3D._depth;
                int l1 = array3D._length;

                int wh = w * h;
                arrayD = new ArrayD(w, z1);
                unsafe
                {
                    fixed (double* p = array3D.Data, pS = arrayD.Data)
                    {
                        double* pWX = p;
                        double* pF = pS;
                        for (int z = 0; z < z1; z++)
                        {
                            for (int y = 0; y < h; y++)
                            {
                                pF = pS + (z * w);
                                for (int x = 0; x < w; x++, pWX++, pF++)
                                    *pF = *pF + *pWX;
                            }
                        }

                    }
                }
                // Each output value collected one value from each of the height rows of its plane,
                // so height is the divisor.
                arrayD = arrayD / h;
            }
            return arrayD;
        }

        /// <summary>
        /// Sample standard deviation over z for each (x, y). It sums squared differences from
        /// average, which must hold width*height values in the same x-then-y order, matching the
        /// shape returned by ToXyAverageArrayD for the same array.
        /// </summary>
        public static ArrayD ToXyStandardDeviationArrayD(ArrayD3D array3D, ArrayD average)
        {
            ArrayD arrayD = null;

            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z1 = array3D._depth;

                int wy = w * h;
                arrayD = new ArrayD(w, h);
                unsafe
                {
                    fixed (double* p = array3D.Data, pS = arrayD.Data, pA = average.Data)
                    {
                        double* pWX = p;
                        double* pF;
                        double* pAv;
                        for (int z = 0; z < z1; z++)
                        {
                            // The output pointer and the mean pointer both restart at the first
                            // position for every plane, while pWX runs on through the planes in
                            // storage order.
                            pF = pS;
                            pAv = pA;
                            for (int yw = 0; yw < wy; yw++, pF++, pAv++, pWX++)
                                *pF = *pF + (*pWX - *pAv) * (*pWX - *pAv);
                        }

                    }
                }
                // Divides by depth - 1 rather than depth, which gives the sample
                // (Bessel-corrected) variance: with depth 5, the five squared deviations at each
                // position are divided by 4. SquareRootOfEachValue is then applied to the result
                // to reach a standard deviation.
                arrayD = arrayD / (z1 - 1);
                ArrayD.SquareRootOfEachValue(arrayD);
            }
            return arrayD;
        }
        /// <summary>
        /// Sample standard deviation over all rows for each (x, z). average must be laid out like
        /// ToXzAverageArrayD's result, with w values per z, because its row z is re-read for every
        /// y of plane z.
        /// </summary>
        public static ArrayD ToXzStandardDeviationArrayD(ArrayD3D array3D, ArrayD average)
        {
            ArrayD arrayD = null;

            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z1 = array3D._depth;
                int l1 = array3D._length;

                int wy = w * h;
                arrayD = new ArrayD(w, z1);
                unsafe
                {
                    fixed (double* p = array3D.Data, pS = arrayD.Data, pA = average.Data)
                    {
                        double* pWX = p;
                        double* pF = pS;
                        double* pAv = pA;

                        for (int z = 0; z < z1; z++)
                        {
                            for (int y = 0; y < h; y++)
                            {
                                // For every source row, the output pointer and the mean pointer
                                // both return to row z, while pWX walks the data in storage order
                                // without jumps.
                                pF = pS + (z * w);
                                pAv = pA + z * w;
                                for (int x = 0; x < w; x++, pWX++, pF++, pAv++)
                                    *pF = *pF + (*pWX - *pAv) * (*pWX - *pAv);
                            }
                        }

                    }
                }
                // The divisor is height - 1: with height 3, the three squared deviations at each
                // (x, z) are divided by 2.
                arrayD = arrayD / (h - 1);
                ArrayD.SquareRootOfEachValue(arrayD);
            }
            return arrayD;
        }
        /// <summary>
        /// Ranged form of the XZ standard deviation over rows yStart to yStart + yLength - 1.
        /// Deviations are measured from whatever average holds; for the standard deviation of this
        /// row range, pair it with ToXzAverageArrayD over the same yStart and yLength.
        /// </summary>
        public static ArrayD ToXzStandardDeviationArrayD(ArrayD3D array3D, ArrayD average, int yStart, int yLength)
        {
            ArrayD arrayD = null;

            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z1 = array3D._depth;
                int l1 = array3D._length;
                int yEnd = yStart + yLength;

                int wy = w * h;
                arrayD = new ArrayD(w, z1);
                unsafe
                {
                    fixed (double* p = array3D.Data, pS = arrayD.Data, pA = average.Data)
                    {
                        double* pWX = p;
                        double* pF = pS;
                        double* pAv = pA;

                        for (int z = 0; z < z1; z++)
                        {
                            // Positions pWX at row yStart of plane z, exactly as the ranged
                            // ToXzAverageArrayD does, so the contiguous selected rows are read in
                            // order.
                            pWX = p + (yStart * w) + (w * h * z);
                            for (int y = yStart; y < yEnd; y++)
                            {
                                pF = pS + (z * w);
                                pAv = pA + z * w;
                                for (int x = 0; x < w; x++, pWX++, pF++, pAv++)
                                    *pF = *pF + (*pWX - *pAv) * (*pWX - *pAv);
                            }
                        }

                    }
                }
                // The divisor is yLength - 1, the number of rows used minus one. With yLength 4,
                // each sum of four squared deviations is divided by 3.
                arrayD = arrayD / (yLength - 1);
                ArrayD.SquareRootOfEachValue(arrayD);
            }
            return arrayD;
        }

        /// <summary>
        /// Mean over count consecutive planes starting at startZ. The guard accepts the range only
        /// if startZ &lt; depth and startZ + count &lt;= depth. With depth 5, startZ 2 and count 3
        /// covers planes 2, 3 and 4, while count 4 makes the method return null.
        /// </summary>
        public static ArrayD ToXyAverageArrayD(ArrayD3D array3D, int startZ, int count)
        {
            ArrayD arrayD = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0 && startZ < array3D._depth && !(count + startZ > array3D._depth))
            {
                int w = array3D._width;
                int h = array3D._height;
                int z1 = array3D._depth;
                int l1 = array3D._length;

                int wh = w * h;
                arrayD = new ArrayD(w, h);
                unsafe
                {
                    fixed (double* p = array3D.Data, pS = arrayD.Data)
                    {
                        // Starts at plane startZ. As in the full overload, pWX runs on into each
                        // following plane while pF restarts for each plane.
                        double* pWX = p + wh * startZ;
                        for (int z = 0; z < count; z++)
                        {
                            double* pF = pS;
                            for (int yw = 0; yw < wh; yw++, pF++, pWX++)
                                *pF = *pF + *pWX;
                        }

                    }
                }
                // The divisor is count, the number of planes summed, not depth.
                arrayD = arrayD / count;
            }
            return arrayD;
        }

        /// <summary>
        /// Copies the depth profile of every row at column x into an ArrayD sized (depth, height);
        /// output row y holds the depth values at (x, y) in z order. x is not range-checked.
        /// </summary>
        public static ArrayD ToZyArrayD(ArrayD3D array3D, int x)
        {
            ArrayD arrayD = null;

            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z = array3D._depth;
                int l1 = array3D._length;

                int wz = w * z;
                int wh = w * h;
                arrayD = new ArrayD(z, h);
                unsafe
                {
                    fixed (double* p = array3D.Data, pS = arrayD.Data)
                    {
                        double* pWX = p + x;
                        double* pF = pS;
                        for (int y = 0; y < h; y++)
                        {
                            // Each z step moves one whole plane (w*h). With w 4, h 3, x 1 and y 2,
                            // the reads come from indices 1 + 8 = 9, then 21, 33 and so on. pF is
                            // never reset, so the depth values for each y follow directly after
                            // those for the previous y.
                            pWX = p + x + w * y;
                            for (int zw = 0; zw < z; zw++, pF++, pWX += wh)
                                *pF = *pWX;

                        }

                    }
                }
            }
            return arrayD;
        }
        /// <summary>
        /// Float form of ToZxArrayD, used by the bitmap builders. The output is sized (depth,
        /// width), with row x holding the depth profile at (x, y), each value narrowed from double
        /// to float.
        /// </summary>
        public static unsafe ArrayF ToZxArrayF(ArrayD3D array3D, int y)
        {
            ArrayF arrayF = null;

            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z = array3D._depth;
                int l1 = array3D._length;

                int wz = w * z;
                int wh = w * h;
                arrayF = new ArrayF(z, w);
                unsafe
                {
                    fixed (double* p = array3D.Data)
                    {
                        fixed (float* pS = arrayF.Data)
                        {
                            double* pWX = p + w * y;
                            float* pF = pS;
                            for (int x = 0; x < w; x++)
                            {
                                // Start of column x in row y of plane 0. Each z step then adds w*h
                                // to reach the same position in the next plane.
                                pWX = p + x + w * y;
                                for (int zw = 0; zw < z; zw++, pF++, pWX += wh)
                                    *pF = (float)*pWX;
                            }

                        }
                    }
                }
            }
            return arrayF;
        }
        /// <summary>
        /// Double form of the ZX slice at row y. The output is sized (depth, width), and row x
        /// holds the values at (x, y) for z = 0 up to depth - 1.
        /// </summary>
        public static ArrayD ToZxArrayD(ArrayD3D array3D, int y)
        {
            ArrayD arrayD = null;

            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z = array3D._depth;
                int l1 = array3D._length;

                int wz = w * z;
                int wh = w * h;
                arrayD = new ArrayD(z, w);
                unsafe
                {
                    fixed (double* p = array3D.Data, pS = arrayD.Data)
                    {

                        double* pWX = p + w * y;
                        double* pF = pS;
                        for (int x = 0; x < w; x++)
                        {
                            // Same positioning as the float form: column x of row y in plane 0,
                            // then one plane per step. With w 4, h 3, y 1 and x 2, the reads come
                            // from indices 6, 18, 30 and so on.
                            pWX = p + x + w * y;
                            for (int zw = 0; zw < z; zw++, pF++, pWX += wh)
                                *pF = *pWX;
                        }

                    }
                }
            }
            return arrayD;
        }
        /// <summary>
        /// Builds a 24-bit image with three colour channels. Rows yR, yG and yB are each cut as a
        /// ZX slice, turned into bytes by ArrayF.GetBytesScaled, and used as the red, green and
        /// blue channels. Returns null for a null input or for zero depth or width.
        /// </summary>
        public static unsafe System.Drawing.Bitmap ToBitmap(ArrayD3D array3D, int yR, int yG, int yB)
        {
            System.Drawing.Bitmap image = null;

            if ((object)array3D != null)
            {
                ArrayF arrayR = ToZxArrayF(array3D, yR);
                ArrayF arrayG = ToZxArrayF(array3D, yG);
                ArrayF arrayB = ToZxArrayF(array3D, yB);
                byte[] byteR = ArrayF.GetBytesScaled(arrayR);
                byte[] byteG = ArrayF.GetBytesScaled(arrayG);
                byte[] byteB = ArrayF.GetBytesScaled(arrayB);

                int z = array3D.Depth;
                int w = array3D.Width;

                if (z > 0 && w > 0)
                {
                    // The bitmap has width z and height w, so image row i shows the depth profile
                    // at x = i and each image column is one z index. This matches the order in
                    // which the ZX slice bytes arrive.
                    image = new System.Drawing.Bitmap(z, w, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    System.Drawing.Imaging.BitmapData imageData = image.LockBits(new System.Drawing.Rectangle(0, 0, z, w), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    int scanline = imageData.Stride;
                    // Locked rows are Stride bytes apart, and Stride can exceed 3 bytes per pixel
                    // times the width because GDI+ pads each row to a multiple of 4 bytes. With
                    // depth 5, a row carries 15 pixel bytes and 1 padding byte.
                    int scanPadding = scanline - z * 3;

                    unsafe
                    {
                        fixed (byte* pR = byteR, pG = byteG, pB = byteB)
                        {
                            byte* pSR = pR;
                            byte* pSG = pG;
                            byte* pSB = pB;
                            byte* pScan = (byte*)imageData.Scan0.ToPointer();

                            for (int y = 0; y < w; y++)
                            {
                                for (int x = 0; x < z; x++, pScan += 3, pSR++, pSG++, pSB++)
                                {
                                    // Format24bppRgb stores each pixel in memory as blue, green,
                                    // red, so red goes to offset 2 and blue to offset 0.
                                    pScan[2] = *pSR;
                                    pScan[1] = *pSG;
                                    pScan[0] = *pSB;
                                }
                                // Skips the row padding so the next write lands at the start of
                                // the next image row.
                                pScan += scanPadding;
                            }
                        }
                    }
                    // UnlockBits commits the written pixels to the bitmap. The pointer derived
                    // from Scan0 must not be used after this call.
                    image.UnlockBits(imageData);
                }
            }

            return image;
        }
        /// <summary>
        /// Same as ToBitmap, except all three channels are mapped to bytes with the same min and
        /// max passed to GetBytesScaled, so one fixed range applies to every channel.
        /// </summary>
        public static unsafe System.Drawing.Bitmap ToBitmapScaled(ArrayD3D array3D, int yR, int yG, int yB, float min, float max)
        {
            System.Drawing.Bitmap image = null;

            if ((object)array3D != null)
            {
                ArrayF arrayR = ToZxArrayF(array3D, yR);
                ArrayF arrayG = ToZxArrayF(array3D, yG);
                ArrayF arrayB = ToZxArrayF(array3D, yB);
                byte[] byteR = ArrayF.GetBytesScaled(arrayR, min, max);
                byte[] byteG = ArrayF.GetBytesScaled(arrayG, min, max);
                byte[] byteB = ArrayF.GetBytesScaled(arrayB, min, max);

                int z = array3D.Depth;
                int w = array3D.Width;

                if (z > 0 && w > 0)
                {
                    image = new System.Drawing.Bitmap(z, w, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    System.Drawing.Imaging.BitmapData imageData = image.LockBits(new System.Drawing.Rectangle(0, 0, z, w), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    int scanline = imageData.Stride;
                    int scanPadding = scanline - z * 3;

                    unsafe
                    {
                        fixed (byte* pR = byteR, pG = byteG, pB = byteB)
                        {
                            byte* pSR = pR;
                            byte* pSG = pG;
                            byte* pSB = pB;
                            byte* pScan = (byte*)imageData.Scan0.ToPointer();

                            for (int y = 0; y < w; y++)
                            {
                                for (int x = 0; x < z; x++, pScan += 3, pSR++, pSG++, pSB++)
                                {
                                    pScan[2] = *pSR;
                                    pScan[1] = *pSG;
                                    pScan[0] = *pSB;
                                }
                                pScan += scanPadding;
                            }
                        }
                    }
                    image.UnlockBits(imageData);
                }
            }

            return image;
        }

        /// <summary>
        /// Copies row y of every plane into an ArrayD sized (w, depth), where row z of the result
        /// is row y of plane z. y is not range-checked.
        /// </summary>
        public static ArrayD ToXzArrayD(ArrayD3D array3D, int y)
        {
            ArrayD arrayD = null;

            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z = array3D._depth;
                int l1 = array3D._length;

                int wz = w * z;
                int zJump = w * (h - 1);
                arrayD = new ArrayD(w, z);
                unsafe
                {
                    fixed (double* p = array3D.Data, pS = arrayD.Data)
                    {

                        double* pWX = p + w * y;
                        double* pF = pS;

                        for (int zz = 0; zz < z; zz++)
                        {

                            for (int x = 0; x < w; x++, pF++, pWX++)
                                *pF = *pWX;
                            // After w values, pWX sits at row y + 1 of the same plane. Adding w*(h
                            // - 1) moves it to row y of the next plane; with w 4 and h 3 the total
                            // step is 4 + 8 = 12, exactly one plane.
                            pWX += zJump;
                        }

                    }
                }
            }
            return arrayD;
        }
        /// <summary>
        /// Returns a new xCount × yCount × zCount array holding the block that starts at (xOffset,
        /// yOffset, zOffset) in the source. Offsets and counts are not checked against the source
        /// dimensions.
        /// </summary>
        public static ArrayD3D GetSubArrayD3D(ArrayD3D array3D, int xOffset, int xCount, int yOffset, int yCount, int zOffset, int zCount)
        {
            ArrayD3D subArray = new ArrayD3D(xCount, yCount, zCount);
            int w1 = array3D.Width;
            int h1 = array3D.Height;
            int z1 = array3D.Depth;
            int xEnd = xOffset + xCount;
            int yEnd = yOffset + yCount;
            int zEnd = zOffset + zCount;
            int w1h1 = w1 * h1;


            int w2 = subArray.Width;
            int h2 = subArray.Height;
            int z2 = subArray.Depth;

            int xx = 0, yy = 0, zz = 0;

            unsafe
            {
                fixed (double* p1p = array3D.Data, p2p = subArray.Data)
                {
                    double* p1 = p1p;
                    double* p2 = p2p;
                    // The outer loop's iterator resets yy to 0 after each plane, while zz counts
                    // destination planes. Both pointers are recomputed per row, so no pointer
                    // state carries over between rows.
                    for (int z = zOffset; z < zEnd; z++, zz++, yy = 0)
                        for (int y = yOffset; y < yEnd; y++, yy++)
                        {
                            // Start of the source row. With w1 10, h1 5, xOffset 2, y 1 and z 3
                            // this is 2 + 10*(1 + 15) = 162. The destination row uses the
                            // sub-array's own width and height, with no x offset.
                            p1 = p1p + xOffset + w1 * (y + z * h1);
                            p2 = p2p + w2 * (yy + zz * h2);
                            // The destination comes from the sizing constructor's new double
                            // array, which starts all zero, so adding source values here equals
                            // copying them.
                            for (int x = xOffset; x < xEnd; x++, p1++, p2++)
                            {
                                *p2 = *p2 + *p1;
                            }
                        }
                }
            }
            return subArray;
        }
        /// <summary>
        /// Copies plane z, which is w*h contiguous values starting at w*h*z, into a new width ×
        /// height ArrayD. z is not range-checked.
        /// </summary>
        public static ArrayD ToXyArrayD(ArrayD3D array3D, int z)
        {
            ArrayD arrayD = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int xy = array3D._length;

                int wy = w * h;
                arrayD = new ArrayD(w, h);
                unsafe
                {
                    fixed (double* p = array3D.Data, pS = arrayD.Data)
                    {
                        double* pWXY0 = p + wy * z;
                        double* pWXY1 = pS;
                        for (int x = 0; x < wy; x++, pWXY1++, pWXY0++)
                            *pWXY1 = *pWXY0;
                    }
                }
            }
            return arrayD;
        }

        /// <summary>
        /// Divides every plane of array3D in place by arrayD, position by position. arrayD must
        /// hold at least w*h values in x-then-y order. Nothing is returned; the quotients replace
        /// the original data.
        /// </summary>
        public static void XyDivArrayD(ArrayD3D array3D, ArrayD arrayD)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z = array3D._depth;
                int l1 = array3D._length;

                int wh = w * h;
                unsafe
                {
                    fixed (double* p1p = array3D.Data, p2p = arrayD.Data)
                    {
                        double* p1 = p1p;
                        for (int zz = 0; zz < z; zz++)
                        {
                            // The divisor pointer restarts for each plane while p1 walks the
                            // three-dimensional data in storage order.
                            double* p2 = p2p;
                            for (int x = 0; x < wh; x++, p1++, p2++)
                            {
                                *p1 = *p1 / *p2;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Multiplies every plane of array3D in place by arrayD, position by position, reusing the
        /// same w*h values of arrayD for each plane.
        /// </summary>
        public static void XyMultArrayD(ArrayD3D array3D, ArrayD arrayD)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z = array3D._depth;
                int l1 = array3D._length;

                int wh = w * h;
                unsafe
                {
                    fixed (double* p1p = array3D.Data, p2p = arrayD.Data)
                    {
                        double* p1 = p1p;
                        for (int zz = 0; zz < z; zz++)
                        {
                            double* p2 = p2p;
                            for (int x = 0; x < wh; x++, p1++, p2++)
                            {
                                *p1 = *p1 * *p2;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Subtracts arrayD from every plane of array3D in place. Passing the ToXyAverageArrayD
        /// result, for example, leaves each position's values as deviations from its mean over z.
        /// </summary>
        public static void XySubArrayD(ArrayD3D array3D, ArrayD arrayD)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z = array3D._depth;
                int l1 = array3D._length;

                int wh = w * h;
                unsafe
                {
                    fixed (double* p1p = array3D.Data, p2p = arrayD.Data)
                    {
                        double* p1 = p1p;
                        for (int zz = 0; zz < z; zz++)
                        {
                            double* p2 = p2p;
                            for (int x = 0; x < wh; x++, p1++, p2++)
                            {
                                *p1 = *p1 - *p2;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Divides in place: every row y of plane z is divided by row z of arrayD. arrayD therefore
        /// needs w values per z, as in the (w, depth) arrays made by ToXzAverageArrayD.
        /// </summary>
        public static void XzDivArrayD(ArrayD3D array3D, ArrayD arrayD)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z = array3D._depth;
                int l1 = array3D._length;

                int wz = w * z;

                int zJump = w * (h - 1);
                unsafe
                {
                    fixed (double* p1p = array3D.Data, p2p = arrayD.Data)
                    {

                        for (int y = 0; y < h; y++)
                        {
                            // For each y, p1 starts at row y of plane 0 and p2 at the start of
                            // arrayD, so arrayD is walked once in full for every row index.
                            double* p1 = p1p + w * y;
                            double* p2 = p2p;

                            for (int zz = 0; zz < z; zz++)
                            {

                                for (int x = 0; x < w; x++, p2++, p1++)
                                    *p1 = *p1 / *p2;
                                // Same jump as in ToXzArrayD: skipping the remaining h - 1 rows of
                                // the plane lands on row y of the next plane.
                                p1 += zJump;
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Multiplies in place: every row y of plane z is multiplied by row z of arrayD, using the
        /// same traversal as XzDivArrayD.
        /// </summary>
        public static void XzMultArrayD(ArrayD3D array3D, ArrayD arrayD)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z = array3D._depth;
                int l1 = array3D._length;

                int wz = w * z;

                int zJump = w * (h - 1);
                unsafe
                {
                    fixed (double* p1p = array3D.Data, p2p = arrayD.Data)
                    {

                        for (int y = 0; y < h; y++)
                        {
                            double* p1 = p1p + w * y;
                            double* p2 = p2p;

                            for (int zz = 0; zz < z; zz++)
                            {

                                for (int x = 0; x < w; x++, p2++, p1++)
                                    *p1 = *p1 * *p2;
                                p1 += zJump;
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Subtracts in place: row z of arrayD is taken from every row y of plane z. With a
        /// ToXzAverageArrayD result, each value becomes its deviation from the mean over y.
        /// </summary>
        public static void XzSubArrayD(ArrayD3D array3D, ArrayD arrayD)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z = array3D._depth;
                int l1 = array3D._length;

                int wz = w * z;

                int zJump = w * (h - 1);
                unsafe
                {
                    fixed (double* p1p = array3D.Data, p2p = arrayD.Data)
                    {

                        for (int y = 0; y < h; y++)
                        {
                            double* p1 = p1p + w * y;
                            double* p2 = p2p;

                            for (int zz = 0; zz < z; zz++)
                            {

                                for (int x = 0; x < w; x++, p2++, p1++)
                                    *p1 = *p1 - *p2;
                                p1 += zJump;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Adds in place: row z of arrayD is added to every row y of plane z, using the same
        /// traversal as the other Xz helpers.
        /// </summary>
        public static void XzAddArrayD(ArrayD3D array3D, ArrayD arrayD)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int w = array3D._width;
                int h = array3D._height;
                int z = array3D._depth;
                int l1 = array3D._length;

                int wz = w * z;

                int zJump = w * (h - 1);
                unsafe
                {
                    fixed (double* p1p = array3D.Data, p2p = arrayD.Data)
                    {

                        for (int y = 0; y < h; y++)
                        {
                            double* p1 = p1p + w * y;
                            double* p2 = p2p;

                            for (int zz = 0; zz < z; zz++)
                            {

                                for (int x = 0; x < w; x++, p2++, p1++)
                                    *p1 = *p1 + *p2;
                                p1 += zJump;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns one value per y: the sum of array3D values over every (x, z) where mask is
        /// positive, divided by totalMask. mask is walked like an XZ array with w values per z, and
        /// is re-read from its start for each y.
        /// </summary>
        public static VectorD GetAverageYForMask(ArrayD3D array3D, ArrayD mask)
        {
            int w = array3D._width;
            int h = array3D._height;
            int z = array3D._depth;
            int l1 = array3D._length;

            int wz = w * z;
            int zJump = w * (h - 1);
            VectorD averageVector = new VectorD(h);

            // totalMask is the rounded Sum of mask > 0d. It is computed once and used as the same
            // divisor for every entry of the vector.
            int totalMask = (int)Math.Round((mask > 0d).Sum());
            unsafe
            {
                fixed (double* p = averageVector.Data, pz = array3D.Data, pm = mask.Data)
                {
                    double* pWXY = p;

                    for (int y = 0; y < h; y++, pWXY++)
                    {
                        double* pz1 = pz + w * y;
                        double* pm1 = pm;
                        for (int zz = 0; zz < z; zz++)
                        {
                            for (int x = 0; x < w; x++, pm1++, pz1++)
                            {
                                if (*pm1 > 0)
                                    *pWXY = *pWXY + *pz1;
                            }
                            // Moves from the end of row y in one plane to row y of the next plane,
                            // keeping the mask pointer aligned with z.
                            pz1 += zJump;
                        }
                    }
                }
            }
            // Every element of the vector is divided by the shared mask count.
            averageVector /= (double)totalMask;

            return averageVector;
        }
        /// <summary>
        /// Float-mask form of GetAverageYForMask. It uses the same traversal, sums values where the
        /// float mask is above zero, and divides by the rounded Sum of mask &gt; 0f.
        /// </summary>
        public static VectorD GetAverageYForMask(ArrayD3D array3D, ArrayF mask)
        {
            int w = array3D._width;
            int h = array3D._height;
            int z = array3D._depth;
            int l1 = array3D._length;

            int wz = w * z;
            int zJump = w * (h - 1);
            VectorD averageVector = new VectorD(h);

            int totalMask = (int)Math.Round((mask > 0f).Sum());
            unsafe
            {
                fixed (double* p = averageVector.Data, pz = array3D.Data)
                {
                    fixed (float* pm = mask.Data)
                    {
                        double* pWXY = p;

                        for (int y = 0; y < h; y++, pWXY++)
                        {
                            double* pz1 = pz + w * y;
                            float* pm1 = pm;
                            for (int zz = 0; zz < z; zz++)
                            {
                                for (int x = 0; x < w; x++, pm1++, pz1++)
                                {
                                    if (*pm1 > 0f)
                                        *pWXY = *pWXY + *pz1;
                                }
                                pz1 += zJump;
                            }
                        }
                    }
                }
            }
            averageVector /= (double)totalMask;

            return averageVector;
        }

        /// <summary>
        /// Leaves every field at its default: _data is null and all dimensions are zero. ToString
        /// then reports NULL.
        /// </summary>
        public ArrayD3D() { }
        /// <summary>
        /// Allocates a fresh array of width*height*depth doubles, all zero. The comparison
        /// operators and GetSubArrayD3D rely on those zeros for positions they do not write.
        /// </summary>
        public ArrayD3D(int width, int height, int depth)
        {
            _width = width;
            _height = height;
            _depth = depth;
            _length = width * height * depth;

            _data = new double[_length];
        }

        /// <summary>
        /// Keeps the caller's array itself rather than a copy, so later writes through either
        /// reference are shared. Length comes from the dimensions, not from aData.Length.
        /// </summary>
        public ArrayD3D(int width, int height, int depth, double[] aData)
        {
            _width = width;
            _height = height;
            _depth = depth;
            _length = width * height * depth;

            _data = aData;
        }
        /// <summary>
        /// Converts ushort samples to doubles one by one, reading exactly width*height*depth values
        /// from aData; any extra values in aData are ignored.
        /// </summary>
        public ArrayD3D(int width, int height, int depth, ushort[] aData)
        {
            _width = width;
            _height = height;
            _depth = depth;
            _length = width * height * depth;

            _data = new double[_length];
            unsafe
            {
                fixed (ushort* ps = aData)
                {
                    fixed (double* pd = _data)
                    {
                        ushort* psb = ps;
                        double* pdb = pd;
                        for (int x = 0; x < _length; x++, psb++, pdb++)
                            *pdb = *psb;
                    }
                }
            }
        }
        /// <summary>
        /// Delegates to a four-argument constructor using the source's dimensions and data.
        /// </summary>
        public ArrayD3D(DataArray3D<ushort> dataArray3D) : this(dataArray3D.Width, dataArray3D.Height, dataArray3D.Depth, dataArray3D.Data)
        {
        }
        /// <summary>
        /// Clones the source data, so the new instance can be changed without affecting anArrayD3D.
        /// </summary>
        public ArrayD3D(ArrayD3D anArrayD3D) : this(anArrayD3D.Width, anArrayD3D.Height, anArrayD3D.Depth, (double[])anArrayD3D.Data.Clone())
        {
        }

        /// <summary>
        /// Writes a 12-byte header of three Int32 values (width, height, depth, in that order),
        /// then hands the data to ByteArrayHelper.DoubleArrayToFile with a size argument of
        /// 1024*1024*4. FileMode.Create replaces any existing file.
        /// </summary>
        public static void WriteToBinaryFile(string filePath, ArrayD3D array3D)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(array3D.Width);
                    writer.Write(array3D.Height);
                    writer.Write(array3D.Depth);

                    ByteArrayHelper.DoubleArrayToFile(writer, array3D.Data, 1024 * 1024 * 4);
                }
            }
        }

        /// <summary>
        /// Reads the header in the same order WriteToBinaryFile writes it, then reads the following
        /// length*8 bytes as doubles.
        /// </summary>
        public static ArrayD3D LoadFromBinaryFile(string filePath)
        {
            ArrayD3D array = null;
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    int width = reader.ReadInt32();
                    int height = reader.ReadInt32();
                    int depth = reader.ReadInt32();
                    // Negative dimensions are rejected before any size is computed from them.
                    if (width < 0 || height < 0 || depth < 0)
                        throw new InvalidDataException(string.Format("Invalid dimensions {0} x {1} x {2} in '{3}'", width, height, depth, filePath));
                    // The byte count is computed in long so a large header cannot overflow int.
                    // For example, 1000 × 1000 × 300 doubles need 2,400,000,000 bytes, which is
                    // more than int.MaxValue, so that header is rejected. A count larger than the
                    // bytes left after the header is rejected too.
                    long longBytesLength = (long)width * height * depth * sizeof(double);
                    if (longBytesLength > int.MaxValue || longBytesLength > stream.Length - stream.Position)
                        throw new InvalidDataException(string.Format("Dimensions {0} x {1} x {2} do not match the data in '{3}'", width, height, depth, filePath));
                    int length = width * height * depth;
                    int bytesLength = length * 8;
                    byte[] bytes = new byte[bytesLength];
                    reader.Read(bytes, 0, bytesLength);
                    double[] data = new double[length];
                    // Buffer.BlockCopy reinterprets the raw bytes as doubles in the machine's byte
                    // order.
                    Buffer.BlockCopy(bytes, 0, data, 0, bytesLength);

                    array = new ArrayD3D(width, height, depth, data);
                }
            }
            return array;
        }
        /// <summary>
        /// Writes only the doubles, with no dimensions, so reading the file back needs width and
        /// height supplied, as ReadFromDoubleFile requires.
        /// </summary>
        public static void WriteToDoubleFile(string filePath, ArrayD3D array3d, int bufferSize = 4194304)
        {
            ByteArrayHelper.DoubleArrayToFile(filePath, array3d.Data, bufferSize);
        }

        public static ArrayD3D ReadFromDoubleFile(string filePath, int width, int height, int bufferSize = 4194304)
        {
            ArrayD3D array3D = null;
            double[] data = ByteArrayHelper.FileToDoubleArray(filePath, bufferSize);
            if (data != null)
            {
                // Depth is the number of whole planes that fit. For example, 1,000,010 values with
                // width and height 100 give depth 100 and leftOver 10. The warning is raised, but
                // the full array, extra values included, is still stored, so Data.Length exceeds
                // Length.
                int depth = data.Length / (width * height);
                int leftOver = data.Length % (width * height);
                if (leftOver > 0)
                    RapidMessenger.Warning(string.Format("DataArray3D<ushort> FileToDoubleArray({0},{1},{2}) data.Length: {3} leftOver: {4}", filePath, width, height, data.Length, leftOver));
                array3D = new ArrayD3D(width, height, depth, data);
            }
            return array3D;
        }
        /// <summary>
        /// Same depth inference for 16-bit samples. Here the ushort constructor converts only
        /// Length values, so the leftovers are dropped.
        /// </summary>
        public static ArrayD3D ReadFromUint16File(string filePath, int width, int height, int bufferSize = 4194304)
        {
            ArrayD3D array3D = null;
            ushort[] data = ByteArrayHelper.FileToUint16Array(filePath, bufferSize);
            if (data != null)
            {
                int depth = data.Length / (width * height);
                int leftOver = data.Length % (width * height);
                if (leftOver > 0)
                    RapidMessenger.Warning(String.Format("DataArray3D<ushort> ReadFromUint16File({0},{1},{2}) data.Length: {3} leftOver: {4}", filePath, width, height, data.Length, leftOver));
                array3D = new ArrayD3D(width, height, depth, data);
            }
            return array3D;
        }

        /// <summary>
        /// Element-wise sum into a new array shaped like a. b is read for a.Length values without
        /// any check of its size or shape.
        /// </summary>
        public static unsafe ArrayD3D operator +(ArrayD3D a, ArrayD3D b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;

            fixed (double* pf = arrayD.Data, pa = a.Data, pb = b.Data)
            {
                double* pfy = pf;
                double* pay = pa;
                double* pby = pb;

                for (int x = 0; x < xyz; x++, pfy++, pay++, pby++)
                    *pfy = *pay + *pby;
            }

            return arrayD;
        }
        /// <summary>
        /// Element-wise difference a - b into a new array shaped like a, with b read for a.Length
        /// values.
        /// </summary>
        public static unsafe ArrayD3D operator -(ArrayD3D a, ArrayD3D b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    fixed (double* pb = b.Data)
                    {
                        double* pfy = pf;
                        double* pay = pa;
                        double* pby = pb;
                        for (int x = 0; x < xyz; x++, pfy++, pay++, pby++)
                            *pfy = *pay - *pby;
                    }
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Element-wise product into a new array shaped like a; this is not a matrix product.
        /// </summary>
        public static unsafe ArrayD3D operator *(ArrayD3D a, ArrayD3D b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    fixed (double* pb = b.Data)
                    {
                        double* pfy = pf;
                        double* pay = pa;
                        double* pby = pb;
                        for (int x = 0; x < xyz; x++, pfy++, pay++, pby++)
                            *pfy = *pay * *pby;
                    }
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Element-wise quotient a / b. Division by a zero element follows double rules and gives
        /// infinity or NaN, with no exception.
        /// </summary>
        public static unsafe ArrayD3D operator /(ArrayD3D a, ArrayD3D b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    fixed (double* pb = b.Data)
                    {
                        double* pfy = pf;
                        double* pay = pa;
                        double* pby = pb;
                        for (int x = 0; x < xyz; x++, pfy++, pay++, pby++)
                            *pfy = *pay / *pby;
                    }
                }
            }

            return arrayD;
        }

        /// <summary>
        /// Adds the scalar b to every element, returning a new array and leaving a unchanged.
        /// </summary>
        public static unsafe ArrayD3D operator +(ArrayD3D a, double b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    double* pfy = pf;
                    double* pay = pa;

                    for (int x = 0; x < xyz; x++, pfy++, pay++)
                        *pfy = *pay + b;
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Subtracts the scalar b from every element into a new array.
        /// </summary>
        public static unsafe ArrayD3D operator -(ArrayD3D a, double b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    double* pfy = pf;
                    double* pay = pa;

                    for (int x = 0; x < xyz; x++, pfy++, pay++)
                        *pfy = *pay - b;
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Multiplies every element by the scalar b into a new array.
        /// </summary>
        public static unsafe ArrayD3D operator *(ArrayD3D a, double b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data, pa = a.Data)
            {
                double* pfy = pf;
                double* pay = pa;

                for (int x = 0; x < xyz; x++, pfy++, pay++)
                    *pfy = *pay * b;
            }

            return arrayD;
        }
        /// <summary>
        /// Divides every element by the scalar b into a new array. A zero b follows double rules
        /// rather than throwing.
        /// </summary>
        public static unsafe ArrayD3D operator /(ArrayD3D a, double b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    double* pfy = pf;
                    double* pay = pa;

                    for (int x = 0; x < xyz; x++, pfy++, pay++)
                        *pfy = *pay / b;
                }
            }

            return arrayD;
        }

        /// <summary>
        /// Negates every element into a new array.
        /// </summary>
        public static unsafe ArrayD3D operator -(ArrayD3D a)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    double* pfy = pf;
                    double* pay = pa;

                    for (int x = 0; x < xyz; x++, pfy++, pay++)
                        *pfy = -*pay;
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Mask of 1.0 where a is below b, and the constructor's zero elsewhere. NaN elements
        /// compare false and get 0.
        /// </summary>
        public static unsafe ArrayD3D operator <(ArrayD3D a, double b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    double* pfy = pf;
                    double* pay = pa;

                    for (int x = 0; x < xyz; x++, pfy++, pay++)
                        if (*pay < b)
                            *pfy = 1.0;
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Mask of 1.0 where a is above the scalar b, and 0 elsewhere.
        /// </summary>
        public static unsafe ArrayD3D operator >(ArrayD3D a, double b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    double* pfy = pf;
                    double* pay = pa;

                    for (int x = 0; x < xyz; x++, pfy++, pay++)
                        if (*pay > b)
                            *pfy = 1.0;
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Mask of 1.0 where a exceeds b at the same flat index, and 0 elsewhere.
        /// </summary>
        public static unsafe ArrayD3D operator >(ArrayD3D a, ArrayD3D b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    fixed (double* pb = b.Data)
                    {
                        double* pfy = pf;
                        double* pay = pa;
                        double* pby = pb;

                        for (int x = 0; x < xyz; x++, pfy++, pay++, pby++)
                            if (*pay > *pby)
                                *pfy = 1.0;
                    }
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Mask of 1.0 where a is below b at the same flat index, and 0 elsewhere.
        /// </summary>
        public static unsafe ArrayD3D operator <(ArrayD3D a, ArrayD3D b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    fixed (double* pb = b.Data)
                    {
                        double* pfy = pf;
                        double* pay = pa;
                        double* pby = pb;

                        for (int x = 0; x < xyz; x++, pfy++, pay++, pby++)
                            if (*pay < *pby)
                                *pfy = 1.0;
                    }
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Returns an equality mask, not a bool. This is why reference tests against null elsewhere
        /// cast to object first.
        /// </summary>
        public static unsafe ArrayD3D operator ==(ArrayD3D a, ArrayD3D b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    fixed (double* pb = b.Data)
                    {
                        double* pfy = pf;
                        double* pay = pa;
                        double* pby = pb;

                        for (int x = 0; x < xyz; x++, pfy++, pay++, pby++)
                            if (*pay == *pby)
                                *pfy = 1.0;
                    }
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Mask of 1.0 where an element exactly equals the scalar b. Doubles are compared without
        /// tolerance.
        /// </summary>
        public static unsafe ArrayD3D operator ==(ArrayD3D a, double b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    double* pfy = pf;
                    double* pay = pa;

                    for (int x = 0; x < xyz; x++, pfy++, pay++)
                        if (*pay == b)
                            *pfy = 1.0;
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Mask of 1.0 where an element differs from b. NaN != b is always true, so NaN elements
        /// get 1.
        /// </summary>
        public static unsafe ArrayD3D operator !=(ArrayD3D a, double b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    double* pfy = pf;
                    double* pay = pa;

                    for (int x = 0; x < xyz; x++, pfy++, pay++)
                        if (*pay != b)
                            *pfy = 1.0;
                }
            }

            return arrayD;
        }
        /// <summary>
        /// Mask of 1.0 where a and b differ at the same flat index, and 0 elsewhere.
        /// </summary>
        public static unsafe ArrayD3D operator !=(ArrayD3D a, ArrayD3D b)
        {
            ArrayD3D arrayD = new ArrayD3D(a._width, a._height, a._depth);
            int xyz = a.Length;
            fixed (double* pf = arrayD.Data)
            {
                fixed (double* pa = a.Data)
                {
                    fixed (double* pb = b.Data)
                    {
                        double* pfy = pf;
                        double* pay = pa;
                        double* pby = pb;

                        for (int x = 0; x < xyz; x++, pfy++, pay++, pby++)
                            if (*pay != *pby)
                                *pfy = 1.0;
                    }
                }
            }

            return arrayD;
        }
        /// <summary>
        /// True if the first a.Length values of both arrays are equal. Dimensions are not compared,
        /// so a 2 × 3 × 1 array and a 3 × 2 × 1 array with the same values count as equal. The loop
        /// stops at the first mismatch, and since NaN never equals itself, any NaN makes the result
        /// false.
        /// </summary>
        public static unsafe Boolean Compare(ArrayD3D a, ArrayD3D b)
        {
            int size = a.Length;
            Boolean theSame = true;

            fixed (double* ap = a.Data)
            {
                fixed (double* bp = b.Data)
                {
                    double* aip = ap;
                    double* bip = bp;
                    for (int x = 0; x < size; x++, aip++, bip++)
                    {
                        if (!(*aip == *bip))
                        {
                            theSame = false;
                            break;
                        }
                    }
                }
            }
            return theSame;

        }
        /// <summary>
        /// A null obj, or one that is not an ArrayD3D, gives false; the cast to object keeps the
        /// null test a reference comparison. Otherwise the result comes from Compare.
        /// </summary>
        public override bool Equals(object obj)
        {
            ArrayD3D arrayD = obj as ArrayD3D;
            if ((object)arrayD == null)
                return false;

            return Compare(this, arrayD);
        }
    }
}
