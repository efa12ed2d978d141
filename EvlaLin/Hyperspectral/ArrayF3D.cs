/*
 * Stores a hyperspectral cube as one flat float array with x varying fastest, then y, then z, so
 * each z plane is a contiguous block of Width*Height values. Static methods turn the cube into
 * two-dimensional ArrayF results: single planes, XZ and ZY transects, and averages and sample
 * standard deviations along one axis. Other static methods apply an ArrayF element-wise to every
 * plane or column in place, or build an RGB bitmap from three transects. Most of these walk the
 * data with pinned pointers and depend on that layout to step through memory without recomputing
 * indexes, so callers must pass offsets and companion arrays sized to match. Constructors, binary
 * readers and writers, and element-wise operators produce new cubes, and the comparison operators
 * return 1/0 mask cubes instead of booleans.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using EvlaLin.IO;
using EvlaLin.MathAndStats;

namespace EvlaLin.Hyperspectral
{
    [Serializable]
    public class ArrayF3D
    {
        /// <summary>
        /// Element (x, y, z) sits at x + Width*(y + z*Height). When the cube is built from a
        /// float[], this field holds the caller's array itself, so changes through either one are
        /// seen by both.
        /// </summary>
        float[] _data;
        int _height = 0;
        /// <summary>
        /// Computed by the constructors as Width*Height*Depth rather than read from _data.Length.
        /// The float-file reader can leave _data longer than this value.
        /// </summary>
        int _length = 0;
        int _width = 0;
        int _depth = 0;

        //============================ProperTies=============================

        public float[] Data => _data;
        public int Width => _width;
        public int Height => _height;
        public int Depth => _depth;
        public int Length => _length;
        /// <summary>
        /// The parameterless constructor leaves all three dimensions at zero and _data null, so
        /// Valid is false for such an instance.
        /// </summary>
        public bool Valid => Width > 0 && Height > 0 && Depth > 0;

        /// <summary>
        /// Indexes straight into the flat storage. This suits loops that run over all Length
        /// elements in storage order.
        /// </summary>
        public float this[int anIndex]
        {
            get => _data[anIndex];
            set => _data[anIndex] = value;
        }

        /// <summary>
        /// Maps the coordinate through Coord2Ind. No per-axis range check is made, so a coordinate
        /// past one axis silently lands in a neighbouring row or plane.
        /// </summary>
        public float this[int x, int y, int z]
        {
            get => _data[Coord2Ind(x, y, z)];
            set => _data[Coord2Ind(x, y, z)] = value;
        }

        /// <summary>
        /// For example, with Width 10 and Height 4, the point (3, 2, 1) maps to 3 + 10*(2 + 1*4) =
        /// 63.
        /// </summary>
        public int Coord2Ind(int x, int y, int z)
        {
            return (x + _width * (y + z * _height));
        }

        /// <summary>
        /// This is the inverse of Coord2Ind. With Width 10 and Height 4, index 63 gives x = 63 % 10
        /// = 3, y = (63/10) % 4 = 2 and z = 63/40 = 1.
        /// </summary>
        public void Ind2Coord(int index, out int x, out int y, out int z)
        {
            x = (index) % (_width);
            y = (index / _width) % _height;
            z = index / (_width * _height);
        }

        public override string ToString()
        {
            string aString = "";
            // The byte figure is Length times the 4-byte size of a float, formatted by
            // RapidNiceUnits. A null Data prints NULL instead.
            aString += (_data == null) ? "NULL" : $" {_width} x {_height} x {_depth} size: {_length} ({RapidNiceUnits.GetNiceByteString(_length * (System.Runtime.InteropServices.Marshal.SizeOf<float>()))})";
            return aString;
        }

        //============================public static functions=============================

        public static unsafe ArrayF ToXyAverageArrayF(ArrayF3D array3D)
        {
            // Averages along z, so each output pixel (x, y) is the mean of its Depth values.
            // Returns null when the cube is null or has zero width or height.
            ArrayF arrayF = null;
            // The cast to object is required because == and != are overloaded for ArrayF3D to
            // return mask cubes, so comparing with null directly would not yield a bool.
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int idx = width * height;
                arrayF = new ArrayF(width, height);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    // arrP3d is not reset between planes and runs through the whole array in
                    // storage order. arrPf restarts at the first pixel for each plane, so every
                    // plane adds onto the same Width*Height sums.
                    float* arrP3d = arrayPtr3d;
                    for (int z = 0; z < depth; z++)
                    {
                        float* arrPf = arrayPtrF;
                        for (int xy = 0; xy < idx; xy++, arrPf++, arrP3d++)
                        {
                            *arrPf += *arrP3d;
                        }
                    }
                }
                // The division uses ArrayF's operator and runs only after all planes are summed.
                // For example, values 2, 4 and 9 at one pixel over Depth 3 give 15/3 = 5.
                arrayF /= depth;
            }
            return arrayF;
        }

        /// <summary>
        /// Averages rows yStart through yStart+yLength-1 for each (x, z), giving a Width x Depth
        /// array in which row z holds the means for plane z. The caller must keep this row range
        /// inside 0..Height-1, because the pointer offsets assume it.
        /// </summary>
        public static unsafe ArrayF ToXzAverageArrayF(ArrayF3D array3D, int yStart, int yLength)
        {
            ArrayF arrayF = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int idx = width * height;
                int yEnd = yStart + yLength;
                arrayF = new ArrayF(width, depth);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    float* arrP3d = arrayPtr3d;
                    float* arrPf = arrayPtrF;
                    for (int z = 0; z < depth; z++)
                    {
                        // Moves the pointer to row yStart of plane z. Rows within a plane are
                        // adjacent, so the inner loops then read the selected rows contiguously.
                        arrP3d = arrayPtr3d + (yStart * width) + (width * height * z);
                        for (int y = yStart; y < yEnd; y++)
                        {
                            // Each selected row restarts at output row z, so all rows of one plane
                            // accumulate into the same Width sums.
                            arrPf = arrayPtrF + (z * width);
                            for (int x = 0; x < width; x++, arrP3d++, arrPf++)
                            {
                                *arrPf += *arrP3d;
                            }
                        }
                    }
                }
                // For example, with yLength 3 and values 1, 2 and 6 at one (x, z), the sum 9
                // becomes the mean 3.
                arrayF /= yLength;
            }
            return arrayF;
        }

        /// <summary>
        /// Averages over all Height rows for each (x, z), producing a Width x Depth array. The loop
        /// order z, y, x matches the storage order, so arrP3d simply advances through the whole
        /// array.
        /// </summary>
        public static unsafe ArrayF ToXzAverageArrayF(ArrayF3D array3D)
        {
            ArrayF arrayF = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int idx = width * height;
                arrayF = new ArrayF(width, depth);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    float* arrP3d = arrayPtr3d;
                    float* arrPf = arrayPtrF;
                    for (int z = 0; z < depth; z++)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            // Each row of plane z is added onto output row z, so the Height rows
                            // collapse into one row of sums per plane.
                            arrPf = arrayPtrF + (z * width);
                            for (int x = 0; x < width; x++, arrP3d++, arrPf++)
                            {
                                *arrPf += *arrP3d;
                            }
                        }
                    }
                }
                arrayF /= height;
            }
            return arrayF;
        }

        /// <summary>
        /// Computes the sample standard deviation along z for each pixel: squared deviations from
        /// average are summed, divided by Depth-1, then square-rooted. average must hold
        /// Width*Height values in x-then-y order, normally the result of ToXyAverageArrayF on the
        /// same cube.
        /// </summary>
        public static unsafe ArrayF ToXyStandardDeviationArrayF(ArrayF3D array3D, ArrayF average)
        {
            ArrayF arrayF = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int idx = width * height;
                arrayF = new ArrayF(width, height);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data, arrayAvg = average.Data)
                {
                    float* arrP3d = arrayPtr3d;
                    for (int z = 0; z < depth; z++)
                    {
                        // Both the output pointer and the mean pointer restart for each plane, so
                        // pixel (x, y) of every plane is compared with the same mean.
                        float* arrPf = arrayPtrF;
                        float* arrAvg = arrayAvg;
                        for (int xy = 0; xy < idx; xy++, arrPf++, arrAvg++, arrP3d++)
                        {
                            *arrPf += (*arrP3d - *arrAvg) * (*arrP3d - *arrAvg);
                        }
                    }
                }
                // For example, values 2, 4 and 9 with mean 5 give 9 + 1 + 16 = 26, which divided
                // by 2 is 13, and the square root is about 3.61.
                arrayF /= depth - 1;
                ArrayF.SquareRootOfEachValue(arrayF);        // sqrt the sumsquareddiff
            }
            return arrayF;
        }

        /// <summary>
        /// Computes the sample standard deviation over all rows for each (x, z), dividing by
        /// Height-1. average is read as row z of Width values, so it should be the Width x Depth
        /// result of ToXzAverageArrayF on the same cube.
        /// </summary>
        public static unsafe ArrayF ToXzStandardDeviationArrayF(ArrayF3D array3D, ArrayF average)
        {
            ArrayF arrayF = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int idx = width * height;
                arrayF = new ArrayF(width, depth);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data, arrayAvg = average.Data)
                {
                    float* arrP3d = arrayPtr3d;
                    float* arrPf = arrayPtrF;
                    float* arrAvg = arrayAvg;
                    for (int z = 0; z < depth; z++)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            // The output pointer and the mean pointer restart at row z for each y,
                            // while the cube pointer keeps advancing through the plane.
                            arrPf = arrayPtrF + (z * width);
                            arrAvg = arrayAvg + (z * width);
                            for (int x = 0; x < width; x++, arrP3d++, arrPf++, arrAvg++)
                            {
                                *arrPf += (*arrP3d - *arrAvg) * (*arrP3d - *arrAvg);
                            }
                        }
                    }
                }
                arrayF /= height - 1;
                ArrayF.SquareRootOfEachValue(arrayF);        // sqrt the sumsquareddiff
            }
            return arrayF;
        }

        /// <summary>
        /// Computes the sample standard deviation over rows yStart through yStart+yLength-1 only,
        /// dividing by yLength-1. average should come from ToXzAverageArrayF with the same yStart
        /// and yLength so the means match the rows summed here.
        /// </summary>
        public static unsafe ArrayF ToXzStandardDeviationArrayF(ArrayF3D array3D, ArrayF average, int yStart, int yLength)
        {
            ArrayF arrayF = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int idx = width * height;
                int yEnd = yStart + yLength;
                arrayF = new ArrayF(width, depth);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data, arrayAvg = average.Data)
                {
                    float* arr3d = arrayPtr3d;
                    float* arrPf = arrayPtrF;
                    float* arrAvg = arrayAvg;
                    for (int z = 0; z < depth; z++)
                    {
                        // Moves the pointer to row yStart of plane z, since the selected rows of
                        // consecutive planes are separated by the unselected rows in between.
                        arr3d = arrayPtr3d + (yStart * width) + (idx * z);
                        for (int y = yStart; y < yEnd; y++)
                        {
                            arrPf = arrayPtrF + (z * width);
                            arrAvg = arrayAvg + (z * width);
                            for (int x = 0; x < width; x++, arr3d++, arrPf++, arrAvg++)
                            {
                                *arrPf += (*arr3d - *arrAvg) * (*arr3d - *arrAvg);
                            }
                        }
                    }
                }
                arrayF /= yLength - 1;
                ArrayF.SquareRootOfEachValue(arrayF);        // sqrt the sumsquareddiff
            }
            return arrayF;
        }

        /// <summary>
        /// Averages only planes startZ through startZ+count-1. The guard returns null when startZ
        /// is at or beyond Depth or when the range would end past Depth; for example, Depth 10 with
        /// startZ 8 and count 3 reaches 11 and yields null.
        /// </summary>
        public static unsafe ArrayF ToXyAverageArrayF(ArrayF3D array3D, int startZ, int count)
        {
            ArrayF arrayF = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0 && startZ < array3D._depth && !(count + startZ > array3D._depth))
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int idx = width * height;
                arrayF = new ArrayF(width, height);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    // Begins at the first element of plane startZ. From there the planes in the
                    // range are contiguous, so the pointer just keeps advancing.
                    float* arrP3d = arrayPtr3d + (idx * startZ);
                    for (int z = 0; z < count; z++)
                    {
                        float* arrPf = arrayPtrF;
                        for (int xy = 0; xy < idx; xy++, arrPf++, arrP3d++)
                        {
                            *arrPf += *arrP3d;
                        }
                    }
                }
                arrayF /= count;
            }
            return arrayF;
        }

        /// <summary>
        /// Extracts the slice at column x as a Depth x Height array, where output row y lists the
        /// values of pixel (x, y) for z = 0 to Depth-1. x must lie within 0..Width-1.
        /// </summary>
        public static unsafe ArrayF ToZyArrayF(ArrayF3D array3D, int x)
        {
            ArrayF transectZy = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int zWidth = width * depth;
                int zJump = width * height;
                transectZy = new ArrayF(depth, height);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrTransect = transectZy.Data)
                {
                    float* arr3d = arrayPtr3d + x;
                    float* arrTransect = arrayPtrTransect;
                    for (int y = 0; y < height; y++)
                    {
                        // Moves to pixel (x, y) in plane 0; each step of zJump = Width*Height then
                        // reaches the same pixel in the next plane. With Width 10, Height 4, x 3
                        // and y 2, the offsets read are 23, 63, 103 and so on.
                        arr3d = arrayPtr3d + x + (width * y);
                        for (int z = 0; z < depth; z++, arrTransect++, arr3d += zJump)
                        {
                            *arrTransect = *arr3d;
                        }
                    }
                }
            }
            return transectZy;
        }

        /// <summary>
        /// Extracts the slice at row y as a Depth x Width array, where output row x lists the
        /// values of pixel (x, y) for every z. y must lie within 0..Height-1.
        /// </summary>
        public static unsafe ArrayF ToZxArrayF(ArrayF3D array3D, int y)
        {
            ArrayF transectZx = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int zWidth = width * depth;
                int zJump = width * height;
                transectZx = new ArrayF(depth, width);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrTransect = transectZx.Data)
                {
                    float* arr3d = arrayPtr3d + (width * y);
                    float* arrTransect = arrayPtrTransect;
                    for (int x = 0; x < width; x++)
                    {
                        // Starts at pixel (x, y) in plane 0 and steps by a whole plane per z, so
                        // one output row is filled with the values of that pixel across all
                        // planes.
                        arr3d = arrayPtr3d + (width * y) + x;
                        for (int z = 0; z < depth; z++, arrTransect++, arr3d += zJump)
                        {
                            *arrTransect = *arr3d;
                        }
                    }
                }
            }
            return transectZx;
        }

        /// <summary>
        /// Builds a false-colour image from the rows yR, yG and yB, each taken as a ZX transect.
        /// The bitmap is therefore Depth pixels wide and Width pixels tall, and each image row
        /// corresponds to one x.
        /// </summary>
        public static unsafe Bitmap ToBitmap(ArrayF3D array3D, int yR, int yG, int yB)
        {
            Bitmap bitmap = null;
            if ((object)array3D != null)
            {
                ArrayF arrR = ToZxArrayF(array3D, yR);
                ArrayF arrG = ToZxArrayF(array3D, yG);
                ArrayF arrB = ToZxArrayF(array3D, yB);
                // The pixel loop below reads Depth*Width bytes from each of these arrays, in the
                // same row-major order as the transects and the bitmap rows.
                byte[] arrRByte = ArrayF.GetBytesScaled(arrR);
                byte[] arrGByte = ArrayF.GetBytesScaled(arrG);
                byte[] arrBByte = ArrayF.GetBytesScaled(arrB);

                int newW = array3D.Depth;
                int newH = array3D.Width;
                if (newW > 0 && newH > 0)
                {
                    bitmap = new Bitmap(newW, newH, PixelFormat.Format24bppRgb);
                    BitmapData bmd = bitmap.LockBits(new Rectangle(0, 0, newW, newH), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    int bitmapStride = bmd.Stride;
                    // Bitmap rows are padded to Stride bytes, so this many bytes are skipped at
                    // the end of each row. For example, a width of 5 uses 15 bytes, the stride is
                    // 16, and 1 byte is skipped.
                    int strideDiff = bitmapStride - newW * 3;

                    fixed (byte* srcRptr = arrRByte, srcGptr = arrGByte, srcBptr = arrBByte)
                    {
                        byte* srcRp = srcRptr;
                        byte* srcGp = srcGptr;
                        byte* srcBp = srcBptr;
                        // A Format24bppRgb pixel is stored in memory as blue, green, red, which is
                        // why red is written at offset 2 and blue at offset 0.
                        byte* trgPtr = (byte*)bmd.Scan0.ToPointer();
                        for (int y = 0; y < newH; y++)
                        {
                            for (int x = 0; x < newW; x++, trgPtr += 3, srcRp++, srcGp++, srcBp++)
                            {
                                *(trgPtr + 2) = *srcRp;
                                *(trgPtr + 1) = *srcGp;
                                *(trgPtr + 0) = *srcBp;
                            }
                            trgPtr += strideDiff;
                        }
                    }
                    // Releases the lock so the pixels written through Scan0 belong to the returned
                    // bitmap.
                    bitmap.UnlockBits(bmd);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Copies row y of every plane into a Width x Depth array, so output row z is row y of
        /// plane z. This gives the same values as ToZxArrayF, laid out transposed.
        /// </summary>
        public static unsafe  ArrayF ToXzArrayF(ArrayF3D array3D, int y)
        {
            ArrayF transectXz = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int zWidth = width * depth;
                // After one row of Width values the pointer sits at row y+1 of the same plane, and
                // adding Width*(Height-1) moves it to row y of the next plane. With Width 10,
                // Height 4 and y 2, it goes 20 to 30 and then jumps to 60, the start of row 2 in
                // plane 1.
                int zJump = width * (height - 1);
                transectXz = new ArrayF(width, depth);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrTransect = transectXz.Data)
                {
                    float* arr3d = arrayPtr3d + width * y;
                    float* arrTransect = arrayPtrTransect;
                    for (int z = 0; z < depth; z++)
                    {
                        for (int x = 0; x < width; x++, arrTransect++, arr3d++)
                        {
                            *arrTransect = *arr3d;
                        }
                        arr3d += zJump;
                    }
                }
            }
            return transectXz;
        }

        /// <summary>
        /// Copies the box that starts at (xOffset, yOffset, zOffset) with the given counts into a
        /// new xCount x yCount x zCount cube. Each offset plus its count must fit within the source
        /// dimensions, and array3D must not be null.
        /// </summary>
        public static unsafe ArrayF3D GetSubArrayF3D(ArrayF3D array3D, int xOffset, int xCount, int yOffset, int yCount, int zOffset, int zCount)
        {
            ArrayF3D subArray3D = new ArrayF3D(xCount, yCount, zCount);
            int width = array3D.Width;
            int height = array3D.Height;
            int depth = array3D.Depth;
            int xEnd = xOffset + xCount;
            int yEnd = yOffset + yCount;
            int zEnd = zOffset + zCount;

            int widthSub = subArray3D.Width;
            int heightSub = subArray3D.Height;
            int depthSub = subArray3D.Depth;
            int xStartSub = 0;
            int yStartSub = 0;
            int zStartSub = 0;
            fixed (float* arrayPtr3d = array3D.Data, arrayPtrSub = subArray3D.Data)
            {
                float* arr3d = arrayPtr3d;
                float* arrSub = arrayPtrSub;
                for (int z = zOffset; z < zEnd; z++, zStartSub++)
                {
                    yStartSub = 0;
                    for (int y = yOffset; y < yEnd; y++, yStartSub++)
                    {
                        // Both pointers are recomputed per row from coordinates. For example, with
                        // a source Width 10 and Height 4, xOffset 2, y 1 and z 0 start at source
                        // index 2 + 10*(1 + 0) = 12.
                        arr3d = arrayPtr3d + xOffset + width * (y + z * height);
                        arrSub = arrayPtrSub + widthSub * (yStartSub + zStartSub * heightSub);
                        // The new cube starts zero-filled, so the += below acts as a plain copy.
                        for (int x = xOffset; x < xEnd; x++, arr3d++, arrSub++)
                        {
                            *arrSub += *arr3d;
                        }
                    }
                }
            }
            return subArray3D;
        }

        /// <summary>
        /// Narrows each double to float, giving a cube with the same dimensions. Precision beyond
        /// float is lost, and magnitudes beyond float's range become infinity.
        /// </summary>
        public static unsafe ArrayF3D FromArrayD3D(ArrayD3D arrayD3D)
        {
            ArrayF3D arrayF3D = new ArrayF3D(arrayD3D.Width, arrayD3D.Height, arrayD3D.Depth);
            int length = arrayD3D.Length;
            fixed (double* arrayD3DPtr = arrayD3D.Data)
            {
                fixed (float* arrayF3DPtr = arrayF3D.Data)
                {
                    double* arrD = arrayD3DPtr;
                    float* arrF = arrayF3DPtr;
                    for (int i = 0; i < length; i++, arrD++, arrF++)
                    {
                        *arrF = (float)*arrD;
                    }
                }
            }
            return arrayF3D;
        }

        /// <summary>
        /// Copies plane z into a new Width x Height array. z must lie within 0..Depth-1, since it
        /// only sets the pointer offset idx*z.
        /// </summary>
        public static unsafe ArrayF ToXyArrayF(ArrayF3D array3D, int z)
        {
            ArrayF arrayF = null;
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int length = array3D._length;
                int idx = width * height;
                arrayF = new ArrayF(width, height);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    float* arrPf = arrayPtrF;
                    float* arrP3d = arrayPtr3d + (idx * z);
                    for (int xy = 0; xy < idx; xy++, arrPf++, arrP3d++)
                    {
                        *arrPf = *arrP3d;
                    }
                }
            }
            return arrayF;
        }

        /// <summary>
        /// WARNING: No division by 0 checks for speed, removed to speed up process. Need to pay attention to precision when really small values.
        /// </summary>
        public static unsafe void XyDivArrayF(ArrayF3D array3D, ArrayF arrayF)
        {
            // Divides every plane element-wise by arrayF in place, modifying the cube passed in.
            // arrayF must hold Width*Height values in x-then-y order, because its pointer restarts
            // for each plane.
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int idx = width * height;
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    float* arrP3d = arrayPtr3d;
                    for (int z = 0; z < depth; z++)
                    {
                        float* arrPf = arrayPtrF;
                        for (int xy = 0; xy < idx; xy++, arrPf++, arrP3d++)
                        {
                            *arrP3d /= *arrPf;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Multiplies every plane element-wise by arrayF in place. arrayF must hold Width*Height
        /// values and is reapplied from its first element for each z.
        /// </summary>
        public static unsafe void XyMultArrayF(ArrayF3D array3D, ArrayF arrayF)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int idx = width * height;
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    float* arrP3d = arrayPtr3d;
                    for (int z = 0; z < depth; z++)
                    {
                        float* arrPf = arrayPtrF;
                        for (int xy = 0; xy < idx; xy++, arrPf++, arrP3d++)
                        {
                            *arrP3d *= *arrPf;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts arrayF from every plane in place, pixel by pixel. arrayF must hold
        /// Width*Height values and is reused for each plane.
        /// </summary>
        public static unsafe void XySubArrayF(ArrayF3D array3D, ArrayF arrayF)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int idx = width * height;
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    float* arrP3d = arrayPtr3d;
                    for (int z = 0; z < depth; z++)
                    {
                        float* arrPf = arrayPtrF;
                        for (int xy = 0; xy < idx; xy++, arrPf++, arrP3d++)
                        {
                            *arrP3d -= *arrPf;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// WARNING: No division by 0 checks for speed, removed to speed up process. Need to pay attention to precision when really small values.
        /// </summary>
        public static unsafe void XzDivArrayF(ArrayF3D array3D, ArrayF arrayF)
        {
            // Divides each row in place by a Width x Depth array, so element (x, z) of arrayF
            // divides pixel (x, y) of plane z for every y.
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int xzWidth = width * depth;
                // After each row the pointer moves to the same row of the next plane, and BfPtr
                // restarts for each y so every row reuses the whole Width x Depth divisor. For
                // example, with Width 10 and Height 4 the jump is 30.
                int zJump = width * (height - 1);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    float* arrP3d = null;
                    for (int y = 0; y < height; y++)
                    {
                        arrP3d = arrayPtr3d + (width * y);
                        float* BfPtr = arrayPtrF;
                        for (int z = 0; z < depth; z++)
                        {
                            for (int x = 0; x < width; x++, BfPtr++, arrP3d++)
                            {
                                *arrP3d /= *BfPtr;
                            }
                            arrP3d += zJump;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Multiplies in place by a Width x Depth array, where element (x, z) scales pixel (x, y)
        /// of plane z for every y. The traversal is the same as in XzDivArrayF.
        /// </summary>
        public static unsafe void XzMultArrayF(ArrayF3D array3D, ArrayF arrayF)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int xzWidth = width * depth;
                int zJump = width * (height - 1);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    float* arrP3d = null;
                    for (int y = 0; y < height; y++)
                    {
                        arrP3d = arrayPtr3d + (width * y);
                        float* BfPtr = arrayPtrF;
                        for (int z = 0; z < depth; z++)
                        {
                            for (int x = 0; x < width; x++, BfPtr++, arrP3d++)
                            {
                                *arrP3d *= *BfPtr;
                            }
                            arrP3d += zJump;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts a Width x Depth array in place, with element (x, z) taken from pixel (x, y) of
        /// plane z for every row y.
        /// </summary>
        public static unsafe void XzSubArrayF(ArrayF3D array3D, ArrayF arrayF)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int xzWidth = width * depth;
                int zJump = width * (height - 1);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    float* arrP3d = null;
                    for (int y = 0; y < height; y++)
                    {
                        arrP3d = arrayPtr3d + (width * y);
                        float* BfPtr = arrayPtrF;
                        for (int z = 0; z < depth; z++)
                        {
                            for (int x = 0; x < width; x++, BfPtr++, arrP3d++)
                            {
                                *arrP3d -= *BfPtr;
                            }
                            arrP3d += zJump;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a Width x Depth array in place, with element (x, z) added to pixel (x, y) of plane
        /// z for every row y.
        /// </summary>
        public static unsafe void XzAddArrayF(ArrayF3D array3D, ArrayF arrayF)
        {
            if ((object)array3D != null && array3D._width > 0 && array3D._height > 0)
            {
                int width = array3D._width;
                int height = array3D._height;
                int depth = array3D._depth;
                int length = array3D._length;
                int xzWidth = width * depth;
                int zJump = width * (height - 1);
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrF = arrayF.Data)
                {
                    float* arrP3d = null;
                    for (int y = 0; y < height; y++)
                    {
                        arrP3d = arrayPtr3d + (width * y);
                        float* BfPtr = arrayPtrF;
                        for (int z = 0; z < depth; z++)
                        {
                            for (int x = 0; x < width; x++, BfPtr++, arrP3d++)
                            {
                                *arrP3d += *BfPtr;
                            }
                            arrP3d += zJump;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each row y, averages the cube values whose (x, z) position has a positive mask
        /// entry, giving a vector of Height means. mask must be Width x Depth in x-then-z order,
        /// and array3D must not be null.
        /// </summary>
        public static unsafe VectorD GetAverageYForMask(ArrayF3D array3D, ArrayF mask)
        {
            int width = array3D._width;
            int height = array3D._height;
            int depth = array3D._depth;
            int length = array3D._length;
            int xzWidth = width * depth;
            int zJump = width * (height - 1);
            VectorD average = new VectorD(height);
            // Counts the positive mask entries through ArrayF's comparison and Sum, rounded to an
            // int. The same condition picks the summands below, so every row is divided by the
            // number of selected positions.
            int countMaskValues = (int)Math.Round((double)(mask > 0f).Sum());
            fixed (double* B0Ptr = average.Data)
            {
                fixed (float* arrayPtr3d = array3D.Data, arrayPtrMask = mask.Data)
                {
                    double* B0P = B0Ptr;
                    for (int y = 0; y < height; y++, B0P++)
                    {
                        float* arrP3d = arrayPtr3d + (width * y);
                        float* BfPtr = arrayPtrMask;
                        for (int z = 0; z < depth; z++)
                        {
                            for (int x = 0; x < width; x++, BfPtr++, arrP3d++)
                            {
                                // For example, with three positive mask entries and values 2, 4
                                // and 6 at those positions in row y, the sum is 12 and the average
                                // is 12/3 = 4.
                                if (*BfPtr > (float)0d)
                                {
                                    *B0P += *arrP3d;
                                }
                            }
                            // Moves the pointer to row y of the next plane, while the mask pointer
                            // keeps advancing through its Width x Depth entries.
                            arrP3d += zJump;
                        }
                    }
                }
            }
            // Divides through VectorD's operator once all rows are summed.
            average /= (double)countMaskValues;
            return average;
        }

        //============================Constructors=============================

        public ArrayF3D()
        {
        }

        /// <summary>
        /// Allocates a zero-filled array of Width*Height*Depth floats. The int multiplication is
        /// not widened, so the product must fit in an int.
        /// </summary>
        public ArrayF3D(int width, int height, int depth)
        {
            _width = width;
            _height = height;
            _depth = depth;
            _length = width * height * depth;
            _data = new float[_length];
        }

        /// <summary>
        /// Stores aData itself, not a copy, and takes Length from the dimensions rather than from
        /// aData.Length.
        /// </summary>
        public ArrayF3D(int width, int height, int depth, float[] aData)
        {
            _width = width;
            _height = height;
            _depth = depth;
            _length = width * height * depth;
            _data = aData;
        }

        /// <summary>
        /// Converts Length values to float. Every ushort value is exactly representable as a float,
        /// and aData must hold at least Length elements.
        /// </summary>
        public unsafe ArrayF3D(int width, int height, int depth, ushort[] aData)
        {
            _width = width;
            _height = height;
            _depth = depth;
            _length = width * height * depth;
            _data = new float[_length];
            fixed (ushort* arrayPtr16 = aData)
            {
                fixed (float* arrayPtrF = _data)
                {
                    ushort* arr16 = arrayPtr16;
                    float* arrPf = arrayPtrF;
                    for (int i = 0; i < _length; i++, arr16++, arrPf++)
                    {
                        *arrPf = *arr16;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the source's Data array to the constructor overload that matches its type.
        /// </summary>
        public ArrayF3D(DataArray3D<ushort> dataArray3D) : this(dataArray3D.Width, dataArray3D.Height, dataArray3D.Depth, dataArray3D.Data)
        { }

        /// <summary>
        /// Clone gives the new cube its own data array, so later writes to either cube do not
        /// affect the other.
        /// </summary>
        public ArrayF3D(ArrayF3D anArrayF3D) : this(anArrayF3D.Width, anArrayF3D.Height, anArrayF3D.Depth, (float[])anArrayF3D.Data.Clone())
        { }

        //============================Static functions=============================

        public static void WriteToBinaryFile(string filePath, ArrayF3D arrayF3D)
        {
            // FileMode.Create replaces any existing file at filePath.
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // The file format is three Int32 values (width, height, depth) followed by the
                    // data. LoadFromBinaryFile reads this same format.
                    writer.Write(arrayF3D.Width);
                    writer.Write(arrayF3D.Height);
                    writer.Write(arrayF3D.Depth);
                    // Hands the data to ByteArrayHelper with 4194304 as its buffer size, the same
                    // value used as the bufferSize default elsewhere in this class.
                    ByteArrayHelper.FloatArrayToFile(writer, arrayF3D.Data, 4194304);
                }
            }
        }

        public static ArrayF3D LoadFromBinaryFile(string filePath)
        {
            ArrayF3D returnValue = null;
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // read dims
                    int width = reader.ReadInt32();
                    int height = reader.ReadInt32();
                    int depth = reader.ReadInt32();
                    // maxCount is the number of whole floats left in the file after the 12-byte
                    // header.
                    long maxCount = (stream.Length - stream.Position) / sizeof(float);
                    if (width < 0 || height < 0 || depth < 0)
                    {
                        throw new InvalidDataException($"Invalid dimensions {width} x {height} x {depth} in {filePath}");
                    }
                    long planeCount = (long)width * height;
                    // The three checks reject a plane larger than the data, a depth too large for
                    // the data (tested by division so nothing overflows), and a total byte count
                    // beyond int. For example, a 100 x 100 header with 400000 data bytes gives
                    // maxCount 100000, so a depth of 11 exceeds 100000/10000 = 10 and is rejected.
                    if (planeCount > maxCount || (planeCount > 0 && depth > maxCount / planeCount) || planeCount * depth > int.MaxValue / sizeof(float))
                    {
                        throw new InvalidDataException($"Dimensions {width} x {height} x {depth} do not match the data in {filePath}");
                    }
                    // The checks above keep planeCount*depth at or below int.MaxValue/4, so N and
                    // N*4 both fit in an int.
                    int N = width * height * depth;
                    // read arrayF3D
                    int arrayDataBytes = N * 4;
                    byte[] arrayData = new byte[arrayDataBytes];
                    reader.Read(arrayData, 0, arrayDataBytes);
                    float[] array3d = new float[N];
                    // Copies the raw bytes directly into the float array, reinterpreting each
                    // group of 4 bytes as one float.
                    Buffer.BlockCopy(arrayData, 0, array3d, 0, arrayDataBytes);
                    returnValue = new ArrayF3D(width, height, depth, array3d);
                }
            }
            return returnValue;
        }

        public static void WriteToFloatFile(string filePath, ArrayF3D array3d, int bufferSize = 4194304)
        {
            ByteArrayHelper.FloatArrayToFile(filePath, array3d.Data, bufferSize);
        }

        /// <summary>
        /// Reads a headerless float file and derives the depth from its size. With width 4, height
        /// 3 and 30 floats, depth is 30/12 = 2 and 6 floats are left over. A width or height of
        /// zero throws DivideByZeroException at the division.
        /// </summary>
        public static ArrayF3D ReadFromFloatFile(string filePath, int width, int height, int bufferSize = 4194304)
        {
            ArrayF3D returnValue = null;
            float[] data = ByteArrayHelper.FileToFloatArray(filePath, bufferSize);
            if (data != null)
            {
                int depth = data.Length / (width * height);
                int leftOver = data.Length % (width * height);
                if (leftOver > 0)
                {
                    RapidMessenger.Warning($"DataArray3D<ushort> ReadFromDoubleFile({filePath},{width},{height}) data.Length: {data.Length} leftOver: {leftOver}");
                }
                // The full data array is kept, so Data.Length can exceed Length by the leftover
                // count. Methods that use Length ignore those trailing values.
                returnValue = new ArrayF3D(width, height, depth, data);
            }
            return returnValue;
        }

        /// <summary>
        /// Reads a headerless 16-bit file and derives the depth as in ReadFromFloatFile. The ushort
        /// constructor then copies only the first Width*Height*Depth values, so leftover values are
        /// dropped.
        /// </summary>
        public static ArrayF3D ReadFromUint16File(string filePath, int width, int height, int bufferSize = 4194304)
        {
            ArrayF3D returnValue = null;
            ushort[] data = ByteArrayHelper.FileToUint16Array(filePath, bufferSize);
            if (data != null)
            {
                int depth = data.Length / (width * height);
                int leftOver = data.Length % (width * height);
                if (leftOver > 0)
                {
                    RapidMessenger.Warning($"DataArray3D<ushort> ReadFromUint16File({filePath},{width},{height}) data.Length: {data.Length} leftOver: {leftOver}");
                }
                returnValue = new ArrayF3D(width, height, depth, data);
            }
            return returnValue;
        }

        #region Operators

        /// <summary>
        /// Adds element by element into a new cube shaped like a. b must hold at least a.Length
        /// values, because only a's dimensions are used.
        /// </summary>
        public static unsafe ArrayF3D operator +(ArrayF3D a, ArrayF3D b)
        {
            ArrayF3D c = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* cPtr = c.Data, aPtr = a.Data, bPtr = b.Data)
            {
                float* cP = cPtr;
                float* aP = aPtr;
                float* bP = bPtr;
                for (int i = 0; i < N; i++, cP++, aP++, bP++)
                {
                    *cP = *aP + *bP;
                }
            }
            return c;
        }

        /// <summary>
        /// Subtracts element by element into a new cube shaped like a. b must hold at least
        /// a.Length values.
        /// </summary>
        public static unsafe ArrayF3D operator -(ArrayF3D a, ArrayF3D b)
        {
            ArrayF3D c = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* cPtr = c.Data, aPtr = a.Data, bPtr = b.Data)
            {
                float* cP = cPtr;
                float* aP = aPtr;
                float* bP = bPtr;
                for (int i = 0; i < N; i++, cP++, aP++, bP++)
                {
                    *cP = *aP - *bP;
                }
            }
            return c;
        }

        /// <summary>
        /// Multiplies element by element into a new cube shaped like a. b must hold at least
        /// a.Length values.
        /// </summary>
        public static unsafe ArrayF3D operator *(ArrayF3D a, ArrayF3D b)
        {
            ArrayF3D c = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* cPtr = c.Data, aPtr = a.Data, bPtr = b.Data)
            {
                float* cP = cPtr;
                float* aP = aPtr;
                float* bP = bPtr;
                for (int i = 0; i < N; i++, cP++, aP++, bP++)
                {
                    *cP = *aP * *bP;
                }
            }
            return c;
        }

        /// <summary>
        /// Divides element by element into a new cube shaped like a. A zero in b gives infinity or
        /// NaN under float rules.
        /// </summary>
        public static unsafe ArrayF3D operator /(ArrayF3D a, ArrayF3D b)
        {
            ArrayF3D c = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* cPtr = c.Data, aPtr = a.Data, bPtr = b.Data)
            {
                float* cP = cPtr;
                float* aP = aPtr;
                float* bP = bPtr;
                for (int i = 0; i < N; i++, cP++, aP++, bP++)
                {
                    *cP = *aP / *bP;
                }
            }
            return c;
        }

        /// <summary>
        /// Adds the scalar to every element of a new cube, leaving a unchanged.
        /// </summary>
        public static unsafe ArrayF3D operator +(ArrayF3D a, float b)
        {
            ArrayF3D c = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* cPtr = c.Data, aPtr = a.Data)
            {
                float* cP = cPtr;
                float* aP = aPtr;
                for (int i = 0; i < N; i++, cP++, aP++)
                {
                    *cP = *aP + b;
                }
            }
            return c;
        }

        /// <summary>
        /// Subtracts the scalar from every element of a new cube, leaving a unchanged.
        /// </summary>
        public static unsafe ArrayF3D operator -(ArrayF3D a, float b)
        {
            ArrayF3D c = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* cPtr = c.Data, aPtr = a.Data)
            {
                float* cP = cPtr;
                float* aP = aPtr;
                for (int i = 0; i < N; i++, cP++, aP++)
                {
                    *cP = *aP - b;
                }
            }
            return c;
        }

        /// <summary>
        /// Multiplies every element by the scalar into a new cube.
        /// </summary>
        public static unsafe ArrayF3D operator *(ArrayF3D a, float b)
        {
            ArrayF3D c = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* cPtr = c.Data, aPtr = a.Data)
            {
                float* cP = cPtr;
                float* aP = aPtr;
                for (int i = 0; i < N; i++, cP++, aP++)
                {
                    *cP = *aP * b;
                }
            }
            return c;
        }

        /// <summary>
        /// Divides every element by the scalar into a new cube. A scalar of zero gives infinity or
        /// NaN under float rules.
        /// </summary>
        public static unsafe ArrayF3D operator /(ArrayF3D a, float b)
        {
            ArrayF3D c = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* cPtr = c.Data, aPtr = a.Data)
            {
                float* cP = cPtr;
                float* aP = aPtr;
                for (int i = 0; i < N; i++, cP++, aP++)
                {
                    *cP = *aP / b;
                }
            }
            return c;
        }

        /// <summary>
        /// Negates every element into a new cube, leaving a unchanged.
        /// </summary>
        public static unsafe ArrayF3D operator -(ArrayF3D a)
        {
            ArrayF3D b = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* bPtr = b.Data, aPtr = a.Data)
            {
                float* bP = bPtr;
                float* aP = aPtr;
                for (int i = 0; i < N; i++, bP++, aP++)
                {
                    *bP = -*aP;
                }
            }
            return b;
        }

        /// <summary>
        /// Returns a mask cube in which elements below b are 1 and all others stay at the zero set
        /// by the constructor. For example, values 3, 7 and 1 compared with 5 give 1, 0, 1.
        /// </summary>
        public static unsafe ArrayF3D operator <(ArrayF3D a, float b)
        {
            ArrayF3D returnArray = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* rPtr = returnArray.Data, aPtr = a.Data)
            {
                float* rP = rPtr;
                float* aP = aPtr;
                for (int i = 0; i < N; i++, rP++, aP++)
                {
                    if (*aP < b)
                        *rP = 1f;
                }
            }
            return returnArray;
        }

        /// <summary>
        /// Returns a mask cube with 1 where a exceeds the scalar and 0 elsewhere, including NaN
        /// elements.
        /// </summary>
        public static unsafe ArrayF3D operator >(ArrayF3D a, float b)
        {
            ArrayF3D returnArray = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* rPtr = returnArray.Data, aPtr = a.Data)
            {
                float* rP = rPtr;
                float* aP = aPtr;
                for (int i = 0; i < N; i++, rP++, aP++)
                {
                    if (*aP > b)
                        *rP = 1f;
                }
            }
            return returnArray;
        }

        /// <summary>
        /// Returns a mask cube with 1 where a exceeds b at the same index. b must hold at least
        /// a.Length values.
        /// </summary>
        public static unsafe ArrayF3D operator >(ArrayF3D a, ArrayF3D b)
        {
            ArrayF3D returnArray = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* rPtr = returnArray.Data, aPtr = a.Data, bPtr = b.Data)
            {
                float* rP = rPtr;
                float* aP = aPtr;
                float* bP = bPtr;
                for (int i = 0; i < N; i++, rP++, aP++, bP++)
                {
                    if (*aP > *bP)
                        *rP = 1f;
                }
            }
            return returnArray;
        }
        /// <summary>
        /// Returns a mask cube with 1 where a is below b at the same index, and 0 otherwise.
        /// </summary>
        public static unsafe ArrayF3D operator <(ArrayF3D a, ArrayF3D b)
        {
            ArrayF3D returnArray = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* rPtr = returnArray.Data, aPtr = a.Data, bPtr = b.Data)
            {
                float* rP = rPtr;
                float* aP = aPtr;
                float* bP = bPtr;
                for (int i = 0; i < N; i++, rP++, aP++, bP++)
                {
                    if (*aP < *bP)
                        *rP = 1f;
                }
            }
            return returnArray;
        }
        /// <summary>
        /// Returns a mask cube rather than a bool, which is why the null checks in this class cast
        /// to object first. NaN elements never compare equal, so they give 0.
        /// </summary>
        public static unsafe ArrayF3D operator ==(ArrayF3D a, ArrayF3D b)
        {
            ArrayF3D returnArray = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* rPtr = returnArray.Data, aPtr = a.Data, bPtr = b.Data)
            {
                float* rP = rPtr;
                float* aP = aPtr;
                float* bP = bPtr;
                for (int i = 0; i < N; i++, rP++, aP++, bP++)
                {
                    if (*aP == *bP)
                        *rP = 1f;
                }
            }
            return returnArray;
        }
        /// <summary>
        /// Returns a mask cube with 1 where an element equals the scalar exactly under float
        /// comparison.
        /// </summary>
        public static unsafe ArrayF3D operator ==(ArrayF3D a, float b)
        {
            ArrayF3D returnArray = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* rPtr = returnArray.Data, aPtr = a.Data)
            {
                float* rP = rPtr;
                float* aP = aPtr;
                for (int i = 0; i < N; i++, rP++, aP++)
                {
                    if (*aP==b)
                        *rP = 1f;
                }
            }
            return returnArray;
        }
        /// <summary>
        /// Returns a mask cube with 1 where an element differs from the scalar. NaN elements always
        /// count as different.
        /// </summary>
        public static unsafe ArrayF3D operator !=(ArrayF3D a, float b)
        {
            ArrayF3D returnArray = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* rPtr = returnArray.Data, aPtr = a.Data)
            {
                float* rP = rPtr;
                float* aP = aPtr;
                for (int i = 0; i < N; i++, rP++, aP++)
                {
                    if (*aP != b)
                        *rP = 1f;
                }
            }
            return returnArray;
        }
        /// <summary>
        /// Returns a mask cube with 1 where the elements of a and b at the same index differ.
        /// </summary>
        public static unsafe ArrayF3D operator !=(ArrayF3D a, ArrayF3D b)
        {
            ArrayF3D returnArray = new ArrayF3D(a._width, a._height, a._depth);
            int N = a.Length;
            fixed (float* rPtr = returnArray.Data, aPtr = a.Data, bPtr = b.Data)
            {
                float* rP = rPtr;
                float* aP = aPtr;
                float* bP = bPtr;
                for (int i = 0; i < N; i++, rP++, aP++, bP++)
                {
                    if (*aP != *bP)
                        *rP = 1f;
                }
            }
            return returnArray;
        }

        /// <summary>
        /// Returns false at the first differing element and true otherwise. Only the first a.Length
        /// values are compared and the dimensions are not checked, and any NaN element makes the
        /// cubes unequal.
        /// </summary>
        public static unsafe bool Compare(ArrayF3D a, ArrayF3D b)
        {
            int N = a.Length;
            bool x = true;
            fixed (float* aPtr = a.Data, bPtr = b.Data)
            {
                float* aP = aPtr;
                float* bP = bPtr;
                for (int i = 0; i < N; i++, aP++, bP++)
                {
                    if (*aP != *bP)
                    {
                        x = false;
                        break;
                    }
                }
            }
            return x;
        }

        /// <summary>
        /// Compares element values through Compare rather than by reference, and returns false when
        /// obj is not an ArrayF3D.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ArrayF3D anArrayF3D))
            {
                return false;
            }
            return Compare(this, anArrayF3D);
        }

        #endregion
    }
}
