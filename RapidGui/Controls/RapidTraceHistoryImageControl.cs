/*
 * Shows a scrolling grayscale image of the most recent traces, one column per trace and one row
 * per sample. Each AddTrace overload scales a trace into a bitmap twice as wide as the visible
 * window, then moves imageRect so it covers the newest columns. A timer repaints every 100 ms, and
 * OnPaint draws that window through theTransform. Reset sizes the buffer and is also called
 * whenever a trace of a new length arrives. The bitmap is shared by the AddTrace overloads, paint,
 * the Image setter and Close, and all of them touch it only under imageLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using CodeToast;
using EvlaLin;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;
using EvlaLin.MathAndStats;
using RapidGui.Menu;
using GraphicsUnit = System.Drawing.GraphicsUnit;

namespace RapidGui.Controls
{
    /// <summary>
    /// Keeps the last visibleTraceBuffer traces contiguous by writing each trace to two columns.
    /// Example with visibleTraceBuffer 100: traces land in columns 1 to 199, from column 100 on
    /// also in column idx-100, and trace 200 wraps to column 100. The window then starts at column
    /// idx-99.
    /// </summary>
    public class RapidTraceHistoryImageControl : UserControl, IImageOwner
    {
        private Timer updateTimer;
        // This works.., don't know why..
        private const GraphicsUnit GfxUnit = GraphicsUnit.Pixel;
        /// <summary>
        /// Default visible window width in traces. The bitmap is twice this wide.
        /// </summary>
        private const int VisibleTraceBufferDefault = 100;

        // this is our full size trace bitmap
        private Bitmap image;
        /// <summary>
        /// Set only through ImageF, which also replaces the bitmap. The trace path never updates
        /// it.
        /// </summary>
        private ArrayF imageF;
        /// <summary>
        /// Source window into the bitmap in pixel units. The 0.5 offsets keep column and row
        /// centres on whole-pixel edges.
        /// </summary>
        private RectangleF imageRect;
        private int tracesReceived;
        private int tracesVisible;
        /// <summary>
        /// Column of the newest trace. It starts at 0 and is incremented before each write, so the
        /// first trace lands in column 1.
        /// </summary>
        private int currentTraceIdx;

        private bool imageDirty;
        private readonly TransFormation2D theTransform = new TransFormation2D();
        private readonly RapidImageAttributes theImageAttributes = new RapidImageAttributes();
        private InterpolationMode theInterpolationMode = InterpolationMode.NearestNeighbor;
        private SmoothingMode theSmoothingMode = SmoothingMode.AntiAlias;
        private readonly object imageLock = new object();
        private RapidMenuContext rapidImageControlContextMenu;
        private int visibleTraceBuffer = VisibleTraceBufferDefault;
        private int totalTraceBuffer = 2 * VisibleTraceBufferDefault;
        private int traceLength = 100;
        private float scaleMin = 0;
        private float scaleMax = 500;

        private readonly List<IOverlay> overlays = new List<IOverlay>();
        private readonly object overlaysLock = new object();
        private int updateInterval = 100;

        public RapidControlImage BaseControlImage => null;

        /// <summary>
        /// this() has already built a buffer of the default width, and this call replaces it with
        /// one of the requested width.
        /// </summary>
        public RapidTraceHistoryImageControl(int visibleTraceBuffer) : this()
        {
            Reset(visibleTraceBuffer, traceLength);
        }

        public RapidTraceHistoryImageControl()
        {
            InitializeComponent();
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            DoubleBuffered = true;
            updateTimer = new Timer { Interval = updateInterval };
            updateTimer.Tick += UpdateTimer_Tick;
            updateTimer.Enabled = true;
            // The width and trace length here are the field defaults, 100 and 100, so a freshly
            // built control already has a 200 by 100 bitmap.
            Reset(visibleTraceBuffer, traceLength);

            SetupMenu();
        }

        public float ScaleMin { get => scaleMin; set => scaleMin = value; }
        public float ScaleMax { get => scaleMax; set => scaleMax = value; }

        public int TraceLength => traceLength;


        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void SetupMenu()
        {
            rapidImageControlContextMenu = RapidMenuCommenItems.GetStandartContextMenu(this);
        }

        /// <summary>
        /// Clears the trace history and builds a blank bitmap that is 2 * aVisibleTraceBuffer
        /// columns wide and aTraceLength rows high. The window starts at column 0.5 with full
        /// visible width, and the display scale is refitted.
        /// </summary>
        public void Reset(int aVisibleTraceBuffer, int aTraceLength)
        {
            visibleTraceBuffer = aVisibleTraceBuffer;
            traceLength = aTraceLength;
            tracesReceived = 0;
            currentTraceIdx = 0;
            tracesVisible = 0;
            totalTraceBuffer = this.visibleTraceBuffer * 2;
            lock (imageLock)
            {
                // The old bitmap is disposed under the lock, so a paint in progress never draws a
                // disposed image.
                image?.Dispose();
                image = ImageTools.CreateGrayscaleImage(totalTraceBuffer, traceLength);
            }

            imageRect = new RectangleF(0.5f, -0.5f, this.visibleTraceBuffer, traceLength);
            UpdateScale();
            imageDirty = true;
        }

        /// <summary>
        /// Must run after OnPaint has set gfx.Transform, because the destination is sized one unit
        /// per column and per sample and only the transform scales it to the control.
        /// </summary>
        private void DrawBitmap(Graphics aGraphics)
        {
            lock (imageLock)
            {
                aGraphics.PageUnit = GraphicsUnit.Pixel;
                // The window is drawn at one unit per column and per sample, and theTransform then
                // scales it. The rectangle overload is used because Mono's three-point overload
                // ignores the transform and the source window.
                var dest = new Rectangle(0, 0, (int)imageRect.Width, traceLength);
                aGraphics.DrawImage(image, dest, imageRect.X, imageRect.Y, imageRect.Width, imageRect.Height, GraphicsUnit.Pixel, theImageAttributes.ImageAttrib);
            }
        }

        /// <summary>
        /// Stops the timer before freeing the bitmap so that no further repaints are queued.
        /// Setting image to null makes OnPaint skip drawing.
        /// </summary>
        private void Close()
        {
            updateTimer.Enabled = false;
            lock (imageLock)
            {
                image?.Dispose();
                image = null;
            }
        }

        /// <summary>
        /// Add a trace to the trace history circular buffer
        /// </summary>
        /// <param name="fullTrace"></param>
        public void AddTrace(int[] fullTrace )
        {
            int l = fullTrace.Length;
            // check if the trace is equal to trace length
            if (l != traceLength) Reset(visibleTraceBuffer, l);
            ++tracesReceived;
            ++currentTraceIdx;
            // When the index runs past the last column it wraps to visibleTraceBuffer rather than
            // 0. That column's left twin, column 0, is rewritten too, so the window stays one
            // contiguous block.
            if (currentTraceIdx > totalTraceBuffer - 1) currentTraceIdx = visibleTraceBuffer;
            // Grows by one with each trace until the window is full, then stays at
            // visibleTraceBuffer.
            tracesVisible = tracesReceived < visibleTraceBuffer ? tracesReceived : visibleTraceBuffer;

            lock (imageLock)
            {
                ImageTools.WriteLineDataIntoImage(image, fullTrace, currentTraceIdx, scaleMin, scaleMax);
                // From the second half on, the trace is also written visibleTraceBuffer columns to
                // the left. By the time the index wraps, the left half holds the newest traces.
                if (currentTraceIdx >= visibleTraceBuffer)
                    ImageTools.WriteLineDataIntoImage(image, fullTrace, currentTraceIdx - visibleTraceBuffer, scaleMin, scaleMax);
            }

            // The window ends on the newest column. After 3 traces it spans columns 0.5 to 3.5.
            // With visibleTraceBuffer 100 and idx 150 it spans 50.5 to 150.5.
            imageRect = new RectangleF(0.5f + currentTraceIdx - tracesVisible, -0.5f, tracesVisible, traceLength);
            imageDirty = true;
        }

        /// <summary>
        /// Add a trace to the trace history circular buffer
        /// </summary>
        /// <param name="fullTrace"></param>
        public void AddTrace(ushort[] fullTrace)
        {
            int l = fullTrace.Length;
            // check if the trace is equal to trace length
            if (l != traceLength) Reset(visibleTraceBuffer, l);
            ++tracesReceived;
            ++currentTraceIdx;
            if (currentTraceIdx > totalTraceBuffer - 1) currentTraceIdx = visibleTraceBuffer;
            tracesVisible = tracesReceived < visibleTraceBuffer ? tracesReceived : visibleTraceBuffer;

            lock (imageLock)
            {
                // This overload maps the full ushort range to gray levels and ignores ScaleMin and
                // ScaleMax.
                ImageTools.WriteLineDataIntoImage(image, fullTrace, currentTraceIdx, UInt16.MinValue, UInt16.MaxValue);
                if (currentTraceIdx >= visibleTraceBuffer)
                    ImageTools.WriteLineDataIntoImage(image, fullTrace, currentTraceIdx - visibleTraceBuffer, UInt16.MinValue, UInt16.MaxValue);
            }

            imageRect = new RectangleF(0.5f + currentTraceIdx - tracesVisible, -0.5f, tracesVisible, traceLength);
            imageDirty = true;
        }

        public void AddTrace(float[] fullTrace)
        {
            int l = fullTrace.Length;
            // check if the trace is equal to trace length
            if (l != traceLength) Reset(visibleTraceBuffer, l);
            ++tracesReceived;
            ++currentTraceIdx;
            if (currentTraceIdx > totalTraceBuffer - 1) currentTraceIdx = visibleTraceBuffer;
            tracesVisible = tracesReceived < visibleTraceBuffer ? tracesReceived : visibleTraceBuffer;

            lock (imageLock)
            {
                ImageTools.WriteLineDataIntoImage(image, fullTrace, currentTraceIdx, scaleMin, scaleMax);
                if (currentTraceIdx >= visibleTraceBuffer)
                    ImageTools.WriteLineDataIntoImage(image, fullTrace, currentTraceIdx - visibleTraceBuffer, scaleMin, scaleMax);
            }


            imageRect = new RectangleF(0.5f + currentTraceIdx - tracesVisible, -0.5f, tracesVisible, traceLength);
            imageDirty = true;
        }

        /// <summary>
        /// The scaleMin and scaleMax parameters hide the fields of the same name. They affect only
        /// this trace and are not stored for later traces.
        /// </summary>
        public void AddTrace(float[] fullTrace, float scaleMin, float scaleMax)
        {
            int l = fullTrace.Length;
            // check if the trace is equal to trace length
            if (l != traceLength) Reset(visibleTraceBuffer, l);
            ++tracesReceived;
            ++currentTraceIdx;
            if (currentTraceIdx > totalTraceBuffer - 1) currentTraceIdx = visibleTraceBuffer;
            tracesVisible = tracesReceived < visibleTraceBuffer ? tracesReceived : visibleTraceBuffer;

            lock (imageLock)
            {
                ImageTools.WriteLineDataIntoImage(image, fullTrace, currentTraceIdx, scaleMin, scaleMax);
                if (currentTraceIdx >= visibleTraceBuffer)
                    ImageTools.WriteLineDataIntoImage(image, fullTrace, currentTraceIdx - visibleTraceBuffer, scaleMin, scaleMax);
            }

            imageRect = new RectangleF(0.5f + currentTraceIdx - tracesVisible, -0.5f, tracesVisible, traceLength);
            imageDirty = true;
        }

        #region Control

        /// <summary>
        /// Uniform scale that fits the current window inside the control. Example: a 408 by 289
        /// control with a 100 by 100 window gives min(4.08, 2.89) = 2.89. The result depends on
        /// imageRect at the moment of the call.
        /// </summary>
        private void DisplayFit()
        {
            var rw = ((double)Width) / imageRect.Width;
            var rh = ((double)Height) / imageRect.Height;
            theTransform.Scale = (float)Math.Min(rw, rh);
        }

        private void UpdateScale()
        {
            if (image != null) DisplayFit();
            // The refresh goes through Async.UI with this control, so UpdateScale can be called
            // from the trace path as well as from UI events.
            Async.UI(() => Refresh(), this, false);
        }

        protected override void OnResize(EventArgs e)
        {
            UpdateScale();
            base.OnResize(e);
            imageDirty = true;
        }

        /// <summary>
        /// Painting is driven by the timer's Invalidate as well as by the system. Each paint sets
        /// the smoothing, transform and interpolation on the Graphics before drawing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            var gfx = e.Graphics;
            SuspendLayout();
            {
                gfx.SmoothingMode = theSmoothingMode;
                gfx.Transform = theTransform.TheMatrix;
                gfx.InterpolationMode = theInterpolationMode;

                if (image != null) DrawBitmap(gfx);
            }
            ResumeLayout(true);
            imageDirty = false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (rapidImageControlContextMenu != null && e.Button == MouseButtons.Right)
                rapidImageControlContextMenu.Show(MousePosition);
            base.OnMouseDown(e);
        }

        #endregion

        #region I.Image Interface stuff

        public ArrayF ImageF
        {
            get { return imageF; }
            set
            {
                imageF = value;
                // The using block disposes the scaled bitmap as soon as Image has taken it, so the
                // Image setter must keep the bitmap ImageTools.Clone returns and not the one
                // passed in.
                using (var scaledImage = ArrayF.GetBitmapScaled(imageF))
                    Image = scaledImage;
            }
        }

        public Bitmap Image
        {
            get { return image; }
            // Setting null frees the current bitmap. Any other value is stored through
            // ImageTools.Clone, and the old bitmap is disposed only after the replacement is
            // assigned. The window is then set to cover the whole new image.
            set
            {
                if (value == null)
                {
                    lock (imageLock)
                    {
                        image?.Dispose();
                        image = null;
                    }
                }
                else
                {
                    lock (imageLock)
                    {
                        var previousImage = image;
                        image = ImageTools.Clone(value, true);
                        previousImage?.Dispose();
                    }

                    if (image != null)
                    {
                        // Unlike the trace path, the window starts at -0.5, so column 0 is centred
                        // and the whole image is shown.
                        imageRect = new RectangleF(-0.5f, -0.5f, image.Width, image.Height);
                        UpdateScale();
                    }
                }
            }
        }

        public TransFormation2D Transformation => theTransform;

        public event RapidControlImage.MouseMoveEventHandler MouseMoveEvents;
        public event RapidControlImage.ImageControlEventHandler ImageControlEvents;

        public void SetActive(object sender)
        {
        }

        #endregion

        #region I.IMesControl - Inherited interface, not used

        /// <summary>
        /// Redraw / Reinit all the geometric stuff, like image to screen transform, etc
        /// </summary>
        public void Redraw()
        {
            UpdateScale();
        }
        #endregion

        #region Overlays

        /// <summary>
        /// Returns the live list itself. Only the Add, Remove and Clear methods below take
        /// overlaysLock.
        /// </summary>
        public List<IOverlay> Overlays => overlays;

        public void ClearOverlays()
        {
            lock (overlaysLock)
            {
                overlays.Clear();
            }
        }
        public void AddOverlay(IOverlay anOverlay)
        {
            lock (overlaysLock)
            {
                overlays.Add(anOverlay);
            }
        }
        public void AddOverlays(IEnumerable<IOverlay> anOverlays)
        {
            lock (overlaysLock)
            {
                overlays.AddRange(anOverlays);
            }
        }
        public void RemoveOverlay(IOverlay anOverlay)
        {
            lock (overlaysLock)
            {
                overlays.Remove(anOverlay);
            }
        }
        #endregion
        #region Clean up control
       
        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Close runs only on an explicit Dispose, not from a finalizer, because it touches the
            // timer and the bitmap, which are managed objects.
            if (disposing) Close();
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // RapidTraceHistoryImageControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Name = "RapidTraceHistoryImageControl";
            Size = new Size(408, 289);
            ResumeLayout(false);
        }

        #endregion
        #endregion

    }
}
