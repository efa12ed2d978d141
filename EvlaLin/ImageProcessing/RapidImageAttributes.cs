/*
 * Keeps one GDI+ ImageAttributes for drawing bitmaps and changes it in place, setting gamma
 * directly and transparency through an identity color matrix whose alpha entry is overwritten.
 */
using System.Drawing.Imaging;

namespace EvlaLin.ImageProcessing
{
	public class RapidImageAttributes
	{
		public System.Drawing.Imaging.ImageAttributes ImageAttrib
		{
			get {
				return imageAttrib;
			}
		}
		
		public void SetGamme(float aGamma)
		{
			imageAttrib.SetGamma(aGamma);
		}
		
		private ImageAttributes imageAttrib = new ImageAttributes();
		// Create a color matrix object 
		private ColorMatrix colorMatrix     = new ColorMatrix(colorMatrixElements); 

			
		public float Alpha { 
			get {
				return alpha;
			}
			set {
				alpha = value;
				SetAlpha(alpha);
			}
		}
		
		public void SetAlpha(float anAlpha)
		{
			// Matrix33 multiplies each pixel's alpha, so 0.5 draws the bitmap half transparent;
			// the matrix must be set again for the change to reach imageAttrib.
			colorMatrix.Matrix33=anAlpha;
			imageAttrib.SetColorMatrix(
				colorMatrix,
				ColorMatrixFlag.Default, 
				ColorAdjustType.Bitmap);
			
		}
		
		private float alpha       = 1.0f;
		
		// Make the matrix.
		private static float[][] colorMatrixElements = { 
			new float[] {1.0f,  0,  0,  0, 0}, 
			new float[] {0,  1.0f,  0,  0, 0}, 
			new float[] {0,  0,  1.0f,  0, 0}, 
			new float[] {0,  0,  0,  1.0f, 0}, 
			new float[] {0,  0,  0,  0, 1.0f},
		};
	}
}
