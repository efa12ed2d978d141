namespace EvlaLin.MathAndStats
{
   /// <summary>
   /// A 1-D float vector; Data is the live backing array, so it can be pinned and written through.
   /// </summary>
   public class VectorF
   {
      private readonly float[] _data;

      public float[] Data
      {
         get { return _data; }
      }
      public int Length
      {
         get { return _data.Length; }
      }

      public float this[int anIndex]
      {
         get { return _data[anIndex]; }
         set { _data[anIndex] = value; }
      }

      /// <summary>
      /// All elements start at zero.
      /// </summary>
      public VectorF(int length)
      {
         _data = new float[length];
      }

      public void SetValue(float aValue)
      {
         for (int i = 0; i < _data.Length; i++)
            _data[i] = aValue;
      }

      /// <summary>
      /// Example: length 3, start 5 gives 5, 6, 7.
      /// </summary>
      public static VectorF GetLinearVector(int length, float start)
      {
         VectorF vectorF = new VectorF(length);
         for (int i = 0; i < length; i++)
            vectorF._data[i] = start + i;
         return vectorF;
      }
   }
}
