namespace EvlaLin.MathAndStats
{
   public static class VectorTools
   {
      /// <summary>
      /// Returns a new array with the same values, so changes to one do not show in the other.
      /// </summary>
      public static float[] CopyArray(float[] anArray)
      {
         return (float[])anArray.Clone();
      }
   }
}
