/*
 * Wraps a RapidTraceHistoryImageControlHq in a split container with a fixed-width side panel. The
 * side panel holds a pause toggle, a label showing the value under the mouse, and a range track
 * bar. AddTrace and SetPalette calls pass straight to the image control. The track bar sets the
 * image control's scale range, the pause toggle sets its Pause flag, and a context-menu item added
 * to the image control collapses or restores the side panel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvlaLin.ImageProcessing;
using RapidGui.Menu;

namespace RapidGui.Controls
{
    public class RapidTraceHistoryMaster : UserControl
    {
        private RapidTraceHistoryImageControlHq _theHistoryImageControl;
        private RapidRangeTrackBar _theRangeTrackBar;
        private CheckBox _buttonPause;
        private Label _pixelInfoStatusLabel;
        private SplitContainer splitContainer1;
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Must be set before Init runs, because Init builds the image control with this width. The
        /// constructor assigns it first for that reason.
        /// </summary>
        private readonly int _visibleTraceBuffer = 1000;
        private IContainer components = null;

        public RapidTraceHistoryMaster(int aVisibleTraceBuffer)
        {
            _visibleTraceBuffer = aVisibleTraceBuffer;
            InitializeComponent();
            // Init fills splitContainer1 and tableLayoutPanel1, which exist only after
            // InitializeComponent.
            Init();
        }

        public RapidTraceHistoryMaster() : this(1000)
        {
        }

        /// <summary>
        /// Makes both the track bar bounds and its selection the full range, and writes the same
        /// range straight into the image control's scale.
        /// </summary>
        public void SetRangeExtremes(int aMin, int aMax)
        {
            _theRangeTrackBar.SetValues(aMin, aMax, aMin, aMax);
            _theHistoryImageControl.ScaleMin = aMin;
            _theHistoryImageControl.ScaleMax = aMax;
        }


        public float ScaleMin => _theHistoryImageControl.ScaleMin;
        public float ScaleMax => _theHistoryImageControl.ScaleMax;


        public bool CollapseControls
        {
            get { return splitContainer1.Panel2Collapsed; }
            set { splitContainer1.Panel2Collapsed = value; }
        }

        private void Init()
        {
            splitContainer1.BorderStyle = BorderStyle.FixedSingle;
            splitContainer1.FixedPanel = FixedPanel.Panel2;

            _theHistoryImageControl = new RapidTraceHistoryImageControlHq(_visibleTraceBuffer) {Dock = DockStyle.Fill};
            // The menu item's owner is this master, not the image control. ToggleControls resolves
            // the owner to find the panel to collapse.
            _theHistoryImageControl.RapidImageControlContextMenu.Add(MenuToggleControlPanel(this));
            splitContainer1.Panel1.Controls.Add(_theHistoryImageControl);

            _buttonPause = new CheckBox
            {
                Text = "Pause", Dock = DockStyle.Fill, Appearance = Appearance.Button,
                TextAlign = ContentAlignment.MiddleCenter
            };
            _buttonPause.Click += ButtonPause_Click;

            _pixelInfoStatusLabel = new Label {Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter};
            _theHistoryImageControl.MouseMoveEvents += TheImageControl_MouseMoveEvents;

            _theRangeTrackBar = new RapidRangeTrackBar {Dock = DockStyle.Fill, Title = ""};
            // Starting range for the track bar. The image control's own scale is not changed here.
            _theRangeTrackBar.SetValues(0, 3000, 0, 3000);
            _theRangeTrackBar.ValueChangedEvents += TheRangeTrackBar_ValueChangedEvents;

            // Fills the first three of the six rows defined in InitializeComponent, which are 50,
            // 30 and 120 pixels high.
            tableLayoutPanel1.Controls.Add(_buttonPause, 0, 0);
            tableLayoutPanel1.Controls.Add(_pixelInfoStatusLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(_theRangeTrackBar, 0, 2);
        }

        private static RapidMenuItem MenuToggleControlPanel(object owner)
        {
            return new RapidMenuItem("Toggle Controls", ToggleControls, owner);
        }


        /// <summary>
        /// Static so that the menu item can be built without an instance. Menu owners that are not
        /// a RapidTraceHistoryMaster are ignored.
        /// </summary>
        private static void ToggleControls(object sender, EventArgs e)
        {
            var op = RapidMenuCommenItems.GetMenuOwner(sender);
            var ri = op as RapidTraceHistoryMaster;
            if (ri != null)
            {
                ri.CollapseControls = !ri.CollapseControls;
            }
        }

        private void TheImageControl_MouseMoveEvents(object sender, HelperClasses.MouseMoveEventArgs args)
        {
            // Events without pixel info leave the last reading on the label.
            if (args.ThePixelInfo != null)
            {
                _pixelInfoStatusLabel.Text =
                    $"V: {args.ThePixelInfo.Value:F1} at ({args.ThePixelInfo.Location.X},{args.ThePixelInfo.Location.Y}) ";
            }
        }

        private void ButtonPause_Click(object sender, EventArgs e)
        {
            // By the time Click fires, the CheckBox has already flipped Checked, so a checked box
            // means paused and the button offers Resume.
            _buttonPause.Text = _buttonPause.Checked ? "Resume" : "Pause";
            _theHistoryImageControl.Pause = _buttonPause.Checked;
        }

        private void TheRangeTrackBar_ValueChangedEvents(object sender, ValueRangeEvent args)
        {
            _theHistoryImageControl.SetScaleRange((float) args.ValueLower, (float) args.ValueUpper);
        }

        public void SetPalette(EvlaLin.ImageProcessing.RapidColor.RapidColorPaletts.PaletteKeys aPaletteKeys)
        {
            _theHistoryImageControl.SetPalette(aPaletteKeys);
        }

        public void AddTrace(float[] aTraceFloats)
        {
            _theHistoryImageControl.AddTrace(aTraceFloats);
        }

        public void AddTrace(int[] aTraceInts)
        {
            _theHistoryImageControl.AddTrace(aTraceInts);
        }

        public void AddTrace(int[] aTraceInts, float aScale)
        {
            _theHistoryImageControl.AddTrace(aTraceInts, aScale);
        }

        public void AddTrace(ushort[] aTraceUshort)
        {
            _theHistoryImageControl.AddTrace(aTraceUshort);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            splitContainer1 = new SplitContainer();
            tableLayoutPanel1 = new TableLayoutPanel();
            ((ISupportInitialize)(splitContainer1)).BeginInit();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            SuspendLayout();
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.FixedPanel = FixedPanel.Panel2;
            splitContainer1.Location = new Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(tableLayoutPanel1);
            splitContainer1.Panel2MinSize = 150;
            splitContainer1.Size = new Size(759, 469);
            splitContainer1.SplitterDistance = 553;
            splitContainer1.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 120F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 120F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 120F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));
            tableLayoutPanel1.Size = new Size(202, 469);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // RapidTraceHistoryMaster
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(splitContainer1);
            Name = "RapidTraceHistoryMaster";
            Size = new Size(759, 469);
            splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(splitContainer1)).EndInit();
            splitContainer1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
