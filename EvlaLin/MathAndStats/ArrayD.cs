using System;

namespace EvlaLin.MathAndStats
{
   /// <summary>
   /// The double twin of ArrayF: a grid stored row by row in one flat array, element (x, y) at
   /// y*Width + x. It has none of ArrayF's element-wise == and != operators, so a == null is an
   /// ordinary null test here.
   /// </summary>
   public class ArrayD
   {
      private readonly double[] _data;
      private readonly int _height;
      private readonly int _length;
      private readonly int _width;

      private const double LogicTrue = 1.0;

      public double[] Data
      {
         get { return _data; }
      }
      public int Width
      {
         get { return _width; }
      }
      public int Height
      {
         get { return _height; }
      }

      public ArrayD(int width, int height)
      {
         _width = width;
         _height = height;
         _length = width*height;
         _data = new double[_length];
      }

      public unsafe double Sum()
      {
         double sum = 0.0;
         fixed (double* pArray = _data)
         {
            double* pValue = pArray;
            for (int ii = 0; ii < _length; ii++, pValue++)
               sum += *pValue;
         }

         return sum;
      }

      /// <summary>
      /// Works in place on the grid passed in; negative values become NaN.
      /// </summary>
      public static unsafe void SquareRootOfEachValue(ArrayD arrayD)
      {
         int count = arrayD._length;
         fixed (double* pArray1 = arrayD._data)
         {
            double* pValue1 = pArray1;
            for (int ii = 0; ii < count; ii++, pValue1++)
               *pValue1 = Math.Sqrt(*pValue1);
         }
      }

      public static ArrayF ToArrayF(ArrayD arrayD)
      {
         return ArrayF.FromArrayD(arrayD);
      }

      public static unsafe ArrayD operator /(ArrayD a, double b)
      {
         ArrayD arrayD1 = new ArrayD(a._width, a._height);
         int length = a._length;
         fixed (double* pDest = arrayD1._data)
         fixed (double* pSrc1 = a._data)
         {
            double* pDestValue = pDest;
            double* pSrc1Value = pSrc1;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++)
               *pDestValue = *pSrc1Value/b;
         }

         return arrayD1;
      }

      /// <summary>
      /// The comparisons return a 0/1 mask grid; only matches are written, the rest keep the zero
      /// of the new grid.
      /// </summary>
      public static ArrayD operator >(ArrayD a, double b)
      {
         return Mask(a, value => value > b);
      }

      public static ArrayD operator <(ArrayD a, double b)
      {
         return Mask(a, value => value < b);
      }

      private static unsafe ArrayD Mask(ArrayD a, Func<double, bool> aTest)
      {
         ArrayD arrayD1 = new ArrayD(a._width, a._height);
         int length = a._length;
         fixed (double* pDest = arrayD1._data)
         fixed (double* pSrc1 = a._data)
         {
            double* pDestValue = pDest;
            double* pSrc1Value = pSrc1;
            for (int ii = 0; ii < length; ii++, pDestValue++, pSrc1Value++)
               if (aTest(*pSrc1Value))
                  *pDestValue = LogicTrue;
         }

         return arrayD1;
      }
   }
}
