/*
 * Holds a two-dimensional float grid in one row-major array and provides element access,
 * whole-grid arithmetic, comparison masks, row and column tools, and conversions to and from
 * bitmaps, bytes, text and binary files. Most operations pin the backing array with fixed and walk
 * it with pointers in storage order, so each loop relies on Width, Height and Length matching the
 * real array size. Arithmetic and comparison operators allocate a new grid shaped like the left
 * operand and read the right operand in step with it; mask results hold 1.0 for true and 0.0 for
 * false. Bitmap readers lock the image bits and skip the stride padding after each row. The scaled
 * helpers derive an offset and a scale from a minimum and maximum and then pass them to
 * ArrayFToBitmap or ArrayFToBytes. Binary files start with two int dimensions, followed by float
 * data or, for masks, one byte per value.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using EvlaLin.ImageProcessing;
using EvlaLin.MathAndStats;
using EvlaLin.IO;
using System.Text;
using System.IO;
using System.Runtime.Serialization;

namespace EvlaLin.MathAndStats
{
   /// <summary>
   /// The grid is stored row by row in one flat array: element (x, y) is at y*Width + x. Length is
   /// fixed at Width*Height when the object is built.
   /// </summary>
   [Serializable()]
   public class ArrayF: ISerializable
   {
      /// <summary>
      /// The backing store in row-major order. It is null after the parameterless constructor, and
      /// it is shared with the caller after the float[] constructor.
      /// </summary>
      private readonly float[] _data;
      private readonly int _height;
      /// <summary>
      /// Cached Width*Height. The pointer loops run to this count rather than to _data.Length, so
      /// the two must agree or a loop reads past the array or stops short.
      /// </summary>
      private readonly int _length;
      private readonly int _width;

      /// <summary>
      /// The values that FromBoolArray and the comparison and logical operators write for true and
      /// false, so every mask this class builds holds only 0.0 and 1.0.
      /// </summary>
      private const float LogicTrue = 1.0f;
      private const float LogicFalse = 0.0f;

      /// <summary>
      /// Returns the live backing array, not a copy, so writing through it changes the grid and
      /// shows in every other holder of the same array.
      /// </summary>
      public float[] Data
      {
         get { return _data; }
      }
      public int Length
      {
         get { return _length; }
      }
      public int Width
      {
         get { return _width; }
      }
      public int Height
      {
         get { return _height; }
      }
      /// <summary>
      /// A new System.Drawing.Size is built on each call from the stored width and height; changing
      /// the returned value does not resize the grid.
      /// </summary>
      public Size Size
      {
         get
         {
            return new Size(_width, _height);
         }
      }

      /// <summary>
      /// Goes straight to the flat array, so any index from 0 to Length-1 works regardless of
      /// width. Outside that range the array throws IndexOutOfRangeException.
      /// </summary>
      public float this[int anIndex]
      {
         get { return _data[anIndex]; }
         set { _data[anIndex] = value; }
      }


      /// <summary>
      /// Both coordinates pass through Coord2Ind, so an x past the row end silently reads the next
      /// row. Only a final index outside the array throws.
      /// </summary>
      public float this[int x, int y]
      {
         get { return _data[Coord2Ind(x, y)]; }
         set { _data[Coord2Ind(x, y)] = value; }
      }

      /// <summary>
      /// Example: width 5, x 2, y 3 gives 3*5 + 2 = 17. No bounds check is made, so an x of Width
      /// or more lands on the next row.
      /// </summary>
      public int Coord2Ind(int x, int y)
      {
         return y*_width + x;
      }
      public void Ind2Coord(int index, out int x, out int y)
      {
         // This is the inverse of Coord2Ind. Example: width 5 and index 17 give y 3, x 2. A width
         // of 0 throws.
         y = index/_width;
         // C# integer division and remainder truncate toward zero, so a negative index gives a
         // negative x and y rather than wrapping to the end of the grid.
         x = index%_width;
      }

      /// <summary>
      /// Writes aValue to all _length cells in storage order. The fill constructor uses this after
      /// allocation, and it can reset an existing grid in place.
      /// </summary>
      public void SetToValue(float aValue)
      {
         unsafe
         {
            fixed (float* pA = _data)
            {
               var pValue = pA;
               for (int i = 0; i < _length; i++, pValue++)
                  *pValue = aValue;
            }
         }
      }

      /// <summary>
      /// Matches use ==, so a NaN aValue never matches anything, NaN cells included. An aValue of
      /// 0.0 also replaces -0.0, because the two compare equal.
      /// </summary>
      public void ReplaceValue(float aValue, float aNewValue)
      {
         unsafe
         {
            fixed (float* pA = _data)
            {
               var pValue = pA;
               for (int i = 0; i < _length; i++, pValue++)
                  if (*pValue == aValue)
                     *pValue = aNewValue;
            }
         }
      }



      /// <summary>
      /// Returns null when the input is null or either size is not positive. The bools are read in
      /// the same row-by-row order as the grid.
      /// </summary>
      public static ArrayF FromBoolArray(bool[] array2D, int aWidth, int aHeight)
      {
         // Stays null when any check below fails, which is how the method signals bad input
         // instead of throwing.
         ArrayF array = null;

         unsafe
         {
            if (array2D != null && aWidth > 0 && aHeight > 0)
            {
               array = new ArrayF(aWidth, aHeight);
               int length = array.Length;

               // Only the first aWidth*aHeight bools are read in storage order, so array2D needs
               // at least that many entries; extra entries are ignored.
               fixed (bool* pA = array2D)
               fixed (float* pArray = array.Data)
               {
                  bool* pBool = pA;
                  float* pValue = pArray;
                  for (int i = 0; i < length; i++, pValue++, pBool++)
                  {
                     if (*pBool)
                        *pValue = LogicTrue;
                     else
                        *pValue = LogicFalse;
                  }
               }
            }
         }
         return array;
      }

      /// <summary>
      /// Example: a 3x4 grid gives "[3x4]: " followed by the first ten values and then "...",
      /// because its 12 values exceed ten.
      /// </summary>
      public override string ToString()
      {
         string str = "[" + _width + "x" + _height + "]: ";
         // At most the first ten values are shown, with two decimals each; "..." marks that more
         // exist.
         int len = _length > 10 ? 10 : _length;
         for (int i = 0; i < Math.Min(10, _length); i++)
            str = str + _data[i].ToString("f2") + " ";
         if (_length > len) str += "...";

         return str;
      }

      #region Serialization
      /// <summary>
      /// Reads back the three keys written by GetObjectData, so the key names in both places have
      /// to stay identical.
      /// </summary>
      public ArrayF(SerializationInfo info, StreamingContext context)
      {
         _width = (int)info.GetValue("Width", typeof(int));
         _height = (int)info.GetValue("Height", typeof(int));
         _data = (float[])info.GetValue("Data", typeof(float[]));
         // The product is taken in long so that a huge width and height cannot wrap around and
         // appear to match the array length.
         if (_width < 0 || _height < 0 || _data == null || (long)_width*_height != _data.Length)
            throw new SerializationException("Data length does not match width and height.");
         // Length is derived only after validation, so it always equals the deserialized array's
         // length.
         _length = _width*_height;
      }

      /// <summary>
      /// Length is not stored; the deserializing constructor recomputes it from Width and Height
      /// after checking them against the array length.
      /// </summary>
      public void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         info.AddValue("Width", _width);
         info.AddValue("Height", _height);
         info.AddValue("Data", _data);
      }
      #endregion

      /// <summary>
      /// Copies the other grid's values into this grid's own array, cell by cell, over this grid's
      /// Height*Width cells. The other grid must hold at least that many values.
      /// </summary>
      private void ForEachPixel(ArrayF anArrayF)
      {
         unsafe
         {
            fixed (float* pSrc1Array = Data)
            fixed (float* pSrc2Array = anArrayF.Data)
            {
               float* pValue1 = pSrc1Array;
               float* pValue2 = pSrc2Array;
               for (int jj = 0; jj < _height; jj++)
                  for (int ii = 0; ii < _width; ii++, pValue2++, pValue1++)
                     *pValue1 = *pValue2;
            }
         }
      }

      /// <summary>
      /// Needed because the == operator is overloaded to return a mask grid, so only
      /// ReferenceEquals gives a true null test.
      /// </summary>
      public static bool IsNull(ArrayF arrayF)
      {
         return ReferenceEquals(arrayF, null);
      }
      /// <summary>
      /// Every field stays at its default, so Data is null and all sizes are 0.
      /// </summary>
      public ArrayF()
      {
      }
      /// <summary>
      /// The new array starts all zero. The product width*height is taken in int, and a negative
      /// product makes the array allocation throw OverflowException.
      /// </summary>
      public ArrayF(int width, int height)
      {
         _width = width;
         _height = height;
         _length = width*height;
         _data = new float[_length];
      }
      /// <summary>
      /// Allocation zero-fills the array first, and SetToValue then overwrites every cell with
      /// aValue.
      /// </summary>
      public ArrayF(int width, int height, float aValue)
      {
         _width = width;
         _height = height;
         _length = width*height;
         _data = new float[_length];
         SetToValue(aValue);
      }

      /// <summary>
      /// aData is used as the backing store directly, so changes through either reference show in
      /// both. Its length is not checked against width*height.
      /// </summary>
      public ArrayF(int width, int height, float[] aData)
      {
         _width = width;
         _height = height;
         _length = width*height;
         _data = aData;
      }

      /// <summary>
      /// Only 24bpp RGB, 32bpp ARGB and 8bpp indexed pixel formats are accepted. Colour pixels
      /// become the largest of their R, G and B values.
      /// </summary>
      public ArrayF(Bitmap anImage)
      {
         // The sizes come from the image, and Bitmap2FloatArray returns exactly Width*Height
         // values in row order, which matches _length.
         _width = anImage.Width;
         _height = anImage.Height;
         _length = _width*_height;


         // This check runs before any pixel is read, so an unsupported format throws
         // ArgumentException without locking the bitmap.
         if (anImage.PixelFormat != PixelFormat.Format24bppRgb
             && anImage.PixelFormat != PixelFormat.Format32bppArgb
             && anImage.PixelFormat != PixelFormat.Format8bppIndexed)
            throw new ArgumentException("Not defined for: " + anImage.PixelFormat);

         _data = Bitmap2FloatArray(anImage);
      }

      /// <summary>
      /// Each list entry becomes one column, so the width is the list count and the height is the
      /// first entry's length. An empty list throws.
      /// </summary>
      public ArrayF(List<VectorF> vectorFs)
      {
         // The height comes from the first vector only. Each later vector needs at least that many
         // elements, and SetColumn reads just Height elements from each.
         _width = vectorFs.Count;
         _height = vectorFs[0].Length;
         _length = _width*_height;
         _data = new float[_length];
         for (int i = 0; i < vectorFs.Count; i++)
         {
            VectorF vectorF = vectorFs[i];
            SetColumn(vectorF, i);
         }
      }

      /// <summary>
      /// Same column-per-entry layout as the VectorF overload, using plain float arrays. An empty
      /// list throws when entry 0 is read.
      /// </summary>
      public ArrayF(List<float[]> vectorFs)
      {
         _width = vectorFs.Count;
         _height = vectorFs[0].Length;
         _length = _width*_height;
         _data = new float[_length];
         for (int i = 0; i < vectorFs.Count; i++)
         {
            float[] vectorF = vectorFs[i];
            SetColumn(vectorF, i);
         }
      }

      /// <summary>
      /// The rectangle is not clipped, so it has to lie inside the source.
      /// </summary>
      public static ArrayF GetSubArray(ArrayF aSource, Rectangle aSubRectangle)
      {
         // Example: a source of width 10 and a rectangle at (2,3) of size 4x2 read source indices
         // 32 to 35 for the first row and 42 to 45 for the second.
         int origWidth = aSource.Width;
         int newWidth = aSubRectangle.Width;
         int newHeight = aSubRectangle.Height;
         int offsetX = aSubRectangle.X;
         int offsetY = aSubRectangle.Y;

         // The result is a new zero-initialised grid of the rectangle's size, so the source is
         // never modified.
         ArrayF arrayF = new ArrayF(newWidth, newHeight);
         unsafe
         {
            fixed (float* pDest = arrayF.Data)
            fixed (float* pSrc = aSource.Data)
            {
               float* pDestValue = pDest;
               float* pSrcValue;

               for (int jj = 0; jj < newHeight; jj++)
               {
                  // Every destination row restarts at its own source row, because source rows are
                  // origWidth apart.
                  pSrcValue = pSrc + (offsetY + jj) * origWidth + offsetX;
                  for (int ii = 0; ii < newWidth; ii++, pDestValue++, pSrcValue++)
                     *pDestValue = *pSrcValue;
               }
            }
         }
         return arrayF;
      }

      /// <summary>
      /// Writes the whole source into dest in place at the given offset, so the region from
      /// (offsetX, offsetY) of the source's size must fit inside dest. Example: dest width 8 and
      /// offset (1,2) start source row 0 at dest index 2*8+1 = 17.
      /// </summary>
      public static void SetSubArray(ArrayF dest, ArrayF aSource, int offsetX, int offsetY)
      {
         int sourceWidth = aSource.Width;
         int sourceHeight = aSource.Height;

         int destWidth = dest.Width;
         unsafe
         {
            fixed (float* pDest = dest.Data)
            fixed (float* pSrc = aSource.Data)
            {
               float* pDestValue;
               float* pSrcValue = pSrc;

               for (int jj = 0; jj < sourceHeight; jj++)
               {
                  // The source is read contiguously, while each destination row starts destWidth
                  // apart, shifted by the offset.
                  pDestValue = pDest + (offsetY + jj) * destWidth + offsetX;
                  for (int ii = 0; ii < sourceWidth; ii++, pDestValue++, pSrcValue++)
                     *pDestValue = *pSrcValue;
               }
            }
         }
      }
      
      /// <summary>
      /// The source is copied into the top-left corner and the rest stays zero; the new size must
      /// be at least the source size.
      /// </summary>
      public static ArrayF ZeroPadToSize(ArrayF aSource, int newWidth, int newHeight)
      {
         // Example: a 3x2 source padded to 5x4 fills dest indices 0 to 2 and 5 to 7, and the other
         // 14 cells keep the zeros from the constructor.
         int origWidth = aSource.Width;
         int origHeight = aSource.Height;
         int destWidth = newWidth;

         ArrayF arrayF = new ArrayF(newWidth, newHeight);

         unsafe
         {
            fixed (float* pDest = arrayF.Data)
            fixed (float* pSrc = aSource.Data)
            {
               float* pDestValue;
               float* pSrcValue = pSrc;

               for (int jj = 0; jj < origHeight; jj++)
               {
                  // Each destination row starts at jj*destWidth while the source pointer simply
                  // keeps running, because source rows are stored back to back.
                  pDestValue = pDest + jj * destWidth;
                  for (int ii = 0; ii < origWidth; ii++, pDestValue++, pSrcValue++)
                     *pDestValue = *pSrcValue;
               }
            }
         }
         return arrayF;
      }

      /// <summary>
      /// The data is copied through VectorTools.CopyArray before being passed on, because the
      /// float[] constructor keeps the array it is given.
      /// </summary>
      public static ArrayF Clone(ArrayF anArrayF)
      {
         // Width and height are copied from the fields, so the clone has the same shape and its
         // own data array; later changes to either grid do not affect the other.
         float[] data = VectorTools.CopyArray(anArrayF._data);
         return new ArrayF(anArrayF._width, anArrayF._height, data);
      }

      /// <summary>
      /// Returns a new grid; NaN values fail both comparisons and pass through unchanged.
      /// </summary>
      public unsafe ArrayF Constrain(float aMin, float aMax)
      {
         // Always returns a new grid. Example with min 0 and max 1: -2 becomes 0, 0.5 stays 0.5
         // and 3 becomes 1. The min test runs first, so it wins if aMin is greater than aMax.
         ArrayF arrayF1 = new ArrayF(_width, _height);
         int count = _length;
         fixed (float* pDest = arrayF1._data)
         fixed (float* pSrc = _data)
         {
            float* pDestValue = pDest;
            float* pSrcValue = pSrc;

            for (int ii = 0; ii < count; ii++, pDestValue++, pSrcValue++)
               *pDestValue = (*pSrcValue < aMin ? aMin : (*pSrcValue > aMax ? aMax : *pSrcValue));
         }

         return arrayF1;
      }

      /// <summary>
      /// This overload works in place on the grid passed in; negative values become NaN.
      /// </summary>
      public static unsafe void SquareRootOfEachValue(ArrayF arrayF)
      {
         // Runs to the grid's Length, so a grid built around a longer shared array has only its
         // first Length values changed.
         int count = arrayF.Length;
         fixed (float* pArray1 = arrayF._data)
         {
            float* pValue1 = pArray1;
            for (int ii = 0; ii < count; ii++, pValue1++)
               *pValue1 = (float)Math.Sqrt(*pValue1);
         }
      }

      /// <summary>
      /// Unlike the static overload, this one leaves the grid unchanged and writes the roots into a
      /// new grid of the same shape; negative values give NaN.
      /// </summary>
      public unsafe ArrayF SquareRootOfEachValue()
      {
         ArrayF arrayF1 = new ArrayF(_width, _height);
         int count = _length;
         fixed (float* pDest = arrayF1._data)
         fixed (float* pSrc = _data)
         {
            float* pDestValue = pDest;
            float* pSrcValue = pSrc;
            for (int ii = 0; ii < count; ii++, pDestValue++, pSrcValue++)
               *pDestValue = (float)Math.Sqrt(*pSrcValue);
         }

         return arrayF1;
      }

      /// <summary>
      /// Returns a new grid. Squares overflow to infinity for magnitudes above roughly 1.8e19,
      /// because float tops out near 3.4e38.
      /// </summary>
      public unsafe ArrayF SquareOfEachValue()
      {
         ArrayF arrayF1 = new ArrayF(_width, _height);
         int count = _length;
         fixed (float* pDest = arrayF1._data)
         fixed (float* pSrc = _data)
         {
            float* pDestValue = pDest;
            float* pSrcValue = pSrc;
            for (int ii = 0; ii < count; ii++, pDestValue++, pSrcValue++)
               *pDestValue = (*pSrcValue)*(*pSrcValue);
         }

         return arrayF1;
      }

      /// <summary>
      /// Returns a new grid; the sign bit is cleared, so -0.0 becomes 0.0, while NaN stays NaN.
      /// </summary>
      public unsafe ArrayF AbsOfEachValue()
      {
         ArrayF arrayF1 = new ArrayF(_width, _height);
         int count = _length;
         fixed (float* pDest = arrayF1._data)
         fixed (float* pSrc = _data)
         {
            float* pDestValue = pDest;
            float* pSrcValue = pSrc;
            for (int ii = 0; ii < count; ii++, pDestValue++, pSrcValue++)
               *pDestValue = Math.Abs(*pSrcValue);
         }

         return arrayF1;
      }

      /// <summary>
      /// The pointer steps by Width on each row, so all Height cells of one column are written.
      /// </summary>
      public unsafe void SetColumn(float aValue, int aColumnIndex)
      {
         // Writes in place. aColumnIndex has to lie in 0 to Width-1, because the pointer starts at
         // that offset in row 0 with no check.
         fixed (float* pArray = Data)
         {
            float* pColumn = pArray + aColumnIndex;
            for (int jj = 0; jj < _height; jj++, pColumn += _width)
               (*pColumn) = aValue;
         }
      }
      /// <summary>
      /// Used by the List&lt;VectorF&gt; constructor. It copies the first Height vector elements
      /// down the column, one row step of _width floats at a time.
      /// </summary>
      private unsafe void SetColumn(VectorF anVectorF, int aColumnIndex)
      {
         fixed (float* pArray = Data)
         fixed (float* pVector = anVectorF.Data)
         {
            float* pColumn = pArray + aColumnIndex;
            float* pVectorValue = pVector;
            for (int jj = 0; jj < _height; jj++, pVectorValue++, pColumn += _width)
               (*pColumn) = (*pVectorValue);
         }
      }
      /// <summary>
      /// Both arrays are pinned in one fixed statement. anVectorF must hold at least Height values;
      /// any extra values are not read.
      /// </summary>
      public unsafe void SetColumn(float[] anVectorF, int aColumnIndex)
      {
         fixed (float* pArray = Data, pFloats = anVectorF)
         {
            float* pColumn = pArray + aColumnIndex;
            float* pFloat = pFloats;
            for (int jj = 0; jj < _height; jj++, pFloat++, pColumn += _width)
               (*pColumn) = (*pFloat);
         }
      }

      /// <summary>
      /// Each double is narrowed to float, so magnitudes beyond the float range become infinity and
      /// precision drops to about seven digits.
      /// </summary>
      public unsafe void SetColumn(double[] anVectorD, int aColumnIndex)
      {
         fixed (float* pArray = Data)
         fixed (double* pDoubles = anVectorD)
         {

            float* pColumn = pArray + aColumnIndex;
            double* pDouble = pDoubles;
            for (int jj = 0; jj < _height; jj++, pDouble++, pColumn += _width)
               (*pColumn) = (float)(*pDouble);
         }
      }

      /// <summary>
      /// The int to float conversion is implicit. Ints above 16777216 cannot all be held exactly in
      /// a float, so they are rounded.
      /// </summary>
      public unsafe void SetColumn(int[] anVectorInt, int aColumnIndex)
      {
         fixed (float* pArray = Data)
         fixed (int* pInts = anVectorInt)
         {

            float* pColumn = pArray + aColumnIndex;
            int* pInt = pInts;
            for (int jj = 0; jj < _height; jj++, pInt++, pColumn += _width)
               (*pColumn) = (*pInt);
         }
      }

      /// <summary>
      /// Every ushort value, 0 to 65535, converts to float exactly.
      /// </summary>
      public unsafe void SetColumn(ushort[] anVectorInt, int aColumnIndex)
      {
         fixed (float* pArray = Data)
         fixed (ushort* pInts = anVectorInt)
         {

            float* pColumn = pArray + aColumnIndex;
            ushort* pInt = pInts;
            for (int jj = 0; jj < _height; jj++, pInt++, pColumn += _width)
               (*pColumn) = (*pInt);
         }
      }
      /// <summary>
      /// Writes aValue across the Width cells that start at aRowIndex*Width; aRowIndex must lie in
      /// 0 to Height-1.
      /// </summary>
      private unsafe void SetRow(float aValue, int aRowIndex)
      {
         fixed (float* pArray = Data)
         {
            float* pRow = pArray + aRowIndex*_width;
            for (int ii = 0; ii < _width; ii++, pRow++)
               (*pRow) = aValue;
         }
      }
      /// <summary>
      /// Copies the first Width vector elements into row aRowIndex in place, walking both pointers
      /// in step.
      /// </summary>
      private unsafe void SetRow(VectorF anVectorF, int aRowIndex)
      {
         fixed (float* pArray = Data)
         fixed (float* pVector = anVectorF.Data)
         {
            float* pRow = pArray + aRowIndex*_width;
            float* pVectorValue = pVector;
            for (int ii = 0; ii < _width; ii++, pVectorValue++, pRow++)
               (*pRow) = (*pVectorValue);
         }
      }

      /// <summary>
      /// Vector element jj is added to every cell in row jj; the vector must have at least Height
      /// elements.
      /// </summary>
      public unsafe void AddVectorFToEachColumn(VectorF anVectorF)
      {
         // Works in place. Example: rows [1,2] and [3,4] with vector [10,20] become [11,12] and
         // [23,24].
         fixed (float* pArray = Data)
         fixed (float* pVector = anVectorF.Data)
         {
            float* pColumn = pArray;
            float* pVectorValue = pVector;
            for (int jj = 0; jj < _height; jj++, pVectorValue++)
            {
               // pColumn is never reset, because row after row it already walks the contiguous
               // storage in order; only the vector pointer moves once per row.
               for (int ii = 0; ii < _width; ii++, pColumn++)
                  (*pColumn) = (*pColumn) + (*pVectorValue);
            }
         }
      }

      /// <summary>
      /// Vector element ii scales column ii of every row; the pointer into the vector is reset at
      /// the start of each row.
      /// </summary>
      public static unsafe ArrayF MultVectorFWithEachRow(ArrayF anArrayF, VectorF anVectorF)
      {
         // Returns a new grid, and anVectorF needs at least Width elements. Example: rows [1,2]
         // and [3,4] with vector [10,100] give [10,200] and [30,400].
         int width = anArrayF.Width;
         int height = anArrayF.Height;
         ArrayF arrayFRet = new ArrayF(width, height);
         fixed (float* pArray = anArrayF.Data, pOutput = arrayFRet.Data, pVector = anVectorF.Data)
         {
            float* pOutValue = pOutput;
            float* pValue = pArray;
            float* pVectorValue = pVector;
            for (int jj = 0; jj < height; jj++)
            {
               pVectorValue = pVector;
               for (int ii = 0; ii < width; ii++, pOutValue++, pValue++, pVectorValue++)
                  (*pOutValue) = (*pValue) * (*pVectorValue);
            }
         }

         return arrayFRet;
      }

      /// <summary>
      /// The result starts at zero, so each column total builds up over the rows. Example: rows
      /// [1,2] and [3,4] give [4,6].
      /// </summary>
      public unsafe VectorF SumColumns()
      {
         VectorF retVector = new VectorF(_width);
         fixed (float* pOutput = retVector.Data)
         fixed (float* pArray = Data)
         {
            float* pValue = pArray;
            float* pOutValue;
            for (int jj = 0; jj < _height; jj++)
            {
               // The output pointer returns to column 0 on every row while the data pointer keeps
               // running, so each value lands on its own column total.
               pOutValue = pOutput;
               for (int ii = 0; ii < _width; ii++, pOutValue++, pValue++)
                  (*pOutValue) = (*pOutValue) + (*pValue);
            }
         }

         return retVector;
      }
      /// <summary>
      /// Example: rows [1,2] and [3,4] give [3,7].
      /// </summary>
      public unsafe VectorF SumRows()
      {
         // The result holds one entry per row. pRetValue moves on once per row, while the inner
         // loop adds that row's Width values into the current entry.
         VectorF retVector = new VectorF(Height);
         fixed (float* pArray = Data, pRet = retVector.Data)
         {
            float* pRowValue = pArray;
            float* pRetValue = pRet;
            for (int jj = 0; jj < _height; jj++, pRetValue++)
            {
               for (int ii = 0; ii < _width; ii++, pRowValue++)
                  (*pRetValue) = (*pRetValue) + (*pRowValue);
            }
         }

         return retVector;
      }

      /// <summary>
      /// Adds values in storage order into a single float, so rounding error can grow on large
      /// grids; an empty grid returns 0.
      /// </summary>
      public unsafe float Sum()
      {
         float sum = 0.0f;
         fixed (float* pArray = Data)
         {
            float* pValue = pArray;
            for (int ii = 0; ii < _length; ii++, pValue++)
               sum += *pValue;
         }

         return sum;
      }

      /// <summary>
      /// An empty grid divides 0 by 0 and returns NaN.
      /// </summary>
      public float Average()
      {
         return Sum()/_length;
      }

      /// <summary>
      /// Copies the row into a new VectorF of Width elements, so later changes to the grid do not
      /// show in the returned vector.
      /// </summary>
      public unsafe VectorF GetRow(int aRowIndex)
      {
         VectorF rowF = new VectorF(Width);
         fixed (float* pArray = Data)
         fixed (float* pVector = rowF.Data)
         {
            float* pRow = pArray + aRowIndex*_width;
            float* pVectorValue = pVector;
            for (int ii = 0; ii < _width; ii++, pVectorValue++, pRow++)
               (*pVectorValue) = (*pRow);
         }

         return rowF;
      }

      /// <summary>
      /// Reads one value per row at stride _width, starting at the column's offset in row 0. The
      /// result is an independent VectorF of Height elements.
      /// </summary>
      public unsafe VectorF GetColumn(int aColumnIndex)
      {
         VectorF columnF = new VectorF(Height);
         fixed (float* pArray = Data)
         fixed (float* pVector = columnF.Data)
         {
            float* pColumn = pArray + aColumnIndex;
            float* pVectorValue = pVector;
            for (int jj = 0; jj < _height; jj++, pVectorValue++, pColumn += _width)
               (*pVectorValue) = (*pColumn);
         }

         return columnF;
      }

      /// <summary>
      /// Builds a new image with one byte per element. The lock asks for 8bpp indexed, and every
      /// value has anOffset subtracted, is multiplied by aScale and is clamped to 0 to 255.
      /// </summary>
      public static unsafe Bitmap ArrayFToBitmapClamp(ArrayF anArrayF, float anOffset, float aScale)
      {
         int width = anArrayF.Width;
         int height = anArrayF.Height;
         Bitmap bitmap = null;
         float[] data = anArrayF.Data;

         {
            bitmap = ImageTools.CreateGrayscaleImage(width, height);
            // The grayscale bitmap is written through a ReadOnly lock; the writes still reach the
            // bitmap's own buffer.
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            int stride = bitmapData.Stride;
            // Rows in a locked bitmap are padded to Stride bytes; the pad is skipped after each
            // row so the next row starts at the right byte. Example: width 10 with stride 12 gives
            // a pad of 2.
            int scanLinePad = stride - width;
            fixed (float* pData = data)
            {
               float* pValue = pData;
               // Scan0 is the first byte of row 0. pPixel moves one byte per element and then past
               // the row pad, while pValue runs straight through the row-major grid.
               byte* pPixel = (byte*)bitmapData.Scan0.ToPointer();
               for (int jj = 0; jj < height; jj++)
               {
                  // The (int) cast truncates toward zero, so 255.9 clamps to 255 and -0.7 becomes
                  // 0 before the clamp is applied.
                  for (int ii = 0; ii < width; ii++, pPixel++, pValue++)
                  {
                     // Here the offset is subtracted, unlike ArrayFToBitmap where it is added.
                     // Example: value 30, offset 10, scale 2 gives (30-10)*2 = 40.
                     var v = (int)((*pValue - anOffset) * aScale);
                     (*pPixel) = v > 255 ? (byte)255 : v < 0 ? (byte)0 : (byte)v;
                  }
                  pPixel += scanLinePad;
               }
            }
            // The lock is released only after every row has been written, so the bitmap returned
            // to the caller holds the finished pixels.
            bitmap.UnlockBits(bitmapData);
         }
         return bitmap;
      }


      /// <summary>
      /// Example: through GetBitmapScaled with min 10 and max 60, offset -10 and scale 5.1 turn a
      /// value of 30 into (30-10)*5.1 = 102.
      /// </summary>
      public static unsafe Bitmap ArrayFToBitmap(ArrayF anArrayF, float anOffset, float aScale)
      {
         int width = anArrayF.Width;
         int height = anArrayF.Height;
         Bitmap bitmap = null;
         float[] data = anArrayF.Data;

         {
            bitmap = ImageTools.CreateGrayscaleImage(width, height);
            // The whole image is locked as 8bpp indexed, so each element maps to exactly one byte
            // in its row.
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            int stride = bitmapData.Stride;
            int scanLinePad = stride - width;
            fixed (float* pData = data)
            {
               float* pValue = pData;
               byte* pPixel = (byte*)bitmapData.Scan0.ToPointer();
               for (int jj = 0; jj < height; jj++)
               {
                  for (int ii = 0; ii < width; ii++, pPixel++, pValue++)
                  {
                     // The offset is added before scaling; the scaled helpers pass -min so that
                     // min maps to 0 and max maps to 255.
                     var v = (int)((*pValue + anOffset) * aScale);
                     if (v < 0) (*pPixel) = 0;
                     else if (v > 255) (*pPixel) = 255;
                     else (*pPixel) = (byte)v;
                  }
                  pPixel += scanLinePad;
               }
            }
            bitmap.UnlockBits(bitmapData);
         }
         return bitmap;
      }

      /// <summary>
      /// Applies the same add-then-scale and clamp as ArrayFToBitmap but fills a new array of
      /// Width*Height bytes in row order, which WriteMaskToBinaryFile and GetBytesScaled use.
      /// </summary>
      public static unsafe byte[] ArrayFToBytes(ArrayF anArrayF, float anOffset, float aScale)
      {
         int width = anArrayF.Width;
         int height = anArrayF.Height;
         float[] data = anArrayF.Data;

         byte[] output = new byte[width * height];

         fixed (byte* pOut = output)
         {
            fixed (float* pData = data)
            {
               float* pValue = pData;
               byte* pPixel = pOut;
               for (int jj = 0; jj < height; jj++)
               {

                  for (int ii = 0; ii < width; ii++, pPixel++, pValue++)
                  {
                     // Unlike the bitmap writers, the output has no stride padding, so one byte
                     // follows another row after row.
                     var v = (int)((*pValue + anOffset) * aScale);
                     if (v < 0) (*pPixel) = 0;
                     else if (v > 255) (*pPixel) = (byte)255;
                     else (*pPixel) = (byte)v;
                  }
               }
            }
         }

         return output;
      }

      /// <summary>
      /// Each byte keeps its numeric value, 0 to 255, as a float. After ArrayFToBytes with offset 0
      /// and scale 1, only whole values from 0 to 255 come back unchanged.
      /// </summary>
      public static unsafe float[] BytesToFloats(byte[] bytes)
      {
         int length = bytes.Length;
         float[] output = new float[length];

         fixed (byte* pBytes = bytes)
         fixed (float* pF = output)
         {
            float* pFloat = pF;
            byte* pByte = pBytes;
            for (int ii = 0; ii < length; ii++, pFloat++, pByte++)
            {
               (*pFloat) = *pByte;
            }
         }

         return output;
      }

      /// <summary>
      /// Finds the grid's own range first, so the smallest value maps to byte 0 and the largest to
      /// 255.
      /// </summary>
      public static byte[] GetBytesScaled(ArrayF anArrayF)
      {
         float min, max;
         // On an empty array min stays Single.MaxValue and max stays Single.MinValue.
         GetMinMax(anArrayF.Data, out min, out max);
         // Example: min 10, max 60 gives scale 5.1, so 10 maps to 0 and 60 maps to 255. If every
         // value is equal, max - min is 0 and the scale becomes infinite.
         float scale = (255.0f / (max - min));
         return ArrayFToBytes(anArrayF, -min, scale);
      }

      /// <summary>
      /// The caller fixes the range, and values outside it are clamped. Example: min 0 and max 100
      /// give scale 2.55, so 50 becomes 127.5, which is truncated to 127.
      /// </summary>
      public static byte[] GetBytesScaled(ArrayF anArrayF, float min, float max)
      {
         float scale = (255.0f / (max - min));
         return ArrayFToBytes(anArrayF, -min, scale);
      }

      /// <summary>
      /// Same min-to-0 and max-to-255 mapping as GetBytesScaled, but it produces an 8bpp bitmap
      /// through ArrayFToBitmap.
      /// </summary>
      public static Bitmap GetBitmapScaled(ArrayF anArrayF)
      {
         float min, max;
         GetMinMax(anArrayF.Data, out min, out max);
         float scale = (255.0f / (max - min));
         return ArrayFToBitmap(anArrayF, -min, scale);
      }

      /// <summary>
      /// With this overload there is no offset; the values are only multiplied by aScale.
      /// </summary>
      public static Bitmap GetBitmapScaled(ArrayF anArrayF, float aScale)
      {
         return ArrayFToBitmap(anArrayF, 0.0f, aScale);
      }

      /// <summary>
      /// With a fixed aMin and aMax, several grids rendered with the same pair give the same grey
      /// for the same value, unlike the overload that finds the range from the data.
      /// </summary>
      public static Bitmap GetBitmapScaled(ArrayF anArrayF, float aMin, float aMax)
      {
         float scale = (255.0f / (aMax - aMin));
         return ArrayFToBitmap(anArrayF, -aMin, scale);
      }
      /// <summary>
      /// Returns one grid for 8bpp images, R,G,B for 24bpp and R,G,B,A for 32bpp; any other format
      /// gives null.
      /// </summary>
      public static unsafe ArrayF[] Bitmap2ArrayFsRGB(Bitmap image)
      {
         // Stays null unless the format is one of the three handled below, which is how an
         // unsupported format is reported.
         ArrayF[] arrayFs = null;

         int width = image.Width;
         int height = image.Height;

         if (image.PixelFormat == PixelFormat.Format8bppIndexed)
         {
            arrayFs = new ArrayF[1];
            float[] greys = Bitmap2FloatArray(image);
            if (greys != null)
               arrayFs[0] = new ArrayF(width, height, greys);
         }
         else if (image.PixelFormat == PixelFormat.Format24bppRgb)
         {
            ArrayF arrayFR = new ArrayF(width, height);
            ArrayF arrayFG = new ArrayF(width, height);
            ArrayF arrayFB = new ArrayF(width, height);
            // The image is locked in its own format, so the bytes read are the stored pixel bytes
            // with no conversion.
            BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            int stride = bitmapData.Stride;
            // Example: a 24bpp row of width 5 is 15 bytes, so with a stride of 16 the pad is 1
            // byte.
            int scanLinePad = stride - width*3;
            fixed (float* pArrayR = arrayFR.Data, pArrayG = arrayFG.Data, pArrayB = arrayFB.Data)
            {
               float* pArrayRValue = pArrayR;
               float* pArrayGValue = pArrayG;
               float* pArrayBValue = pArrayB;
               // Locked 24bpp pixels are stored as blue, green, red, so pPixel[2] feeds the red
               // grid and pPixel[0] the blue grid.
               byte* pPixel = (byte*)bitmapData.Scan0.ToPointer();
               for (int jj = 0; jj < height; jj++)
               {
                  for (int ii = 0; ii < width; ii++, pArrayRValue++, pArrayGValue++, pArrayBValue++, pPixel += 3)
                  {
                     (*pArrayRValue) = pPixel[2];
                     (*pArrayGValue) = pPixel[1];
                     (*pArrayBValue) = pPixel[0];
                  }
                  pPixel += scanLinePad;
               }
            }
            image.UnlockBits(bitmapData);
            arrayFs = new ArrayF[] {arrayFR, arrayFG, arrayFB};
         }
         else if (image.PixelFormat == PixelFormat.Format32bppArgb)
         {
            ArrayF arrayFR = new ArrayF(width, height);
            ArrayF arrayFG = new ArrayF(width, height);
            ArrayF arrayFB = new ArrayF(width, height);
            ArrayF arrayFA = new ArrayF(width, height);
            BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int stride = bitmapData.Stride;
            // Each 32bpp pixel takes 4 bytes, so the pad is the stride less width*4.
            int scanLinePad = stride - width*4;
            fixed (float* pArrayR = arrayFR.Data, pArrayG = arrayFG.Data, pArrayB = arrayFB.Data, pArrayA = arrayFA.Data)
            {
               float* pArrayRValue = pArrayR;
               float* pArrayGValue = pArrayG;
               float* pArrayBValue = pArrayB;
               float* pArrayAValue = pArrayA;
               // Bytes come in B, G, R, A order, so alpha is pPixel[3] and is kept as its own
               // grid.
               byte* pPixel = (byte*)bitmapData.Scan0.ToPointer();
               for (int jj = 0; jj < height; jj++)
               {
                  for (int ii = 0; ii < width; ii++, pArrayRValue++, pArrayGValue++, pArrayBValue++, pArrayAValue++, pPixel += 4)
                  {
                     (*pArrayRValue) = pPixel[2];
                     (*pArrayGValue) = pPixel[1];
                     (*pArrayBValue) = pPixel[0];
                     (*pArrayAValue) = pPixel[3];
                  }
                  pPixel += scanLinePad;
               }
            }
            image.UnlockBits(bitmapData);
            arrayFs = new ArrayF[] {arrayFR, arrayFG, arrayFB, arrayFA};
         }
         return arrayFs;
      }

      /// <summary>
      /// Reads the pixels exactly as Bitmap2ArrayFsRGB does; only the order of the returned grids
      /// differs. 8bpp images still give one grid, and other formats give null.
      /// </summary>
      public static unsafe ArrayF[] Bitmap2ArrayFsBGR(Bitmap image)
      {
         ArrayF[] arrayFs = null;

         int width = image.Width;
         int height = image.Height;

         if (image.PixelFormat == PixelFormat.Format8bppIndexed)
         {
            arrayFs = new ArrayF[1];
            float[] greys = Bitmap2FloatArray(image);
            if (greys != null)
               arrayFs[0] = new ArrayF(width, height, greys);
         }
         else if (image.PixelFormat == PixelFormat.Format24bppRgb)
         {
            ArrayF arrayFR = new ArrayF(width, height);
            ArrayF arrayFG = new ArrayF(width, height);
            ArrayF arrayFB = new ArrayF(width, height);
            BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            int stride = bitmapData.Stride;
            int scanLinePad = stride - width*3;
            fixed (float* pArrayR = arrayFR.Data, pArrayG = arrayFG.Data, pArrayB = arrayFB.Data)
            {
               float* pArrayRValue = pArrayR;
               float* pArrayGValue = pArrayG;
               float* pArrayBValue = pArrayB;
               byte* pPixel = (byte*)bitmapData.Scan0.ToPointer();
               for (int jj = 0; jj < height; jj++)
               {
                  for (int ii = 0; ii < width; ii++, pArrayRValue++, pArrayGValue++, pArrayBValue++, pPixel += 3)
                  {
                     (*pArrayRValue) = pPixel[2];
                     (*pArrayGValue) = pPixel[1];
                     (*pArrayBValue) = pPixel[0];
                  }
                  pPixel += scanLinePad;
               }
            }
            image.UnlockBits(bitmapData);
            // The channels are the same as in the RGB version, but returned in B, G, R order.
            arrayFs = new ArrayF[] {arrayFB, arrayFG, arrayFR};
         }
         else if (image.PixelFormat == PixelFormat.Format32bppArgb)
         {
            ArrayF arrayFR = new ArrayF(width, height);
            ArrayF arrayFG = new ArrayF(width, height);
            ArrayF arrayFB = new ArrayF(width, height);
            ArrayF arrayFA = new ArrayF(width, height);
            BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int stride = bitmapData.Stride;
            int scanLinePad = stride - width*4;
            fixed (float* pArrayR = arrayFR.Data, pArrayG = arrayFG.Data, pArrayB = arrayFB.Data, pArrayA = arrayFA.Data)
            {
               float* pArrayRValue = pArrayR;
               float* pArrayGValue = pArrayG;
               float* pArrayBValue = pArrayB;
               float* pArrayAValue = pArrayA;
               byte* pPixel = (byte*)bitmapData.Scan0.ToPointer();
               for (int jj = 0; jj < height; jj++)
               {
                  for (int ii = 0; ii < width; ii++, pArrayRValue++, pArrayGValue++, pArrayBValue++, pArrayAValue++, pPixel += 4)
                  {
                     (*pArrayRValue) = pPixel[2];
                     (*pArrayGValue) = pPixel[1];
                     (*pArrayBValue) = pPixel[0];
                     (*pArrayAValue) = pPixel[3];
                  }
                  pPixel += scanLinePad;
               }
            }
            image.UnlockBits(bitmapData);
            // Alpha stays in the last place in both versions, so only the three colour grids swap.
            arrayFs = new ArrayF[] { arrayFB, arrayFG, arrayFR, arrayFA };
         }
         return arrayFs;
      }

      /// <summary>
      /// Turns one image into a single channel in row order; the public constructor and the 8bpp
      /// branches of the channel readers use it.
      /// </summary>
      private static unsafe float[] Bitmap2FloatArray(Bitmap image)
      {
         int width = image.Width;
         int height = image.Height;
         float[] output = null;

         // Formats other than the three handled here return an all-zero array of the right size.
         output = new float[width*height];

         if (image.PixelFormat == PixelFormat.Format8bppIndexed)
         {
            BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            int stride = bitmapData.Stride;
            // For 8bpp indexed images the raw byte is the palette index, not a looked-up colour,
            // so the floats hold indices in 0 to 255.
            int scanLinePad = stride - width;
            fixed (float* pOut = output)
            {
               float* pValue = pOut;
               byte* pPixel = (byte*)bitmapData.Scan0.ToPointer();
               for (int jj = 0; jj < height; jj++)
               {
                  for (int ii = 0; ii < width; ii++, pValue++, pPixel++)
                     (*pValue) = (*pPixel);
                  pPixel += scanLinePad;
               }
            }
            image.UnlockBits(bitmapData);
         }
         else if (image.PixelFormat == PixelFormat.Format24bppRgb)
         {
            output = new float[width*height];
            BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            int stride = bitmapData.Stride;
            int scanLinePad = stride - width*3;
            fixed (float* pOut = output)
            {
               float* pScanLine = pOut;
               byte* pPixel = (byte*)bitmapData.Scan0.ToPointer();
               byte maxOfRgb;
               for (int jj = 0; jj < height; jj++)
               {
                  for (int ii = 0; ii < width; ii++, pScanLine++, pPixel += 3)
                  {
                     // Colour images become a single channel holding the brightest of R, G and B,
                     // not a weighted luminance. Locked pixel bytes are in B, G, R order, so
                     // pPixel[2] is red.
                     maxOfRgb = pPixel[2] > pPixel[1] ? pPixel[2] : pPixel[1];
                     maxOfRgb = pPixel[0] > maxOfRgb ? pPixel[0] : maxOfRgb;
                     (*pScanLine) = maxOfRgb;
                  }
                  pPixel += scanLinePad;
               }
            }
            image.UnlockBits(bitmapData);
         }
         else if (image.PixelFormat == PixelFormat.Format32bppArgb)
         {
            output = new float[width*height];
            BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int stride = bitmapData.Stride;
            int scanLinePad = stride - width*4;
            fixed (float* pOut = output)
            {
               float* pScanLine = pOut;
               byte* pPixel = (byte*)bitmapData.Scan0.ToPointer();
               byte maxOfRgb;
               for (int jj = 0; jj < height; jj++)
               {
                  for (int ii = 0; ii < width; ii++, pScanLine++, pPixel += 4)
                  {
                     // The alpha byte at pPixel[3] is ignored; only the colour bytes count toward
                     // the maximum.
                     maxOfRgb = pPixel[2] > pPixel[1] ? pPixel[2] : pPixel[1];
                     maxOfRgb = pPixel[0] > maxOfRgb ? pPixel[0] : maxOfRgb;
                     (*pScanLine) = maxOfRgb;
                  }
                  pPixel += scanLinePad;
               }
            }
            image.UnlockBits(bitmapData);
         }

         return output;
      }

      /// <summary>
      /// Every value is followed by a comma, the last one in a row included, and each row ends with
      /// Environment.NewLine. Values use the current culture's number format.
      /// </summary>
      public string Data2Text()
      {
         int idx = 0;
         var sb=new StringBuilder();
         for (int jj = 0; jj < _height; jj++)
         {
            for (int ii = 0; ii < _width; ii++, idx++)
            {
               sb.Append(_data[idx]);
               sb.Append(',');
            }
            sb.AppendLine();
         }
         return sb.ToString();
      }

      /// <summary>
      /// Writes the same layout as Data2Text straight to a file; the StreamWriter creates the file
      /// or overwrites an existing one.
      /// </summary>
      public void  SaveDataToTextFile(string aFileName)
      {
         using (StreamWriter sw=new StreamWriter(aFileName))
         {
            int idx = 0;
            for (int jj = 0; jj < _height; jj++)
            {
               for (int ii = 0; ii < _width; ii++, idx++)
                  sw.Write(_data[idx] + ",");
               sw.Write(Environment.NewLine);
            }
         }
      }
      /// <summary>
      /// FileMode.Create truncates an existing file. The layout is an int width, an int height and
      /// then the raw float values.
      /// </summary>
      public static void WriteToBinaryFile(string filePath, ArrayF arrayF)
      {
         using (var fStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
         using (var outf = new BinaryWriter(fStream))
         {
            outf.Write(arrayF.Width);
            outf.Write(arrayF.Height);
            // Floats are written in chunks of 4194304 by the helper; LoadFromBinaryFile reads them
            // back in one block after the two int dimensions.
            ByteArrayHelper.FloatArrayToFile(outf, arrayF.Data, 4194304);
         }
      }
      /// <summary>
      /// Reads the layout from WriteToBinaryFile: two ints, then width*height floats of four bytes
      /// each.
      /// </summary>
      public static ArrayF LoadFromBinaryFile(string filePath)
      {
         ArrayF arrayF = null;

         using (var fStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
         using (var inf = new BinaryReader(fStream))
         {
            int width = inf.ReadInt32();
            int height = inf.ReadInt32();
            // The 4-bytes-per-value check runs in long so a corrupt header cannot overflow before
            // the allocation; width*height*4 must fit in an int because it becomes the byte buffer
            // size.
            if (width < 0 || height < 0 || (long)width*height*4 > int.MaxValue)
               throw new InvalidDataException("Invalid array dimensions in " + filePath);
            int length = width*height;
            // Four bytes per float, so a 100x50 grid needs 20000 bytes after the 8-byte header.
            int byteSize = length*4;
            byte[] data = new byte[byteSize];
            // A single Read may return fewer bytes than asked for; any bytes not filled stay zero
            // and become 0.0f values.
            inf.Read(data, 0, byteSize);

            float[] dataF=new float[length];
            // BlockCopy reinterprets the raw bytes as floats in the machine's byte order, the
            // same order in which ByteArrayHelper wrote them.
            Buffer.BlockCopy(data,0, dataF,0,byteSize);
            // The float[] constructor keeps dataF as the grid's storage without copying, which is
            // fine here because nothing else holds the array.
            arrayF = new ArrayF(width,height,dataF);
         }
         return arrayF;
      }

      /// <summary>
      /// Writes an int width, an int height and then one byte per value, in the format
      /// LoadMaskFromBinaryFile reads back.
      /// </summary>
      public static void WriteMaskToBinaryFile(string filePath, ArrayF arrayF)
      {
         // Mask values are written as offset 0 and scale 1, so anything below 0 becomes 0,
         // anything above 255 becomes 255, and fractions are truncated: 0.9 is stored as 0.
         byte[] data=ArrayFToBytes(arrayF,0.0f,1.0f);
         using (var fStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
         using (var outf = new BinaryWriter(fStream))
         {
            outf.Write(arrayF.Width);
            outf.Write(arrayF.Height);
            outf.Write(data);
         }
      }
      /// <summary>
      /// Every loaded value is a whole number from 0 to 255, because each stored byte becomes one
      /// float.
      /// </summary>
      public static ArrayF LoadMaskFromBinaryFile(string filePath)
      {
         ArrayF arrayF = null;

         using (var fStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
         using (var inf = new BinaryReader(fStream))
         {
            int width = inf.ReadInt32();
            int height = inf.ReadInt32();
            // Each mask value takes one byte, so only width*height itself has to fit in an int.
            if (width < 0 || height < 0 || (long)width*height > int.MaxValue)
               throw new InvalidDataException("Invalid array dimensions in " + filePath);
            byte[] data = new byte[width * height];
            inf.Read(data, 0, width * height);
            // BytesToFloats allocates a new float array, which the float[] constructor then keeps
            // as the grid's storage.
            float[] dataF = BytesToFloats(data);
            arrayF = new ArrayF(width, height, dataF);
         }
         return arrayF;
      }

      /// <summary>
      /// Reads Width*Height doubles in storage order and narrows each to float, so large magnitudes
      /// can become infinity and precision drops to float.
      /// </summary>
      public static unsafe ArrayF FromArrayD(ArrayD arrayD)
      {
         ArrayF arrayFRet=new ArrayF(arrayD.Width,arrayD.Height);
         int length = arrayFRet.Length;
         fixed (float* pRet = arrayFRet.Data)
         fixed (double* pOrig = arrayD.Data)
         {
            float* pRetValue = pRet;
            double* pOrigValue = pOrig;
            for (int ii = 0; ii < length; ii++, pRetValue++, pOrigValue++)
            {
                *pRetValue = (float) *pOrigValue;
            }
         }
         return arrayFRet;
      }

      /// <summary>
      /// Wraps the static GetMinMax over this grid's whole array. An empty grid gives Min of
      /// Single.MaxValue and Max of Single.MinValue.
      /// </summary>
      public MinMax GetMinMax()
      {
         float min;
         float max;
         GetMinMax(_data,out min,out max);

         // MinMax is a mutable holder with public fields.
         return new MinMax() { Min = min, Max = max };
      }

      /// <summary>
      /// Returned by the instance GetMinMax; ToString prints both fields for logging.
      /// </summary>
      public class MinMax
      {
         public float Max;
         public float Min;

         public override string ToString()
         {
            return "Min: " + Min + " Max: " + Max;
         }
      }

      /// <summary>
      /// Returns the row index of the smallest value in the column. Example: a column of [5,2,2,7]
      /// returns 1, since the strict comparison keeps the first 2.
      /// </summary>
      public static unsafe int GetMinInColumnIdx(ArrayF anArrayF,int aColumnIdx)
      {
         int width = anArrayF.Width;
         int height = anArrayF.Height;
         Single min = Single.MaxValue;
         // Row 0 is returned when no value is below the seed, for example a column of all NaN or
         // all Single.MaxValue. Ties keep the first row found.
         int retRow = 0;
         float[] data = anArrayF._data;
         int idxColumn = aColumnIdx;
         int idxRow = 0;
         // With row 0, Coord2Ind gives just aColumnIdx, the column's first cell; the loop then
         // steps by width to reach the next row.
         int iCoord = anArrayF.Coord2Ind(idxColumn, idxRow);

         fixed (float* pA = data)
         {
            float* pValue = pA;
            pValue += iCoord;
            for (int jj = 0; jj < height; jj++, pValue += width)
            {
               if (*pValue < min)
               {
                  min = *pValue;
                  retRow = jj;
               }
            }
         }
         return retRow;
      }


      /// <summary>
      /// Returns the column index of the smallest value in the row. Example: a row of [3,1,4,1]
      /// returns 1, since the first 1 is kept, and a row of all NaN returns 0.
      /// </summary>
      public static unsafe int GetMinInRowIdx(ArrayF anArrayF, int aRowIdx)
      {
         int width = anArrayF.Width;
         Single min = Single.MaxValue;
         int retCol = 0;
         float[] data = anArrayF._data;
         int idxColumn = 0;
         int idxRow = aRowIdx;
         int iCoord = anArrayF.Coord2Ind(idxColumn, idxRow);
         fixed (float* pA = data)
         {
            float* pValue = pA;
            pValue += iCoord;
            for (int ii = 0; ii < width; ii++, pValue++)
            {
               if (*pValue < min)
               {
                  min = *pValue;
                  retCol = ii;
               }
            }
         }
         return retCol;
      }

      /// <summary>
      /// Returns one maximum per column. Example: rows [1,5] and [4,2] give [4,5].
      /// </summary>
      public static unsafe VectorF GetMaxInColumns(ArrayF anArrayF)
      {
         int width = anArrayF.Width;
         int height = anArrayF.Height;
         float[] data = anArrayF._data;
         VectorF retMax = new VectorF(width);
         // Starting at Single.MinValue means any finite value replaces the seed; a column made up
         // entirely of NaN keeps it.
         retMax.SetValue(Single.MinValue);
         fixed (float* pA = data, pRet=retMax.Data)
         {
            float* pValue = pA;
            float* pMax = pRet;
            for (int jj = 0; jj < height; jj++)
            {
               // pMax goes back to the first column on every row while pValue runs on through the
               // grid, so each value is compared with its own column's running maximum.
               pMax = pRet;
               for (int ii = 0; ii < width; ii++, pValue++, pMax++)
               {
                  if (*pValue > *pMax)
                  {
                     *pMax = *pValue;
                  }
               }
            }
         }
         return retMax;
      }

      /// <summary>
      /// Returns the row of the largest value in the column. Ties keep the first row, and a column
      /// with nothing above Single.MinValue returns 0.
      /// </summary>
      public static unsafe int GetMaxInColumnIdx(ArrayF anArrayF, int aColumnIdx)
      {
         int width = anArrayF.Width;
         int height = anArrayF.Height;
         Single max = Single.MinValue;
         int retRow = 0;
         float[] data = anArrayF._data;
         int idxColumn = aColumnIdx;
         int idxRow = 0;
         int iCoord = anArrayF.Coord2Ind(idxColumn, idxRow);

         fixed (float* pA = data)
         {
            float* pValue = pA;
            pValue += iCoord;
            for (int jj = 0; jj < height; jj++, pValue += width)
            {
               if (*pValue > max)
               {
                  max = *pValue;
                  retRow = jj;
               }
            }
         }
         return retRow;
      }


      /// <summary>
      /// Scans Width cells starting at aRowIdx*Width and returns the column of the largest one.
      /// </summary>
      public static unsafe int GetMaxInRowIdx(ArrayF anArrayF, int aRowIdx)
      {
         int width = anArrayF.Width;
         Single max = Single.MinValue;
         // Ties keep the first column found, because the comparison is strict.
         int retCol = 0;
         float[] data = anArrayF._data;
         int idxColumn = 0;
         int idxRow = aRowIdx;
         int iCoord = anArrayF.Coord2Ind(idxColumn, idxRow);
         fixed (float* pA = data)
         {
            float* pValue = pA;
            pValue += iCoord;
            for (int ii = 0; ii < width; ii++, pValue++)
            {
               if (*pValue > max)
               {
                  max = *pValue;
                  retCol = ii;
               }
            }
         }
         return retCol;
      }

      /// <summary>
      /// For an empty array min is returned as Single.MaxValue and max as Single.MinValue. NaN
      /// values never win either comparison.
      /// </summary>
      public static unsafe void GetMinMax(float[] data, out float min, out float max)
      {
         // Works on any float array and uses its own Length, not a grid's _length, so it covers
         // the whole array passed in.
         int length=data.Length;
         min = Single.MaxValue;
         max = Single.MinValue;
         fixed (float* pA = data)
         {
            float* pValue = pA;
            for (int ii = 0; ii < length; ii++, pValue++)
            {
               if (*pValue < min) min = *pValue;
               if (*pValue > max) max = *pValue;
            }
         }
      }


      #region ArrayF-ArrayF
      /// <summary>
      /// Sizes are not checked: the result takes a's shape and b is read for a.Length elements, so
      /// b must have at least as many.
      /// </summary>
      public static unsafe ArrayF operator +(ArrayF a, ArrayF b)
      {
         // Example: [1,2] plus [10,20] gives [11,22]. Both operands are left unchanged.
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         fixed (float* pSrc2 = b.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            float* pSrc2Value = pSrc2;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++, pSrc2Value++)
               *pDestValue = *pSrc1Value + *pSrc2Value;
         }

         return arrayF1;
      }

      /// <summary>
      /// Subtracts b from a element by element into a new grid shaped like a.
      /// </summary>
      public static unsafe ArrayF operator -(ArrayF a, ArrayF b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         fixed (float* pSrc2 = b.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            float* pSrc2Value = pSrc2;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++, pSrc2Value++)
               *pDestValue = *pSrc1Value - *pSrc2Value;
         }

         return arrayF1;
      }

      /// <summary>
      /// This is an element-wise product, not a matrix product: each cell is multiplied only by the
      /// cell at the same index in b.
      /// </summary>
      public static unsafe ArrayF operator *(ArrayF a, ArrayF b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         fixed (float* pSrc2 = b.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            float* pSrc2Value = pSrc2;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++, pSrc2Value++)
               *pDestValue = *pSrc1Value * *pSrc2Value;
         }

         return arrayF1;
      }

      /// <summary>
      /// Follows IEEE float rules, so dividing a nonzero value by zero gives an infinity and 0
      /// divided by 0 gives NaN, with no exception.
      /// </summary>
      public static unsafe ArrayF operator /(ArrayF a, ArrayF b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         fixed (float* pSrc2 = b.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            float* pSrc2Value = pSrc2;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++, pSrc2Value++)
               *pDestValue = *pSrc1Value / *pSrc2Value;
         }

         return arrayF1;
      }
      #endregion

      #region ArrayF-float
      /// <summary>
      /// Adds the same scalar to every cell of a new grid; a itself is unchanged.
      /// </summary>
      public static unsafe ArrayF operator +(ArrayF a, float b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++)
               *pDestValue = *pSrc1Value + b;
         }

         return arrayF1;
      }

      /// <summary>
      /// Subtracts the scalar from every cell into a new grid shaped like a.
      /// </summary>
      public static unsafe ArrayF operator -(ArrayF a, float b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++)
               *pDestValue = *pSrc1Value - b;
         }

         return arrayF1;
      }

      /// <summary>
      /// Scales every cell by b into a new grid; multiplying by 0 still leaves NaN and infinite
      /// cells as NaN.
      /// </summary>
      public static unsafe ArrayF operator *(ArrayF a, float b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;

            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++)
               *pDestValue = *pSrc1Value * b;
         }

         return arrayF1;
      }

      /// <summary>
      /// A b of 0 gives infinities for nonzero cells and NaN for zero cells, following IEEE float
      /// rules.
      /// </summary>
      public static unsafe ArrayF operator /(ArrayF a, float b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;

            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++)
               *pDestValue = *pSrc1Value/b;
         }

         return arrayF1;
      }
      #endregion

      #region unary-minus

      /// <summary>
      /// Negation flips only the sign, so 0.0 becomes -0.0, which still compares equal to 0.0.
      /// </summary>
      public static unsafe ArrayF operator -(ArrayF a)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++)
               *pDestValue = -(*pSrc1Value);
         }

         return arrayF1;
      }
      #endregion

      #region logical
      /// <summary>
      /// The result starts all zero from the constructor, so only matches need to be written;
      /// elements that fail the test keep LogicFalse.
      /// </summary>
      public static unsafe ArrayF operator <(ArrayF a, float b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++)
               if (*pSrc1Value < b)
                  *pDestValue = LogicTrue;
         }

         return arrayF1;
      }

      /// <summary>
      /// NaN cells fail the comparison and keep LogicFalse.
      /// </summary>
      public static unsafe ArrayF operator >(ArrayF a, float b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++)
               if (*pSrc1Value > b)
                  *pDestValue = LogicTrue;
         }

         return arrayF1;
      }

      /// <summary>
      /// Compares cell by cell at the same index in both grids and sets 1.0 where a is strictly
      /// greater.
      /// </summary>
      public static unsafe ArrayF operator >(ArrayF a, ArrayF b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         fixed (float* pSrc2 = b.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            float* pSrc2Value = pSrc2;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++, pSrc2Value++)
               if (*pSrc1Value > *pSrc2Value)
                  *pDestValue = LogicTrue;
         }

         return arrayF1;
      }

      /// <summary>
      /// Sets 1.0 where a is strictly less than b at the same index; equal cells stay 0.0.
      /// </summary>
      public static unsafe ArrayF operator <(ArrayF a, ArrayF b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         fixed (float* pSrc2 = b.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            float* pSrc2Value = pSrc2;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++, pSrc2Value++)
               if (*pSrc1Value < *pSrc2Value)
                  *pDestValue = LogicTrue;
         }

         return arrayF1;
      }

      /// <summary>
      /// This returns a mask grid, not a bool, so a == null cannot be used as a null test; use
      /// IsNull instead, which uses ReferenceEquals.
      /// </summary>
      public static unsafe ArrayF operator ==(ArrayF a, ArrayF b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         fixed (float* pSrc2 = b.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            float* pSrc2Value = pSrc2;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++, pSrc2Value++)
               if (*pSrc1Value == *pSrc2Value)
                  *pDestValue = LogicTrue;
         }

         return arrayF1;
      }

      /// <summary>
      /// Exact float equality: a value such as 0.1+0.2 will not match 0.3, and a NaN b never
      /// matches.
      /// </summary>
      public static unsafe ArrayF operator ==(ArrayF a, float b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++)
               if (*pSrc1Value == b)
                  *pDestValue = LogicTrue;
         }

         return arrayF1;
      }

      /// <summary>
      /// A NaN cell always counts as different, because NaN != b is true for every b, NaN included.
      /// </summary>
      public static unsafe ArrayF operator !=(ArrayF a, float b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++)
               if (*pSrc1Value != b)
                  *pDestValue = LogicTrue;
         }

         return arrayF1;
      }

      /// <summary>
      /// Sets 1.0 wherever the two cells differ, including every cell where either value is NaN.
      /// </summary>
      public static unsafe ArrayF operator !=(ArrayF a, ArrayF b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         fixed (float* pSrc2 = b.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            float* pSrc2Value = pSrc2;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++, pSrc2Value++)
               if (*pSrc1Value != *pSrc2Value)
                  *pDestValue = LogicTrue;
         }

         return arrayF1;
      }

      /// <summary>
      /// An element counts as true only when it is strictly positive, so negative values count as
      /// false.
      /// </summary>
      public static unsafe ArrayF operator &(ArrayF a, ArrayF b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         fixed (float* pSrc2 = b.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            float* pSrc2Value = pSrc2;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++, pSrc2Value++)
               if (*pSrc1Value > 0.0f && *pSrc2Value > 0.0f)
                  *pDestValue = LogicTrue;
         }

         return arrayF1;
      }

      /// <summary>
      /// Uses the same strictly positive test as the &amp; operator. Example: a [0,2,-1] and b
      /// [0,0,3] give [0,1,1].
      /// </summary>
      public static unsafe ArrayF operator |(ArrayF a, ArrayF b)
      {
         ArrayF arrayF1 = new ArrayF(a._width, a._height);
         int length = a.Length;
         fixed (float* pDest = arrayF1.Data)
         fixed (float* pSrc1 = a.Data)
         fixed (float* pSrc2 = b.Data)
         {
            float* pDestValue = pDest;
            float* pSrc1Value = pSrc1;
            float* pSrc2Value = pSrc2;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++, pSrc2Value++)
               if (*pSrc1Value > 0.0f || *pSrc2Value > 0.0f)
                  *pDestValue = LogicTrue;
         }

         return arrayF1;
      }
      #endregion
   }
}
