/*
 * A Windows Forms control that shows a bitmap scaled to fit its bounds, draws overlays over it,
 * reports the pixel under the mouse and exports what it draws to a bitmap or EMF metafile. The
 * bitmap is either assigned directly or rendered from a float value grid (ArrayF), using a fixed
 * or an automatic value range. Assigning Image clones the bitmap, resets ImageRect to the image
 * size and calls UpdateScale. UpdateScale fits the transform's scale to the control, requests a
 * repaint and raises ScaleChanged. Painting applies that transform to both the bitmap and the
 * overlays, whose list is locked against concurrent edits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CodeToast;
using EvlaLin;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;
using EvlaLin.MathAndStats;
using RapidGui.Menu;
using MouseMoveEventArgs = RapidGui.HelperClasses.MouseMoveEventArgs;

namespace RapidGui.Controls
{
	public class RapidControlImage : UserControl, IImageOwner
	{
		public delegate void MouseMoveEventHandler(object sender, MouseMoveEventArgs args);

		public delegate void ImageControlEventHandler(object sender, ImageControlEventArgs args);

		private const GraphicsUnit GfxUnit = GraphicsUnit.Pixel;
		/// <summary>
		/// Held only while the Image setter stores its clone of the incoming bitmap.
		/// </summary>
		private readonly object _imageLockObj = new object();
		private readonly List<IOverlay> _overlays = new List<IOverlay>();
		/// <summary>
		/// Serialises every change to _overlays with the drawing loop in DrawOverlays, so overlays
		/// can be changed while a paint is running.
		/// </summary>
		private readonly object _overlaysLock = new object();
		private readonly RapidImageAttributes _theImageAttributes = new RapidImageAttributes();

		private readonly TransFormation2D _theTransform = new TransFormation2D();
		private Bitmap _image;
		/// <summary>
		/// Image-space area the view shows; while it is Empty and there is no image, UpdateScale
		/// skips fitting.
		/// </summary>
		private RectangleF _imageRect = RectangleF.Empty;
		private ArrayF _imageF;
		private InterpolationMode _theInterpolationMode = InterpolationMode.NearestNeighbor;
		private SmoothingMode _theSmoothingMode = SmoothingMode.AntiAlias;
		private RapidMenuContext _rapidImageControlContextMenu;
		/// <summary>
		/// True means ImageF is rendered with the fixed _scaleMin.._scaleMax range; false lets
		/// ArrayF choose the range.
		/// </summary>
		private bool _scaled = false;
		private float _scaleMin = 0;
		private float _scaleMax = 4095;
		private ToolStripItem menuItemSpacer1 = null;
		private RapidMenuItem menuItemSaveArrayF = null;
		private MouseMoveEventHandler _mouseMoveEvents = null;
		private readonly object _eventLock = new object();
		/// <summary>
		/// Last mouse position mapped into image coordinates by the inverse transform.
		/// </summary>
		protected Point _currentMouseImageLocation;
		private ImageControlEventHandler _imageControlEvents = null;
		private readonly object _imageControlEventLock = new object();

		#region Member Functions

		public RapidControlImage()
		{
			CausesValidation = false;
			InitializeComponent();
			Init();
		}

		public RapidMenuContext RapidImageControlContextMenu
		{
			get { return _rapidImageControlContextMenu; }
			set { _rapidImageControlContextMenu = value; }
		}

		[DllImport("gdi32.dll")]
		private static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, string lpszFile);

		[DllImport("gdi32.dll")]
		private static extern int DeleteEnhMetaFile(IntPtr hemf);

		public TransFormation2D Transformation
		{
			get { return _theTransform; }
		}

		public InterpolationMode TheInterpolationMode
		{
			get { return _theInterpolationMode; }
			set { _theInterpolationMode = value; }
		}

		public SmoothingMode TheSmoothingMode
		{
			get { return _theSmoothingMode; }
			set { _theSmoothingMode = value; }
		}

		public RapidControlImage BaseControlImage
		{
			get { return this; }
		}

		public RectangleF ImageRect
		{
			get { return _imageRect; }
			set
			{
				_imageRect = value;
				// For example, a 100x50 rect in a 200x200 control refits to scale 2 and repaints.
				UpdateScale();
			}
		}

		public ArrayF ImageF
		{
			get { return _imageF; }
			set
			{
				_imageF = value;

				// Converts the value grid to a bitmap using either the fixed range set by
				// SetImageFScale or automatic scaling. Assigning through Image also resets
				// ImageRect and refits the view; Image keeps a clone, so the bitmap is disposed.
				using (var aBitmap = _scaled ? ArrayF.GetBitmapScaled(_imageF, _scaleMin, _scaleMax) : ArrayF.GetBitmapScaled(_imageF))
					Image = aBitmap;
			}
		}

		/// <summary>
		/// Switches to the fixed range and re-renders a grid that is already present; with no grid,
		/// the range is only stored for the next ImageF assignment.
		/// </summary>
		public void SetImageFScale(float aMin, float aMax)
		{
			_scaled = true;
			_scaleMin = aMin;
			_scaleMax = aMax;

			if (!ArrayF.IsNull(_imageF))
				using (var aBitmap = ArrayF.GetBitmapScaled(_imageF, _scaleMin, _scaleMax))
					Image = aBitmap;
		}

		/// <summary>
		/// True means automatic ranging; every set re-renders any present grid with the chosen
		/// mode.
		/// </summary>
		public bool AutoValueScale
		{
			get { return !_scaled; }
			set
			{
				_scaled = !value;

				if (!ArrayF.IsNull(_imageF))
					using (var aBitmap = _scaled ? ArrayF.GetBitmapScaled(_imageF, _scaleMin, _scaleMax) : ArrayF.GetBitmapScaled(_imageF))
						Image = aBitmap;
			}
		}

		public Bitmap Image
		{
			get { return _image; }
			set
			{
				// Clearing the image leaves _imageRect and the scale unchanged, so the view keeps
				// its previous extent.
				if (value == null)
				{
					_image = null;
				}
				else
				{
					lock (_imageLockObj)
					{
						_image = value.Clone(true);
					}

					if (_image != null)
					{
						// A half-pixel offset puts pixel centres on integer coordinates; a 640x480
						// image gives a rect from (-0.5,-0.5) with size 640x480.
						_imageRect = new RectangleF(-0.5f, -0.5f, _image.Width, _image.Height);
						UpdateScale();
					}
				}

				// Raised both when an image is set and when it is cleared.
				InvokeImageControlEvent(new ImageControlEventArgs(ImageControlEventArgs.Types.NewImage));
			}
		}

		public List<IOverlay> Overlays
		{
			get { return _overlays; }
		}


		public void SetActive(object sender)
		{
			InvokeImageControlEvent(new ImageControlEventArgs(ImageControlEventArgs.Types.SetActive));
		}

		public void Redraw()
		{
			UpdateScale();
		}

		private void Init()
		{
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);

			DoubleBuffered = true;

			SetupMenu();

			MouseMove += RapidImageControl_MouseMove;
		}


		private void RapidImageControl_MouseMove(object sender, MouseEventArgs e)
		{
			HelperClasses.PixelInfo pixelInfo = null;
			_currentMouseImageLocation = _theTransform.InvScalePoint(e.Location);


			// The rect spans -0.5 to Width-0.5, so for a 640-wide image x values 0..639 pass and
			// 640 fails, which keeps GetPixel and the grid index in range.
			if (_image != null && _imageRect.Contains(_currentMouseImageLocation))
				if (ArrayF.IsNull(_imageF))
					pixelInfo = new HelperClasses.PixelInfo(_currentMouseImageLocation, _image.GetPixel(_currentMouseImageLocation.X, _currentMouseImageLocation.Y));
				else
					pixelInfo = new HelperClasses.PixelInfo(_currentMouseImageLocation, _image.GetPixel(_currentMouseImageLocation.X, _currentMouseImageLocation.Y), _imageF[_currentMouseImageLocation.X, _currentMouseImageLocation.Y]);
			else if (_image == null && _imageRect.Contains(_currentMouseImageLocation))
				pixelInfo = new HelperClasses.PixelInfo(_currentMouseImageLocation, Color.Empty);

			// Raised on every move, with null pixel info when the pointer lies outside the rect.
			InvokeMouseMoveEvent(new MouseMoveEventArgs { ThePixelInfo = pixelInfo });
		}

		private void SetupMenu()
		{
			_rapidImageControlContextMenu = RapidMenuCommenItems.GetStandartContextMenu(this);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			DrawGraphics(e.Graphics);
		}

		protected override void OnResize(EventArgs e)
		{
			UpdateScale();
			base.OnResize(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Each right-click removes the previous separator and export item and adds new ones
			// only while a grid is present, so repeated clicks do not stack copies.
			if (_rapidImageControlContextMenu != null && e.Button == MouseButtons.Right)
			{
				if (menuItemSaveArrayF != null)
					_rapidImageControlContextMenu.Remove(menuItemSaveArrayF);

				if (menuItemSpacer1 != null)
					_rapidImageControlContextMenu.Remove(menuItemSpacer1);

				if (!ArrayF.IsNull(_imageF))
				{
					menuItemSaveArrayF = RapidMenuCommenItems.MenuItemExportImageFData(this);

					menuItemSpacer1 = new ToolStripSeparator();
					_rapidImageControlContextMenu.Add(menuItemSpacer1);
					_rapidImageControlContextMenu.Add(menuItemSaveArrayF);
				}

				_rapidImageControlContextMenu.Show(MousePosition);
			}

			base.OnMouseDown(e);
		}

		private void UpdateScale()
		{
			// Without an image or a rect the scale is left as it is, but the repaint and the
			// ScaleChanged event still happen.
			if (_image != null || !_imageRect.IsEmpty)
				DisplayFit();

			Async.UI(() => { Refresh(); }, this);

			InvokeImageControlEvent(new ImageControlEventArgs(ImageControlEventArgs.Types.ScaleChanged));
		}

		private void DisplayFit()
		{
			// Uniform fit by the smaller ratio: a 400x300 control with a 200x100 rect gives ratios
			// 2 and 3, so the scale is 2 and the whole rect stays visible.
			var scaleX = (double)Width / (double)_imageRect.Width;
			var scaleY = (double)Height / (double)_imageRect.Height;

			_theTransform.Scale = (float)Math.Min(scaleX, scaleY);
		}


		private void InitializeComponent()
		{
			SuspendLayout();

			Name = "RapidControlImage";
			Size = new Size(204, 189);
			ResumeLayout(false);
		}

		#endregion

		#region Draw Methods

		public void ClearOverlays()
		{
			lock (_overlaysLock)
				_overlays.Clear();
		}


		public void AddOverlay(IOverlay anOverlay)
		{
			lock (_overlaysLock)
				_overlays.Add(anOverlay);
		}


		public void AddOverlays(IEnumerable<IOverlay> anOverlays)
		{
			lock (_overlaysLock)
				_overlays.AddRange(anOverlays);
		}

		public void RemoveOverlay(IOverlay anOverlay)
		{
			lock (_overlaysLock)
				_overlays.Remove(anOverlay);
		}

		/// <summary>
		/// Graphics state is set before drawing; the bitmap is drawn first so that overlays land on
		/// top of it.
		/// </summary>
		private void DrawGraphics(Graphics graphics)
		{
			SuspendLayout();

			graphics.SmoothingMode = _theSmoothingMode;
			graphics.Transform = _theTransform.TheMatrix;
			// Mono's GDI+ applies the paint clip in world units once a transform is set, which cut
			// overlays off beyond the control's size when zoomed out; the control bounds the drawing.
			graphics.ResetClip();
			graphics.InterpolationMode = _theInterpolationMode;

			if (_image != null)
				DrawBitmap(graphics);

			DrawOverlays(graphics);

			ResumeLayout(true);
		}


		private void DrawBitmap(Graphics aGraphics)
		{
			// The destination is a rectangle starting at the origin and sized to ImageRect.
			// The source rectangle is ImageRect itself, so the -0.5 offset on the source keeps
			// each pixel centred on its integer coordinate. A destination rectangle rather than
			// destination points, because Mono's GDI+ draws points-placed images without the
			// world transform, so the view would not scale.
			aGraphics.PageUnit = GraphicsUnit.Pixel;
			// The casts drop any fraction, which matters only for a rect set directly with a
			// non-integer size.
			var destRect = new Rectangle(0, 0, (int)_imageRect.Width, (int)_imageRect.Height);

			aGraphics.DrawImage(_image, destRect, _imageRect.X, _imageRect.Y, _imageRect.Width, _imageRect.Height, GraphicsUnit.Pixel, _theImageAttributes.ImageAttrib);
		}

		private void DrawOverlays(Graphics aGraphics)
		{
			lock (_overlaysLock)
			{
				foreach (var overlay in _overlays)
				{
					// An overlay may change the graphics transform, so it is restored after each
					// one and the next overlay starts from the view's transform.
					overlay.Draw(aGraphics, _theTransform);
					aGraphics.Transform = _theTransform.TheMatrix;
				}
			}
		}

		#endregion


		public event MouseMoveEventHandler MouseMoveEvents
		{
			add
			{
				// Removing before adding means a handler subscribed twice is called only once.
				lock (_eventLock)
				{
					_mouseMoveEvents -= value;
					_mouseMoveEvents += value;
				}
			}
			remove
			{
				lock (_eventLock)
				{
					_mouseMoveEvents -= value;
				}
			}
		}


		private void InvokeMouseMoveEvent(MouseMoveEventArgs args)
		{
			// The local copy keeps a concurrent unsubscribe between the null check and the call
			// from nulling the delegate.
			var evnt = _mouseMoveEvents;
			evnt?.Invoke(this, args);
		}


		public Point CurrentMouseImageLocation { get { return _currentMouseImageLocation; } }

		public event ImageControlEventHandler ImageControlEvents
		{
			add
			{
				lock (_imageControlEventLock)
				{
					_imageControlEvents -= value;
					_imageControlEvents += value;
				}
			}
			remove
			{
				lock (_imageControlEventLock)
				{
					_imageControlEvents -= value;
				}
			}
		}

		private void InvokeImageControlEvent(ImageControlEventArgs args)
		{
			var evnt = _imageControlEvents;
			evnt?.Invoke(this, args);
		}


		public Bitmap ControlToImage()
		{
			var graphics = CreateGraphics();
			graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
			graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
			graphics.SmoothingMode = SmoothingMode.HighQuality;

			Bitmap theBitmap;
			// Indexed pixel formats cannot back a Graphics, so they, and the no-image case, fall
			// back to 24bpp RGB.
			if (_image == null || _image.PixelFormat == PixelFormat.Format8bppIndexed || _image.PixelFormat == PixelFormat.Format1bppIndexed || _image.PixelFormat == PixelFormat.Format4bppIndexed)
			{
				theBitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
			}
			else
			{
				theBitmap = new Bitmap(Width, Height, _image.PixelFormat);
			}

			// The control renders itself into the bitmap at its current size, overlays included;
			// the caller owns the returned bitmap.
			DrawToBitmap(theBitmap, new Rectangle(0, 0, Width, Height));
			graphics.Dispose();
			return theBitmap;
		}

		/// <summary>
		/// Records DrawGraphics into an EMF+ dual metafile written at aFileName, with the screen's
		/// device context as the reference.
		/// </summary>
		public void SaveToImage2(string aFileName, ImageFormat aImageFormat)
		{
			using (var graphics = CreateGraphics())
			{
				using (Metafile metafile2 = new System.Drawing.Imaging.Metafile(aFileName, graphics.GetHdc(), EmfType.EmfPlusDual))
				{
					using (var gfx1 = Graphics.FromImage(metafile2))
					{
						DrawGraphics(gfx1);
					}
				}
			}
		}


		public void SaveToMetafile(string aFileName)
		{
			using (var metafile = GetMetafile())
			{
				SaveMetaFileToEmf(aFileName, metafile);
			}
		}

		/// <summary>
		/// GetHenhmetafile leaves aMetafile invalid for further use; the copy writes the file and
		/// both handles are then deleted. Any failure is reported through RapidMessenger instead of
		/// being thrown.
		/// </summary>
		public static void SaveMetaFileToEmf(string aFileName, Metafile aMetafile)
		{
			try
			{
				IntPtr hEMF = aMetafile.GetHenhmetafile();
				IntPtr pNewEMF = CopyEnhMetaFile(hEMF, aFileName);

				DeleteEnhMetaFile(pNewEMF);
				DeleteEnhMetaFile(hEMF);
			}
			catch (Exception exception)
			{
				RapidMessenger.Exception("Saving Metafile image to file: " + aFileName, exception);
			}
		}

		/// <summary>
		/// Records the same drawing as OnPaint into a metafile backed by a memory stream; returns
		/// null if creation fails, and the caller owns disposal.
		/// </summary>
		public Metafile GetMetafile()
		{
			Metafile theMetafile = null;

			try
			{
				using (var gfx = CreateGraphics())
				{
					using (var stream = new MemoryStream())
					{
						theMetafile = new Metafile(stream, gfx.GetHdc());

						using (var gfx1 = Graphics.FromImage(theMetafile))
						{
							DrawGraphics(gfx1);
						}
					}
				}
			}
			catch (Exception e)
			{
				RapidMessenger.Exception("Creating Metafile from control", e);
			}
			return theMetafile;
		}
	}
}
