namespace EvlaLin.MathAndStats
{
   /// <summary>
   /// Integer 2-D vector, the int counterpart of OpenTK's Vector2.
   /// </summary>
   public struct Vector2I
   {
      public int X;
      public int Y;

      public Vector2I(int x, int y)
      {
         X = x;
         Y = y;
      }
   }
}
