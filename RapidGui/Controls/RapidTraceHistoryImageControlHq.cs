using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using CodeToast;
using EvlaLin.ImageProcessing;
using EvlaLin.ImageProcessing.RapidColor;
using EvlaLin.Interfaces;
using EvlaLin.MathAndStats;
using RapidGui.HelperClasses;
using RapidGui.Menu;
using Timer = System.Windows.Forms.Timer;

namespace RapidGui.Controls
{
    /// <summary>
    /// High quality user control for roling trace display e.g. laser monitoring
    /// </summary>
    public class RapidTraceHistoryImageControlHq : UserControl, IImageOwner
    {
        #region GDI properties

        private readonly TransFormation2D _theTransform = new TransFormation2D();
        private readonly RapidImageAttributes _theImageAttributes = new RapidImageAttributes();
        private InterpolationMode _theInterpolationMode = InterpolationMode.NearestNeighbor;
        private SmoothingMode _theSmoothingMode = SmoothingMode.AntiAlias;
        private const GraphicsUnit GfxUnit = GraphicsUnit.Pixel;
        #endregion

        #region members
        private readonly object _imageLock = new object();
        private Bitmap _image;
        /// <summary>
        /// These are unscaled values, one column per trace, kept so a scale change can regenerate
        /// the byte bitmap for the whole history.
        /// </summary>
        private ArrayF _imageF;
        private RectangleF _imageRect;
        private readonly Timer _updateTimer;
        private int _visibleTraceBuffer = VisibleTraceBufferDefault;
        private const int VisibleTraceBufferDefault = 100;
        private int _totalTraceBuffer = 200;
        private int _traceLength = 100;
        private int _tracesReceived;
        private int _tracesVisible;
        private int _currentTraceIdx;
        private bool _imageDirty;
        private bool _pause;
        private float _scaleMin = 0; // lower border -i.e. the value that corresponds to the pixel value = 0
        private float _scaleMax = 500; // upper border -i.e. the value that corresponds to the pixel value = 255
        private readonly List<IOverlay> _overlays = new List<IOverlay>();
        private readonly object _overlaysLock = new object();
        private RapidMenuContext _rapidImageControlContextMenu;
        private int _updateInterval = 100;
        private RapidColorPaletts.PaletteKeys _thePallet = RapidColorPaletts.PaletteKeys.Gray;
        private IContainer components = null;

        #region Scaling

        private float[] _currentTraceFloats;
        private byte[] _currentTraceBytes;
        private float _scaleFloatToByte;
        private float _scaleOffset;
        #endregion

        #endregion

        #region construction / destruction

        public RapidControlImage BaseControlImage { get; }

        /// <summary>
        /// create a new control and set parameters
        /// </summary>
        /// <param name="visibleTraceBuffer"></param>
        public RapidTraceHistoryImageControlHq(int visibleTraceBuffer) : this() => Reset(visibleTraceBuffer, _traceLength);

        /// <summary>
        /// create a new control and set parameters
        /// </summary>
        public RapidTraceHistoryImageControlHq()
        {
            InitializeComponent();
            
            // Double buffering with all painting done in WM_PAINT avoids flicker on the frequent
            // timer-driven repaints.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            DoubleBuffered = true;

            _updateTimer = new Timer {Interval = _updateInterval};
            _updateTimer.Tick += UpdateTimer_Tick;
            _updateTimer.Enabled = true;

            Reset(_visibleTraceBuffer, _traceLength);

            MouseMove += RapidImageControl_MouseMove;

            SetupMenu();
           
        }

        /// <summary>
        /// Min Value of ADC/ByteValue = 0
        /// </summary>
        public float ScaleMin
        {
            get => _scaleMin;
            set
            {
                _scaleMin = value;
                UpdateScaleFloatToByte();
                _imageDirty = true;
            }
        }
        /// <summary>
        /// Max Value of ADC/ByteValue = 255
        /// </summary>
        public float ScaleMax
        {
            get => _scaleMax;
            set
            {
                _scaleMax = value;
                UpdateScaleFloatToByte();
                _imageDirty = true;
            }
        }
        /// <summary>
        /// method to set both SaleMin and ScaleMax atomically
        /// </summary>
        /// <param name="aScaleMin"></param>
        /// <param name="aScaleMax"></param>
        public void SetScaleRange(float aScaleMin, float aScaleMax)
        {
            // Both bounds are set before a single rebuild. Setting ScaleMin and ScaleMax one after
            // the other rebuilds the bitmap twice, the first time with a mixed range.
            _scaleMin = aScaleMin;
            _scaleMax = aScaleMax;
            UpdateScaleFloatToByte();
            _imageDirty = true;

        }
        public int TraceLength => _traceLength;
        public RapidMenuContext RapidImageControlContextMenu => _rapidImageControlContextMenu;

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            // Traces only set the dirty flag. Repainting happens here on the UI timer, at most
            // once per interval, however fast traces arrive.
            if (_imageDirty)      //here to not freze main UI thread 
                Invalidate();
        }

        /// <summary>
        /// Setup the context menu that opens if  user right clicks onto the control
        /// </summary>
        private void SetupMenu()
        {
            _rapidImageControlContextMenu = RapidMenuCommenItems.GetStandartContextMenu(this);
        }

        public void SetPalette(RapidColorPaletts.PaletteKeys aPaletteKeys)
        {
            _thePallet = aPaletteKeys;
            // This applies to the current bitmap only. The stored key is reapplied when Reset
            // creates a new bitmap, and scale rebuilds copy the palette across.
            ImageTools.SetPalette(_image, _thePallet);
        }

        /// <summary>
        /// intialize some buffers and offsets
        /// </summary>
        /// <param name="aVisibleTraceBuffer"></param>
        /// <param name="aTraceLength"></param>
        private void Reset(int aVisibleTraceBuffer, int aTraceLength)
        {
            _visibleTraceBuffer = aVisibleTraceBuffer;
            _traceLength = aTraceLength;

            _tracesReceived = 0;
            _currentTraceIdx = 0;
            _tracesVisible = 0;
            // The bitmap holds twice the visible columns so the mirrored writes can keep the
            // visible window contiguous.
            _totalTraceBuffer = _visibleTraceBuffer * 2;
            _currentTraceFloats = new float[_traceLength]; //intensity range very large but still time to time display available
            _currentTraceBytes = new byte[_traceLength];
            lock (_imageLock)
            {
                _image?.Dispose();
                // This bitmap is replaced by UpdateScaleFloatToByte below, which builds a new one
                // from the new, empty float array. The palette is set here so that rebuild can
                // copy it.
                _image = ImageTools.CreateGrayscaleImage(_totalTraceBuffer, _traceLength);
                ImageTools.SetPalette(_image, _thePallet);
                _imageF = new ArrayF(_totalTraceBuffer, _traceLength);
            }

            // The window starts at full visible width so DisplayFit sizes the scale for a full
            // buffer. AddTrace then narrows it to the traces received.
            _imageRect = new RectangleF(0.5f, -0.5f, _visibleTraceBuffer, _traceLength);
            UpdateScaleFloatToByte();

           
            UpdateScale();
            _imageDirty = true;
        }
        /// <summary>
        /// Update the intensity scaling to display automatically
        /// </summary>
        private void UpdateScaleFloatToByte()
        {
            //offset
            float scaleDiff = _scaleMax - _scaleMin;
            _scaleOffset = _scaleMin;
            // This maps scaleMin to 0 and scaleMax to 255. Example: 0 to 500 gives 0.51, so a
            // value of 250 becomes 127.5 and then byte 127. Equal min and max give an infinite
            // factor, and min above max gives a negative one.
            _scaleFloatToByte = (1 / scaleDiff) * 255;
            // The whole bitmap is rebuilt from the float history, so a new range also applies to
            // traces already shown, not only to later ones.
            ByteScaleChanges();

        }
        private void ByteScaleChanges()
        {
            lock (_imageLock)
            {
                var previousImage = _image;
                // No bitmap is shown after Image was set to null or the control was disposed, so
                // there is nothing to rebuild; the range is kept for the next bitmap.
                if (previousImage == null) return;
                // The swap happens under _imageLock so that drawing and AddTrace never touch the
                // old bitmap after it is disposed.
                _image = ArrayF.ArrayFToBitmapClamp(_imageF, _scaleOffset, _scaleFloatToByte);
                // The palette is copied before the old bitmap is disposed, because that bitmap is
                // its only source here.
                ImageTools.CopyColorPalette(previousImage, _image);
                previousImage.Dispose();
                previousImage = null;
            }

        }
        /// <summary>
        /// draw the screen bitmap with the current transform
        /// </summary>
        /// <param name="aGraphics"></param>
        private void DrawBitmap(Graphics aGraphics)
        {
            lock (_imageLock)
            {
                aGraphics.PageUnit = GraphicsUnit.Pixel;
                // The source window is drawn tracesVisible pixels wide and traceLength tall,
                // before the graphics transform scales it. While the buffer fills, the image
                // therefore grows from the left at a fixed scale. The rectangle overload is used
                // because Mono's three-point overload ignores the transform and the source window.
                var dest = new Rectangle(0, 0, (int)_imageRect.Width, _traceLength);

                aGraphics.DrawImage(_image, dest, _imageRect.X, _imageRect.Y, _imageRect.Width, _imageRect.Height,
                    GfxUnit, _theImageAttributes.ImageAttrib);
            }
        }

        /// <summary>
        /// release all resources on closing
        /// </summary>
        private void Close()
        {
            _updateTimer.Enabled = false;
            lock (_imageLock)
            {
                _image?.Dispose();
                _image = null;
            }
        }

        ///<summary>
        /// Convert trace from one type to another.
        ///</summary>
        /// <param name="aInts"></param>
        /// <returns></returns>
        private unsafe static float[] VecIntsToFloatsStatic(int[] aInts)
        {
            int numberOfInputElements = aInts.Length;
            
            float[] floats = new float[numberOfInputElements];
            fixed (int* px1 = aInts)
            fixed (float* px2 = floats)
            {
                int* ptrInts = px1;
                float* ptrFloats = px2;
                // Converting int to float rounds values whose magnitude exceeds 2^24 to the
                // nearest representable float.
                for (int i = 0; i < numberOfInputElements; i++, ptrInts++, ptrFloats++)
                {
                    *ptrFloats = *ptrInts;
                }
            }
            return floats;
        }

        /// <summary>
        /// Scale trace = convert float to byte
        /// </summary>
        /// <param name="aFloats"></param>
        /// <returns></returns>
        private unsafe static byte[] VecFloatToBytes(float[] aFloats, float aScaleMin = 0, float aScaleMax = 65535)
        {
            int numberOfElements = aFloats.Length;

            float scaleDiff = aScaleMax - aScaleMin;
            float scaleOffset = aScaleMin;
            float scaleFloatToByte = (1 / scaleDiff) * 255;

            var bytes = new byte[numberOfElements];

            fixed (float* px1 = aFloats)
            fixed (byte* px2 = bytes)
            {
                float* fPtr = px1;
                byte* bPtr = px2;
                byte val;

                for (int i = 0; i < numberOfElements; i++, fPtr++, bPtr++)
                {
                    // The value is clamped as a float, then truncated. With the default 0 to 65535
                    // range, 65535 maps to 255, and 32768 maps to 127.5 and then 127.
                    var valToScale = (*fPtr - scaleOffset) * scaleFloatToByte;
                    if (valToScale > 255)
                    {
                        val = 255;
                    } else if (valToScale < 0)
                    {
                        val = 0;
                    }
                    else
                    {
                        val = (byte) (valToScale);
                    }
                    *bPtr = val;

                }
            }
            return bytes;

        }
        /// <summary>
        /// Convert ushort trace to float
        /// </summary>
        /// <param name="aTraceUshort"></param>
        private unsafe void UpdateCurrentTraceFloats(ushort[] aTraceUshort)
        {
            fixed (ushort* px1 = aTraceUshort)
            fixed (float* px2 = _currentTraceFloats)
            {
                ushort* ptrUsh = px1;
                float* ptrFloats = px2;
                // This reads _traceLength elements from the input, so the input must be at least
                // that long. AddTrace makes the lengths equal through UpdateTraceIndex first.
                for (int i = 0; i < _traceLength; i++, ptrUsh++, ptrFloats++)
                {
                    *ptrFloats = *ptrUsh;
                }
            }
        }
        private unsafe void UpdateCurrentTraceFloats(int[] aInts, float aScale)
        {
            fixed (int* px1 = aInts)
            fixed (float* px2 = _currentTraceFloats)
            {
                int* ptrInts = px1;
                float* ptrFloats = px2;
                for (int i = 0; i < _traceLength; i++, ptrInts++, ptrFloats++)
                {
                    *ptrFloats = *ptrInts * aScale;
                }
            }
        }
        private unsafe void UpdateCurrentTraceFloats(int[] aInts)
        {
            fixed (int* px1 = aInts)
            fixed (float* px2 = _currentTraceFloats)
            {
                int* ptrInts = px1;
                float* ptrFloats = px2;
                for (int i = 0; i < _traceLength; i++, ptrInts++, ptrFloats++)
                {
                    *ptrFloats = *ptrInts;
                }
            }
        }

        private unsafe void UpdateCurrentTraceFloats(float[] aFloats)
        {
            fixed (float* px1 = aFloats)
            fixed (float* px2 = _currentTraceFloats)
            {
                float* ptrInFloats = px1;
                float* ptrFloats = px2;
                for (int i = 0; i < _traceLength; i++, ptrInFloats++, ptrFloats++)
                {
                    *ptrFloats = *ptrInFloats;
                }
            }
        }

        /// <summary>
        /// scale float values to bytes by using the _scaleOffset and _scaleFloatToByte offset
        /// this will only affect the current trace
        /// </summary>
        private unsafe void UpdateCurrentTraceBytes()
        {
            fixed (float* px1 = _currentTraceFloats)
            fixed (byte* px2 = _currentTraceBytes)
            {
                float* fPtr = px1;
                byte* bPtr = px2;
                byte val;

                for (int i = 0; i < _traceLength; i++, fPtr++, bPtr++)
                {
                    // The value is truncated to int before clamping. Example with factor 0.51: 600
                    // becomes 306 and clamps to 255, and -10 becomes -5 and clamps to 0.
                    var valToScale = (int)((*fPtr - _scaleOffset) * _scaleFloatToByte);
                    if (valToScale > 255)
                    {
                        val = 255;
                    }
                    else if (valToScale < 0)
                    {
                        val = 0;
                    }
                    else
                    {
                        val = (byte)(valToScale);
                    }
                    *bPtr = val;

                }
            }
        }
        /// <summary>
        /// manages the incrementing of trace index and resets the _image accordingly when neccesarry
        /// the trace buffer is twice as large as the visibel trace buffer. If the _currentTraceIndex 
        /// exceeds the last line at index 2*visibleTraceBuffer it will be set to the index of the first
        /// line which that idx 200 -> 100
        /// </summary>
        /// <param name="afullTraceLength"></param>
        private void UpdateTraceIndex(int afullTraceLength)
        {
            // A trace of a different length discards the whole history and reallocates every
            // buffer at the new length.
            if (afullTraceLength != _traceLength)
                Reset(_visibleTraceBuffer, afullTraceLength);

            _tracesReceived++;
            // The index is incremented before the write, so the first trace after a reset lands in
            // column 1.
            _currentTraceIdx++;

            // The index wraps to visible, not to 0, because the columns below visible are filled
            // by the mirrored writes. The window ending at the index therefore never runs past the
            // end of the bitmap. With 100 visible the index runs 1 to 199, then 100 to 199
            // repeatedly.
            if (_currentTraceIdx > _totalTraceBuffer - 1)
                _currentTraceIdx = _visibleTraceBuffer;

            // This grows by one per trace until it caps at the visible buffer size.
            _tracesVisible = _tracesReceived < _visibleTraceBuffer ? _tracesReceived : _visibleTraceBuffer;
        }
        #endregion

        #region public function
        /// <summary>
        /// add a floating point ADC trace
        /// </summary>
        /// <param name="aTraceFloats"></param>
        public void AddTrace(float[] aTraceFloats)
        {
            // While paused, traces are dropped, not queued, and the index and counters do not
            // advance.
            if(_pause)
                return;

            // This must run before UpdateCurrentTraceFloats. The copy walks _traceLength elements
            // of both the input and _currentTraceFloats, and this call first makes that length
            // equal to the input length.
            UpdateTraceIndex(aTraceFloats.Length);
            UpdateCurrentTraceFloats(aTraceFloats);
            UpdateCurrentTraceBytes();
            lock (_imageLock)
            {
                _imageF.SetColumn(_currentTraceFloats, _currentTraceIdx);
                ImageTools.WriteLineDataIntoImage(_image, _currentTraceBytes, _currentTraceIdx);

                // Every column at or past visible is also written at index minus visible. This
                // keeps the last tracesVisible columns contiguous in the bitmap after the index
                // wraps. Example with 100 visible: after the wrap to 100, the window covers
                // columns 1 to 100, and columns 1 to 99 still hold the copies written for 101 to
                // 199 in the previous pass.
                if (_currentTraceIdx >= _visibleTraceBuffer)
                {
                    _imageF.SetColumn(_currentTraceFloats, _currentTraceIdx - _visibleTraceBuffer);
                    ImageTools.WriteLineDataIntoImage(_image, _currentTraceBytes, _currentTraceIdx - _visibleTraceBuffer);
                }
            }

            // The source window is tracesVisible columns wide and starts half a pixel after the
            // oldest visible column, so it ends half a pixel past the newest one. With 100 visible
            // and index 150 it spans 50.5 to 150.5, which shows columns 51 to 150.
            _imageRect = new RectangleF(0.5f + _currentTraceIdx - _tracesVisible, -0.5f, _tracesVisible, _traceLength);

            _imageDirty = true;
            
        }
        /// <summary>
        /// add an int trace with a scale value
        /// </summary>
        /// <param name="aTraceInts"></param>
        /// <param name="aScale"></param>
        public void AddTrace(int[] aTraceInts, float aScale)
        {

            if (_pause)
                return;

            UpdateTraceIndex(aTraceInts.Length);
            UpdateCurrentTraceFloats(aTraceInts, aScale);
            UpdateCurrentTraceBytes();
            lock (_imageLock)
            {
                _imageF.SetColumn(_currentTraceFloats, _currentTraceIdx);
                ImageTools.WriteLineDataIntoImage(_image, _currentTraceBytes, _currentTraceIdx);

                if (_currentTraceIdx >= _visibleTraceBuffer)
                {
                    _imageF.SetColumn(_currentTraceFloats, _currentTraceIdx - _visibleTraceBuffer);
                    ImageTools.WriteLineDataIntoImage(_image, _currentTraceBytes, _currentTraceIdx - _visibleTraceBuffer);
                }
            }

            _imageRect = new RectangleF(0.5f + _currentTraceIdx - _tracesVisible, -0.5f, _tracesVisible, _traceLength);
            _imageDirty = true;
        }
        public  void AddTrace(int[] aTraceInts)
        {
            if (_pause)
                return;

            UpdateTraceIndex(aTraceInts.Length);
            UpdateCurrentTraceFloats(aTraceInts);
            UpdateCurrentTraceBytes();
            lock (_imageLock)
            {
                _imageF.SetColumn(_currentTraceFloats, _currentTraceIdx);
                ImageTools.WriteLineDataIntoImage(_image, _currentTraceBytes, _currentTraceIdx);

                if (_currentTraceIdx >= _visibleTraceBuffer)
                {
                    _imageF.SetColumn(_currentTraceFloats, _currentTraceIdx - _visibleTraceBuffer);
                    ImageTools.WriteLineDataIntoImage(_image, _currentTraceBytes, _currentTraceIdx - _visibleTraceBuffer);
                }
            }

            _imageRect = new RectangleF(0.5f + _currentTraceIdx - _tracesVisible, -0.5f, _tracesVisible, _traceLength);
            _imageDirty = true;
        }
        /// <summary>
        /// add the ushort trace
        /// </summary>
        /// <param name="aTraceUshort"></param>
        public void AddTrace(ushort[] aTraceUshort)
        {
            if (_pause)
                return;

            UpdateTraceIndex(aTraceUshort.Length);
            UpdateCurrentTraceFloats(aTraceUshort);
            UpdateCurrentTraceBytes();
             lock (_imageLock)
             {
                _imageF.SetColumn(_currentTraceFloats, _currentTraceIdx);
                ImageTools.WriteLineDataIntoImage(_image, _currentTraceBytes, _currentTraceIdx);

                if (_currentTraceIdx >= _visibleTraceBuffer)
                {
                    _imageF.SetColumn(_currentTraceFloats, _currentTraceIdx - _visibleTraceBuffer);
                    ImageTools.WriteLineDataIntoImage(_image, _currentTraceBytes, _currentTraceIdx - _visibleTraceBuffer);
                }
             }
            
            _imageRect = new RectangleF(0.5f + _currentTraceIdx - _tracesVisible, -0.5f, _tracesVisible, _traceLength);
            _imageDirty = true;
        }

        /// <summary>
        /// Display fit
        /// </summary>
        private void DisplayFit()
        {

            //calc display ratio
            double ratioWidth = (double)Width / _imageRect.Width;
            double ratioHeight = (double)Height / _imageRect.Height;

            // The smaller ratio keeps the whole window visible at its own aspect ratio. Example: a
            // 408x289 control and a 100x100 window give 4.08 and 2.89, so the scale is 2.89.
            _theTransform.Scale = (float)Math.Min(ratioWidth, ratioHeight);
        }
        /// <summary>
        /// update bitmap transformation
        /// </summary>
        private void UpdateScale()
        {
            if (_image != null) DisplayFit();
           
            Async.UI(delegate { Refresh(); }, this, false);
        }
        #endregion

        #region GDI events

        /// <summary>
        /// update display after size changes
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            UpdateScale();
            base.OnResize(e);
            _imageDirty = true;
        }

        /// <summary>
        /// redraw the current display
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            var graphics = e.Graphics;
            SuspendLayout();
            graphics.SmoothingMode = _theSmoothingMode;
            graphics.Transform = _theTransform.TheMatrix;
            graphics.InterpolationMode = _theInterpolationMode;

            
            if (_image != null) DrawBitmap(graphics);

            ResumeLayout(true);
            // The flag is cleared after drawing, so the timer repaints again only after new data,
            // a scale change or a resize.
            _imageDirty = false;
        }

        /// <summary>
        /// on right mouse button display context  menu
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (_rapidImageControlContextMenu != null && e.Button == MouseButtons.Right)
                _rapidImageControlContextMenu.Show(MousePosition);

            base.OnMouseDown(e);
            
        }

        /// <summary>
        /// The image to display as ArrayF with float values -look BitmapToArrayF 
        /// it is scaled between BYTE values scaleMin and scaleMax.
        /// ATTENTION: Setting an image does not corrct the geoObject points !!!
        /// So the control cannnot have Bitmaps and Geometrical Objects at the same time
        /// If you set a GeoObject after a Bitmap, the geo() object will be increased by the
        /// image size !!!
        /// </summary>
        public ArrayF ImageF
        {
            set
            {
                _imageF = value;
                using (var scaledImage = ArrayF.GetBitmapScaled(_imageF))
                    Image = scaledImage;
            }
            get => _imageF;
        }
        /// <summary>
        /// The image to display -this is scaled to BYTE values 
        /// between scaleMin and scaleMax.
        /// ATTENTION: Setting an image does not correct the geoObject points !!!
        /// So the control cannnot have Bitmaps and Geometrical Objects at the same time
        /// If you set a GeoObject after a Bitmap, the geoObject() will be increased by the
        /// image size !!!
        /// </summary>
        public Bitmap Image
        {
            set
            {
                if (value == null)
                {
                    lock (_imageLock)
                    {
                        _image?.Dispose();
                        _image = null;
                    }
                }
                else
                {
                    lock (_imageLock)
                    {
                        var previousImage = _image;
                        _image = ImageTools.Clone(value, true);
                        previousImage?.Dispose();
                    }
                    if (_image != null)
                    {
                        // The window then covers the whole assigned bitmap rather than the trace
                        // history layout.
                        _imageRect = new RectangleF(-0.5f, -0.5f, _image.Width, _image.Height);
                        UpdateScale();
                    }
                }
            }
            get => _image;
        }

        /// <summary>
        /// The image transformation
        /// </summary>
        public TransFormation2D Transformation => _theTransform;


        #endregion

        #region Mouse

        /// <summary>
        /// Current mouse location inside the Image in image coordinates (not screen coordinates)
        /// The origin  of the image is at the image center not at the left bottom corner !!
        /// </summary>
        private Point _currentMouseImageLocation;
        /// <summary>
        /// create the pixle information and call the MouseMove event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RapidImageControl_MouseMove(object sender, MouseEventArgs e)
        {
            PixelInfo pInfo = null;
            Point imLoc = _theTransform.InvScalePoint(e.Location);
            // Inverse-scaled coordinates start at the window's left edge, which shows column
            // _currentTraceIdx - _tracesVisible + 1. The offset turns X into that bitmap column so
            // it can index _imageF.
            imLoc.Offset(_currentTraceIdx - _tracesVisible + 1, 0);
            _currentMouseImageLocation = imLoc;
            // The check against the window keeps both indices inside the buffer before _imageF is
            // read. An assigned Image sets a window of its own size, which can be larger than the
            // buffer, so the buffer's size is checked too.
            if (_image != null && _imageRect.Contains(_currentMouseImageLocation)
                && _currentMouseImageLocation.X < _imageF.Width && _currentMouseImageLocation.Y < _imageF.Height)
            {
                pInfo = new PixelInfo(_currentMouseImageLocation, Color.Black,
                    _imageF[_currentMouseImageLocation.X, _currentMouseImageLocation.Y]);
            }
            InvokeMouseMoveEvent(new MouseMoveEventArgs {ThePixelInfo = pInfo});
        }
       
        /// <summary>
        /// The mouse-move event handler declaration
        /// </summary>
        public event RapidControlImage.MouseMoveEventHandler MouseMoveEvents
        {
            add
            {
                lock (_eventLock)
                {
                    // Removing first means a handler added twice is still called only once.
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
        /// <summary>
        /// The current mouse location inside the Image in image coordinates (not screen coordinates)
        /// Attention: The origin of the image is at the image center not at the left bottom corner !!
        /// </summary>
        public Point CurrentMouseImageLocation => _currentMouseImageLocation;
        #endregion

        #region Message to mainform
        public event RapidControlImage.ImageControlEventHandler ImageControlEvents;
        private readonly object _eventLock = new object();
        private RapidControlImage.MouseMoveEventHandler _mouseMoveEvents;

        /// <summary>
        /// Set the control active. This is important if there are more than one image controls
        /// in a main forms. The sender has always to be " this" !!.
        /// </summary>
        /// <param name="sender"></param>
        public void SetActive(object sender)
        {
        }
        /// <summary>
        /// Force redraw of the control
        /// </summary>
        public void Redraw()
        {
            UpdateScale();
        }
         /// <summary>
        /// Send MouseMove parameters back to the parent form
        /// </summary>
        /// <param name="args"></param>

        private void InvokeMouseMoveEvent(MouseMoveEventArgs args)
        {
            // The delegate is read once into a local, so an unsubscribe between the null check and
            // the call cannot leave a null delegate.
            var newEvent = _mouseMoveEvents;
            newEvent?.Invoke(this, args);
        }

       #endregion

        #region Overlays
        public List<IOverlay> Overlays => _overlays;

        public bool Pause { get => _pause; set => _pause = value; }

        /// <summary>
        /// Remove all overlays
        /// </summary>
        public void ClearOverlays()
        {
            lock (_overlaysLock)
            {
                _overlays.Clear();
            }
        }
        /// <summary>
        /// Add one overlay
        /// </summary>
        /// <param name="anOverlay"></param>
        public void AddOverlay(IOverlay anOverlay)
        {
            lock (_overlaysLock)
            {
                _overlays.Add(anOverlay);
            }
        }
        /// <summary>
        /// Add a list of overlays
        /// </summary>
        /// <param name="anOverlays"></param>
        public void AddOverlays(IEnumerable<IOverlay> anOverlays)
        {
            lock (_overlaysLock)
            {
                _overlays.AddRange(anOverlays);
            }
        }
        /// <summary>
        /// Remove one overlay
        /// </summary>
        /// <param name="anOverlay"></param>
        public void RemoveOverlay(IOverlay anOverlay)
        {
            lock (_overlaysLock)
            {
                _overlays.Remove(anOverlay);
            }
        }

        #endregion

        #region Cleanup

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // This stops the timer and disposes the bitmap here, not when the handle is destroyed,
            // because a recreated handle goes on showing the same history.
            if (disposing) Close();
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RapidTraceHistoryImageControlHq
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RapidTraceHistoryImageControlHq";
            this.Size = new System.Drawing.Size(408, 289);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
