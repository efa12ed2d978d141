namespace EvlaLin.MathAndStats
{
   /// <summary>
   /// The double twin of VectorF; Data is the live backing array, so it can be pinned and written
   /// through.
   /// </summary>
   public class VectorD
   {
      private readonly double[] _data;

      public double[] Data
      {
         get { return _data; }
      }
      public int Length
      {
         get { return _data.Length; }
      }

      public double this[int anIndex]
      {
         get { return _data[anIndex]; }
         set { _data[anIndex] = value; }
      }

      /// <summary>
      /// All elements start at zero.
      /// </summary>
      public VectorD(int length)
      {
         _data = new double[length];
      }

      /// <summary>
      /// Example: length 3, start 5 gives 5, 6, 7.
      /// </summary>
      public static VectorD GetLinearVector(int length, double start)
      {
         VectorD vectorD = new VectorD(length);
         for (int i = 0; i < length; i++)
            vectorD._data[i] = start + i;
         return vectorD;
      }

      /// <summary>
      /// Returns a new vector with every element divided by b.
      /// </summary>
      public static VectorD operator /(VectorD a, double b)
      {
         VectorD vectorD = new VectorD(a.Length);
         for (int i = 0; i < a.Length; i++)
            vectorD._data[i] = a._data[i]/b;
         return vectorD;
      }
   }
}
