using System.Drawing;
using System.Drawing.Drawing2D;
using OpenTK;

namespace EvlaLin.ImageProcessing
{
	/// <summary>
	/// OpenTK dependency for scale, offset and rot. Allows for central determination of transformation
	/// </summary>
	public class TransFormation2D
	{
		/// <summary>
		/// Every setter marks the cached matrix stale. It is rebuilt on the next read of
		/// TheTransform or TheMatrix, so several changes cost one rebuild.
		/// </summary>
		public float Scale  { get { return scale; } set { needsUpdating = true;  scale = value; } }
		public float OffsetX{ get { return offsetX; } set { needsUpdating = true; offsetX = value; } }
		public float OffsetY{ get { return offsetY; } set { needsUpdating = true; offsetY = value; } }
		public PointF Offset { get { return new PointF(offsetX, offsetY); } set { offsetX = value.X; offsetY = value.Y; needsUpdating = true; } }
		public float Rotation{ get { return rotation; } set { needsUpdating = true; rotation = value; } }
		
		public bool FlipX {
			get {
				return flipX;
			}
			set {
				flipX = value;
				needsUpdating = true;
			}
		}
		
		public bool FlipY {
			get {
				return flipY;
			}
			set {
				flipY = value;
				needsUpdating = true;
			}
		}

		public Matrix3 TheTransform {
			get {
				if ( needsUpdating ) 
					UpdateTransformation();
				return theTransform;
			}
		}
		
		/// <summary>
		/// Rows 0 and 1 are the linear part and row 2 the translation, in GDI+ Matrix(m11, m12,
		/// m21, m22, dx, dy) order. Each read returns a new IDisposable Matrix that the caller
		/// owns.
		/// </summary>
		public Matrix TheMatrix {
			get {
				if ( needsUpdating )
					UpdateTransformation();
				return new Matrix(theTransform.M11, theTransform.M12,
				                  theTransform.M21, theTransform.M22,
				                  theTransform.M31, theTransform.M32);
			}
		}

		private bool needsUpdating = true;
		private float offsetX = 0;
		private float offsetY = 0;
		private float rotation = 0;
		private float scale = 1;

		//The transform is dependent on - scale, offset and rotation
		private Matrix3 theTransform = Matrix3.Identity;
		
		// Use this to flip output horizontally and vertically
		private bool flipX = false;
		private bool flipY = false;

		/// <summary>
		/// Generate the transform
		/// </summary>
		private void UpdateTransformation()
		{
			// With OpenTK row vectors a point is rotated, then scaled, then translated, so the
			// offset is in screen units and is neither rotated nor scaled.
			theTransform = Matrix3.CreateRotationZ(rotation);
			// Flipping negates the scale on that axis in the matrix only.
			theTransform *= Matrix3.CreateScale(flipX?-scale:scale, flipY?-scale:scale, 1.0f);
			theTransform *= CreateTranslation(offsetX, offsetY);
			
			needsUpdating = false;
		}

		private static Matrix3 CreateTranslation(float x, float y)
		{
			var result = Matrix3.Identity;
			result.Row2 = new Vector3(x, y, 1.0f);
			return result;
		}

		public TransFormation2D Clone()
		{
			// Goes through the setters, so the copy builds its own matrix on first use.
			return new TransFormation2D()
			{
				OffsetX = OffsetX,
				OffsetY = OffsetY,
				Scale = Scale,
				Rotation = Rotation,
				FlipX = FlipX,
				FlipY = FlipY
			};
		}
		
		/// <summary>
		/// Uses only scale and offset, not rotation or flip, and maps the pixel centre. With scale
		/// 2 and offset 10, x = 3 gives (3 + 0.5) * 2 + 10 = 17.
		/// </summary>
		public PointF ScalePointF(PointF aPointF)
		{
			return new PointF((float)ScaleX(aPointF.X), (float)ScaleY(aPointF.Y));
		}
		
		public PointF ScalePoint(Point aPoint)
		{
			return new PointF((float)ScaleX(aPoint.X), (float)ScaleY(aPoint.Y));
		}
		
		/// <summary>
		/// Scales size
		/// SpecialCase - it doesn't take offset into account for scaling
		/// </summary>
		/// <param name="aSizeF">Input Size</param>
		/// <returns>scaled size</returns>
		public SizeF ScaleSizeF(SizeF aSizeF)
		{
			return new SizeF(aSizeF.Width * scale, aSizeF.Height * scale);
		}
		
		/// <summary>
		/// Inverse scale a distance
		/// SpecialCase - it doesn't take offset into account for scaling, neither does a distance have a k+0.5 value. Like the single ScaleDim uses
		/// Reason for existance: Scaling of a line-width for example, where it is a distance, but not a coordinate.
		/// </summary>
		/// <param name="aDistance">Input distance</param>
		/// <returns>inverse scaled distance</returns>
		public double InvScaleDistance(double aDistance)
		{
			return aDistance / scale;
		}
		
		/// <summary>
		/// The pixel that holds the point; a point on a pixel's left or top edge names that pixel.
		/// </summary>
		public Point InvScalePoint(Point aPoint)
		{
			return new Point((int)System.Math.Floor(InvScaleX(aPoint.X) + 0.5), (int)System.Math.Floor(InvScaleY(aPoint.Y) + 0.5));
		}
		
		public PointF InvScalePointF(Point aPoint)
		{
			return new PointF((float)InvScaleX(aPoint.X), (float)InvScaleY(aPoint.Y));
		}
		
		public PointF InvScalePointF(PointF aPoint)
		{
			return new PointF((float)InvScaleX(aPoint.X), (float)InvScaleY(aPoint.Y));
		}
		
		/// <summary>
		/// Scale a distance
		/// SpecialCase - it doesn't take offset into account for scaling, neither does a distance have a k+0.5 value. As the single ScaleDim uses
		/// Reason for existence: Scaling of a line-width for example, where it is a distance, but not a coordinate.
		/// </summary>
		/// <param name="aDistance">Input distance</param>
		/// <returns>scaled distance</returns>
		public double ScaleDistance(double aDistance)
		{
			return aDistance * scale;
		}
		
		private double ScaleX(double aValue) { return ScaleDim(aValue) + offsetX; }
		private double ScaleY(double aValue) { return ScaleDim(aValue) + offsetY; }
		private double ScaleDim(double aValue) { return (aValue+0.5) * scale; }
		
		/// <summary>
		/// This is the inverse of ScaleX: (17 - 10) / 2 - 0.5 = 3.
		/// </summary>
		private double InvScaleX(double aValue) { return InvScale(aValue - offsetX); }
		private double InvScaleY(double aValue) { return InvScale(aValue - offsetY); }
		private double InvScale(double aValue){
			// A zero scale maps every point to 0 rather than dividing by zero.
			if ( scale == 0 ) return 0;
			else			  return aValue / scale - 0.5;
		}
		
		public SizeF InvScaleSizeF(SizeF aSizeF)
		{
			return new SizeF(aSizeF.Width / scale, aSizeF.Height / scale);
		}
	}
}
