/*
 * Shows an image inside a scrollable panel and zooms it by resizing one inner RapidControlImage to
 * the image size times a zoom factor, while the panel's auto-scroll supplies the scroll bars. Zoom
 * steps move an index through a fixed ascending table, and fit-to-window computes a free factor
 * that snaps the index to the nearest table entry. Keyboard shortcuts, context menu items and the
 * mouse wheel all end in SetZoom, which keeps either the point under the cursor or the relative
 * scroll position in view. Middle-button drags pan by moving the scroll position. Most image,
 * overlay, menu and event members forward directly to the inner control, which exists only after
 * Init has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvlaLin;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;
using EvlaLin.MathAndStats;
using RapidGui.Menu;

namespace RapidGui.Controls
{
    /// <summary>
    ///     Control for displaying bitmaps
    /// </summary>
    public class RapidControlImageZoom : UserControl, IImageOwner
    {
        /// <summary>
        ///     Possible Zoom factors.
        /// </summary>
        private static readonly List<double> ZoomFactors =
            new List<double>
            {0.05, 0.1, 0.25, 0.33, 0.5, 0.66, 0.8, 1, 1.25, 1.5, 2, 2.5, 3, 4, 5, 7.5, 10, 15, 20}
            /// <summary>
            /// Ascending, 19 entries; index 7 is 1 (1:1), the starting zoom.
            /// </summary>
            ;

        /// <summary>
        /// Keys.Add and Keys.Subtract are the numeric keypad plus and minus keys.
        /// </summary>
        private const Keys ShortCutZoomIn = Keys.Add;
        private const Keys ShortCutZoomOut = Keys.Subtract;
        private const Keys ShortCutFit = Keys.F;
        /// <summary>
        /// Usually ZoomFactors[_currentZoomIndex], but after FitZoom it holds the exact fitted
        /// factor, which need not be in the table.
        /// </summary>
        private double _currentZoom;
        private int _currentZoomIndex = 7;
        /// <summary>
        /// When true, assigning a new image keeps the inner control's current size instead of
        /// resetting it to the image's pixel size.
        /// </summary>
        private bool _fixSize;
        /// <summary>
        /// Read once by Init to subscribe the wheel handler; later changes go through the
        /// MouseWheelZoom setter.
        /// </summary>
        private bool _mouseWheelZoom = true;
        private RapidControlImage _theControlImage;
        /// <summary>
        /// When true, every resize of this control calls FitZoom again.
        /// </summary>
        private bool _zoomToFit;
        private bool _allowPan = true;
        private bool _isPanning = false;
        /// <summary>
        /// Mouse position in the inner control's coordinates when panning began; the drag offset is
        /// measured from it.
        /// </summary>
        private Point _startMousePosition;
        private Point _startScrollPosition;
        /// <summary>
        /// Cursor shown before panning, restored when panning ends.
        /// </summary>
        private Cursor _previousCursor;
        private IContainer components = null;

        public RapidControlImageZoom()
        {
            // Init must follow InitializeComponent: it creates the inner control, and every
            // forwarding member dereferences it.
            InitializeComponent();
            Init();
        }


        public RapidControlImage TheControlImage => _theControlImage;

        public bool ZoomToFit
        {
            get { return _zoomToFit; }
            set { _zoomToFit = value; }
        }

        public bool FixSize
        {
            get { return _fixSize; }
            set { _fixSize = value; }
        }

        public RapidMenuContext RapidImageControlContextMenu
        {
            get { return _theControlImage.RapidImageControlContextMenu; }
            set { _theControlImage.RapidImageControlContextMenu = value; }
        }

        /// <summary>
        ///     Gets the current mouse image location on the image.
        /// </summary>
        /// <value>The current mouse image location.</value>
        public Point CurrentMouseImageLocation
        {
            get
            {
                return _theControlImage.CurrentMouseImageLocation;
            }
        }

        public RapidControlImage BaseControlImage => _theControlImage;


        /// <summary>
        ///     Gets/Sets the ArrayF displayed.
        /// </summary>
        public ArrayF ImageF
        {
            get { return _theControlImage.ImageF; }
            set
            {
                if (!ArrayF.IsNull(value))
                {
                    // Resets to native size whatever _currentZoom says, so a new image appears at
                    // 1:1 until the next zoom call.
                    if (!_fixSize)
                        _theControlImage.Size = value.Size;
                    // A null ArrayF is ignored entirely; the previous image stays displayed.
                    _theControlImage.ImageF = value;
                }
            }
        }

        /// <summary>
        ///     Gets/Sets the Bitmap displayed.
        /// </summary>
        public Bitmap Image
        {
            set
            {
                if (value != null)
                {
                    if (!_fixSize)
                        _theControlImage.Size = value.Size;
                }
                // Unlike ImageF, a null bitmap is passed on to the inner control; only the resize
                // is skipped.
                _theControlImage.Image = value;
            }
            get { return _theControlImage.Image; }
        }

        /// <summary>
        ///     Gets the overlays.
        /// </summary>
        /// <value>The overlays.</value>
        public List<IOverlay> Overlays
        {
            get { return _theControlImage.Overlays; }
        }

        /// <summary>
        /// Transformation used to draw
        /// </summary>
        public TransFormation2D Transformation	{
            get	{
                return _theControlImage.Transformation;
            }
        }

        public void SetActive(object sender)
        {
            _theControlImage.SetActive(sender);
        }

        public bool MouseWheelZoom
        {
            get => _mouseWheelZoom;
            set
            {
                _mouseWheelZoom = value;
                // Unsubscribing first means repeated sets to true never attach the handler twice;
                // removing a handler that is not attached does nothing.
                this.MouseWheel -= TheControlImageOnMouseWheel;
                if (_mouseWheelZoom)
                    this.MouseWheel += TheControlImageOnMouseWheel;
            }
        }

        /// <summary>
        /// Gets the current zoom level.
        /// </summary>
        /// <value>The current zoom.</value>
        public double CurrentZoom => _currentZoom;

        /// <summary>
        /// catch Mouse Moves etc. and processes information, converts into images etc.
        /// </summary>
        public event RapidControlImage.MouseMoveEventHandler MouseMoveEvents
        {
            add
            {
                _theControlImage.MouseMoveEvents += value;
            }
            remove
            {
                _theControlImage.MouseMoveEvents -= value;
            }
        }

        public event RapidControlImage.ImageControlEventHandler ImageControlEvents
        {
            add
            {
                _theControlImage.ImageControlEvents += value;
            }
            remove
            {
                _theControlImage.ImageControlEvents -= value;
            }
        }
        /// <summary>
        /// Raised by SetZoom only when there is an image or a non-empty ImageRect to size.
        /// </summary>
        public event EventHandler<EventArgs> ZoomChangedEvent;

        public void InvokeZoomChangedEvent(EventArgs args)
        {
            ZoomChangedEvent?.Invoke(this, args);
        }


        private void Init()
        {
            // Filling the parent makes the client area the viewport that FitZoom measures.
            this.Dock = DockStyle.Fill;
            _currentZoom = ZoomFactors[_currentZoomIndex];
            this.AutoScroll = true;

            //ImageObject
            _theControlImage = new RapidControlImage();

            // Needs the inner control created just above, because the items are appended to its
            // context menu.
            SetupMenu();

            this.Controls.Add(_theControlImage);

            // Key and mouse-move events are taken from the inner control, which has the focus and
            // covers the panel; the wheel is taken on this panel instead.
            _theControlImage.KeyDown += RapidControlImageZoomKeyDown;
            _theControlImage.PreviewKeyDown += RapidControlImageZoomPreviewKeyDown;
            _theControlImage.MouseMove += TheControlImageOnMouseMove;
            _theControlImage.MouseUp += TheControlImageOnMouseUp;

            //Mouse Wheel
            if (_mouseWheelZoom)
                this.MouseWheel += TheControlImageOnMouseWheel;
        }

        private void TheControlImageOnMouseUp(object sender, MouseEventArgs e)
        {
            // Any released button ends a pan, not only the middle one.
            if (IsPanning)
            {
                IsPanning = false;
            }
        }

        private void TheControlImageOnMouseMove(object sender, MouseEventArgs e)
        {
            // A pan starts on the first move with the middle button held, not on the press itself.
            if (e.Button == MouseButtons.Middle)
            {
                ProcessPanning(e);
            }
        }

        /// <summary>
        /// At the last entry the index stays put, yet SetZoom still runs and re-applies the current
        /// factor.
        /// </summary>
        public void IncreaseZoom(Point? mouseLocation = null)
        {
            // zoom can not go beyond the value of these constants
            if (_currentZoomIndex < ZoomFactors.Count - 1)
                ++_currentZoomIndex;

            _currentZoom = ZoomFactors[_currentZoomIndex];
            SetZoom(_currentZoom, mouseLocation);
        }

        /// <summary>
        /// At index 0 the zoom stays at 0.05 but is re-applied, as in IncreaseZoom.
        /// </summary>
        public void DecreaseZoom(Point? mouseLocation = null)
        {
            // zoom can not go beyond the value of these constants
            if (_currentZoomIndex > 0)
                --_currentZoomIndex;

            _currentZoom = ZoomFactors[_currentZoomIndex];
            SetZoom(_currentZoom, mouseLocation);
        }

        /// <summary>
        /// Sets the zoom so that the image fits the control client area exactly
        /// </summary>
        public void FitZoom()
        {
            if (_theControlImage.Image != null)
            {
                // Cleared before the client size is read, so no earlier minimum scroll size stays
                // in force. The fitted view starts at the top left.
                AutoScrollMinSize = Size.Empty;
                AutoScrollPosition = Point.Empty;
                // With padding excluded this is the full client size.
                Rectangle insideViewPort = GetInsideViewPort(false);
                // Example: a 400×300 viewport and an 800×400 image give 0.5 and 0.75; the smaller,
                // 0.5, makes both sides fit.
                double zoomFactorX = ((double)insideViewPort.Width / (double)_theControlImage.Image.Width);
                double zoomFactorY = ((double)insideViewPort.Height / (double)_theControlImage.Image.Height);
                _currentZoom = Math.Min(zoomFactorX, zoomFactorY);
                // A fitted factor is usually not in ZoomFactors. The index snaps to the nearest
                // entry so the next step continues from there. Example: 0.48 snaps to 0.5, and
                // IncreaseZoom then goes to 0.66. The zoom is set even when the factor is
                // unchanged, because a new image of the same size is shown 1:1 until then.
                _currentZoomIndex = GetClosestIndex(ZoomFactors, _currentZoom);
                SetZoom(_currentZoom);
            }
            else if (!_theControlImage.ImageRect.IsEmpty)
            {
                AutoScrollMinSize = Size.Empty;
                AutoScrollPosition = Point.Empty;
                Rectangle insideViewPort = GetInsideViewPort(false);
                double zoomFactorX = ((double)insideViewPort.Width / (double)_theControlImage.ImageRect.Width);
                double zoomFactorY = ((double)insideViewPort.Height / (double)_theControlImage.ImageRect.Height);
                // In this branch, unlike the bitmap branch, the zoom is only re-applied when the
                // fitted factor differs from the current one.
                var tempZoom = _currentZoom;
                _currentZoom = Math.Min(zoomFactorX, zoomFactorY);
                if (_currentZoom != tempZoom)
                {
                    _currentZoomIndex = GetClosestIndex(ZoomFactors, _currentZoom);
                    SetZoom(_currentZoom);
                }
            }
        }

        /// <summary>
        /// Returns the position of the entry with the smallest absolute difference. OrderBy is
        /// stable, so on a tie the earlier, smaller factor wins; an empty list makes ElementAt
        /// throw.
        /// </summary>
        public int GetClosestIndex(List<double> doublelist, double targetvalue)
        {
            return doublelist.IndexOf(doublelist.OrderBy(d => Math.Abs(d - targetvalue)).ElementAt(0));
        }

        private void SetZoom(double aZoomValue, Point? mouseLocation = null)
        {
            // Scroll position is stored as a fraction of the maximum before the resize changes the
            // range. Example: Value 200 of Maximum 1000 gives 0.2; if the new Maximum is 2000, the
            // position is restored to 400.
            float verticalScrollRelativeValue = (1f * this.VerticalScroll.Value / this.VerticalScroll.Maximum);
            float horizontalScrollRelativeValue = (1f * this.HorizontalScroll.Value / this.HorizontalScroll.Maximum);
            if (_theControlImage.Image != null)
            {
                // Size is truncated to whole pixels. Example: a 640×480 image at 1.25 becomes
                // 800×600.
                _theControlImage.Size = new Size((int)(_theControlImage.Image.Width * aZoomValue),
                                                 (int)(_theControlImage.Image.Height * aZoomValue));
                if (mouseLocation != null)
                {
                    // The image pixel under the cursor is read before this resize has redrawn, so
                    // it still refers to the pixel the user pointed at.
                    ScrollTo(_theControlImage.CurrentMouseImageLocation, mouseLocation.Value, aZoomValue);
                }
                RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.UserInfo, "Zoom set to: " + aZoomValue.ToString("F2"));
                InvokeZoomChangedEvent(new EventArgs());
            }
            else if (!_theControlImage.ImageRect.IsEmpty)
            {
                // Without a bitmap, ImageRect supplies the unscaled size that the zoom multiplies.
                _theControlImage.Size = new Size(
                    (int)(_theControlImage.ImageRect.Width * aZoomValue),
                    (int)(_theControlImage.ImageRect.Height * aZoomValue));
                if (mouseLocation != null)
                {
                    ScrollTo(_theControlImage.CurrentMouseImageLocation, mouseLocation.Value, aZoomValue);
                }
                RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.UserInfo, "Zoom set to: " + aZoomValue.ToString("F2"));
                InvokeZoomChangedEvent(new EventArgs());
            }
            // Keyboard and menu zooms pass no mouse location and so keep the relative scroll
            // position instead of a cursor anchor.
            if (mouseLocation == null)
                this.AutoScrollPosition = new Point(
                    (int)(this.HorizontalScroll.Maximum * horizontalScrollRelativeValue),
                    (int)(this.VerticalScroll.Maximum * verticalScrollRelativeValue));
        }

        public virtual void ScrollTo(Point imageLocation, Point relativeDisplayPoint, double aZoomValue)
        {
            // Scales the image pixel to its new displayed position and subtracts the cursor's
            // client position, so that pixel stays under the cursor. Example: pixel (100,50) at
            // zoom 2 with the cursor at (150,80) scrolls to (50,20).
            int x = (int)(imageLocation.X * aZoomValue) - relativeDisplayPoint.X;
            int y = (int)(imageLocation.Y * aZoomValue) - relativeDisplayPoint.Y;
            // The setter takes positive offsets, although the getter reports them negated.
            this.AutoScrollPosition = new Point(x, y);
        }

        /// <summary>
        /// With includePadding true the rectangle is shrunk by the control's Padding on every side;
        /// FitZoom passes false.
        /// </summary>
        protected virtual Rectangle GetInsideViewPort(bool includePadding)
        {
            var left = 0;
            var top = 0;
            var viewPortWidth = this.ClientSize.Width;
            var viewPortHeight = this.ClientSize.Height;
            viewPortWidth = this.ClientSize.Width;
            viewPortHeight = this.ClientSize.Height;

            if (includePadding)
            {
                left += this.Padding.Left;
                top += this.Padding.Top;
                viewPortWidth -= this.Padding.Horizontal;
                viewPortHeight -= this.Padding.Vertical;
            }

            return new Rectangle(left, top, viewPortWidth, viewPortHeight);
        }

        public void Redraw()
        {
            this.Refresh();
        }

        protected override void OnResize(EventArgs e)
        {
            // The null check matters because InitializeComponent sets Size, which triggers
            // OnResize before Init has created the inner control.
            if (_theControlImage != null)
                if (_zoomToFit)
                    this.FitZoom();
            base.OnResize(e);
        }

        protected override Point ScrollToControl(Control activeControl)
        {
            // Returning the current display location stops WinForms from scrolling to bring the
            // inner control into view whenever it receives focus, which would undo the zoom
            // anchoring.
            return this.DisplayRectangle.Location;
        }

        private void TheControlImageOnMouseWheel(object sender, MouseEventArgs e)
        {
            // Dividing Delta by 120 shows the notch count in the debug output only; it does not
            // change the step size.
            RapidMessenger.Debug($"MouseWheel: {e} Delta: {e.Delta} Scroll: {e.Delta/120} Loc: {e.Location} Button: {e.Button}");
            // One zoom step per event, whatever the Delta size (120 per notch). A zero Delta
            // changes nothing. The zoom keeps the cursor's point in this control's client area;
            // e.Location can be in the inner control's coordinates, as Mono hands it on.
            Point location = PointToClient(MousePosition);
            if (e.Delta > 0)
            {
                IncreaseZoom(location);
            }
            else if (e.Delta < 0)
            {
                DecreaseZoom(location);
            }
            // Windows hands the wheel a HandledMouseEventArgs; Mono a plain MouseEventArgs.
            if (e is HandledMouseEventArgs handledArgs)
                handledArgs.Handled = true;
        }

        #region Panning

        [DefaultValue(true)]
        [Category("Behavior")]
        public virtual bool AllowPan
        {
            get { return _allowPan; }
            set
            {
                // Only guards ProcessPanning; turning it off during a pan does not end that pan.
                if (_allowPan != value)
                {
                    _allowPan = value;
                }
            }
        }

        [DefaultValue(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual bool IsPanning
        {
            get { return _isPanning; }
            protected set
            {
                if (_isPanning != value)
                {
                    CancelEventArgs e = new CancelEventArgs();
                    if (!e.Cancel)
                    {
                        // A pan that starts stores the scroll position and cursor and shows the
                        // move cursor; ending restores the cursor stored at the start.
                        _isPanning = value;
                        if (value)
                        {
                            _startScrollPosition = this.AutoScrollPosition;
                            _previousCursor = this.Cursor;
                            this.Cursor = Cursors.SizeAll;
                        }
                        else
                        {
                            this.Cursor = _previousCursor;
                        }
                    }
                }
            }
        }

        protected virtual void ProcessPanning(MouseEventArgs e)
        {
            if (_allowPan)
            {
                // Panning only starts when at least one scroll bar is shown, since otherwise there
                // is nothing to move.
                if (!this.IsPanning && (this.HScroll | this.VScroll))
                {
                    _startMousePosition = e.Location;
                    this.IsPanning = true;
                }

                if (this.IsPanning)
                {
                    // Calculate our new point.
                    int currentX = _startMousePosition.X - e.Location.X - this.AutoScrollPosition.X;
                    // The getter's scroll position is negative, so subtracting it adds the current
                    // offset. Because e.Location is in the inner control's coordinates, which
                    // shift with each scroll, the offset grows incrementally. Example: offset 100,
                    // start x 300, mouse now at 280 gives 120, so dragging left by 20 scrolls
                    // right by 20.
                    int currentY = _startMousePosition.Y - e.Location.Y - this.AutoScrollPosition.Y;
                    Point newPoint = new Point(currentX, currentY);

                    UpdateScrollPosition(newPoint);
                }
            }
        }

        protected virtual void UpdateScrollPosition(Point position)
        {
            this.AutoScrollPosition = position;

            // Both the panel and the inner control are repainted so that no stale area remains
            // after the move.
            this.Invalidate();
            _theControlImage.Invalidate();
        }

        #endregion

        #region Overlay Management

        public void ClearOverlays()
        {
            _theControlImage.ClearOverlays();
        }

        public void AddOverlay(IOverlay anOverlay)
        {
            _theControlImage.AddOverlay(anOverlay);
        }

        public void AddOverlays(IEnumerable<IOverlay> anOverlays)
        {
            _theControlImage.AddOverlays(anOverlays);
        }

        public void RemoveOverlay(IOverlay anOverlay)
        {
            _theControlImage.RemoveOverlay(anOverlay);
        }

        #endregion

        #region KeyUp and Shortkeys


        /// <summary>
        /// Marking the shortcuts as input keys makes the inner control raise KeyDown for them
        /// instead of letting the form treat them as navigation or dialog keys.
        /// </summary>
        private void RapidControlImageZoomPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            switch (e.KeyCode)
            {
                case ShortCutFit:
                case ShortCutZoomIn:
                case ShortCutZoomOut:
                    e.IsInputKey = true;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Observes shortcut keys.
        /// </summary>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool IsInputKey(Keys keyData)
        {
            // Compares the full key data, so the shortcut keys with a modifier such as Shift fall
            // through to the base behaviour.
            if (keyData == ShortCutZoomIn || keyData == ShortCutZoomOut || keyData == ShortCutFit)
                return true;
            else
                return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Compares only KeyCode, so modifiers are ignored here; keyboard zooms pass no cursor
        /// location.
        /// </summary>
        private void RapidControlImageZoomKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == ShortCutZoomIn)
                this.IncreaseZoom();
            else if (e.KeyCode == ShortCutZoomOut)
                this.DecreaseZoom();
            else if (e.KeyCode == ShortCutFit)
                this.FitZoom();
        }

        #endregion

        #region Menu

        private void SetupMenu()
        {
            // Appended after the inner control's existing entries, with a separator before the
            // three zoom items.
            _theControlImage.RapidImageControlContextMenu.Add(new ToolStripSeparator());
            _theControlImage.RapidImageControlContextMenu.Add(MenuItemIncreaseZoom(this));
            _theControlImage.RapidImageControlContextMenu.Add(MenuItemDecreaseZoom(this));
            _theControlImage.RapidImageControlContextMenu.Add(MenuItemFitZoom(this));
        }

        private static RapidMenuItem MenuItemIncreaseZoom(object owner)
        {
            // The display string is text only; the actual key handling is in
            // RapidControlImageZoomKeyDown.
            return new RapidMenuItem("Increase Zoom", IncreaseZoom, owner) { ShortcutKeyDisplayString = "+" };
        }
        private static RapidMenuItem MenuItemDecreaseZoom(object owner)
        {
            return new RapidMenuItem("Decrease Zoom", DecreaseZoom, owner) { ShortcutKeyDisplayString = "-" };
        }
        private static RapidMenuItem MenuItemFitZoom(object owner)
        {
            // Keys.F.ToString() yields "F", matching ShortCutFit.
            return new RapidMenuItem("Fit Zoom", FitZoom, owner) { ShortcutKeyDisplayString = Keys.F.ToString() };
        }

        private static void IncreaseZoom(object sender, EventArgs e)
        {
            // The target control is resolved from the clicked menu item at click time; if the
            // owner is not a RapidControlImageZoom, the click does nothing.
            object imageOwner = RapidMenuCommenItems.GetImageOwner(sender);
            var control = imageOwner as RapidControlImageZoom;
            control?.IncreaseZoom();
        }

        private static void DecreaseZoom(object sender, EventArgs e)
        {
            object imageOwner = RapidMenuCommenItems.GetImageOwner(sender);
            var control = imageOwner as RapidControlImageZoom;
            control?.DecreaseZoom();
        }

        private static void FitZoom(object sender, EventArgs e)
        {
            object imageOwner = RapidMenuCommenItems.GetImageOwner(sender);
            var control = imageOwner as RapidControlImageZoom;
            control?.FitZoom();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer setup; the 281×264 size is replaced once Init docks the control to fill its
        /// parent.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RapidControlImageZoom";
            this.Size = new System.Drawing.Size(281, 264);

            this.ResumeLayout(false);
        }

        #endregion
    }
}
