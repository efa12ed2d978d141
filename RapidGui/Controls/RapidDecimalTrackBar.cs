/*
 * Combines a custom colour track bar and a NumericUpDown into one control that edits a single
 * decimal value between a minimum and a maximum. Reset maps the decimal range onto integer track
 * positions through a scale it recomputes, and it picks the number box's decimal places from the
 * width of the range. Changes from the track bar, the number box or the Value property go into the
 * shared _value field. They are then pushed to the other widget with its change handler detached
 * and reported through ValueChangedEvents. A context menu lets the user zoom to a narrow band
 * around the value or type in new bounds.
 */
using System;
using System.Windows.Forms;
using EvlaLin;
using RapidGui.Dialogs;

namespace RapidGui.Controls
{
    public class RapidDecimalTrackBar : UserControl
    {
        private RapidColorTrackBar            _theTrackBar;
        public  delegate void                 ValueChangedEventHandler(object sender, ValueEvent args);
        private ValueChangedEventHandler      _valueChangedEvents;
        private NumericUpDown                 numericUpDownValue;
        private TableLayoutPanel              tableLayoutPanel1;
        private Label                         labelTitle;
        /// <summary>
        /// The initial 60 passes through Reset in the constructor, which clamps it into the current
        /// bounds.
        /// </summary>
        private decimal                       _value        = 60;
        private decimal                       _min          = 0;
        private decimal                       _max          = 100;
        /// <summary>
        /// Bounds saved on zooming in, so that zooming out can restore them.
        /// </summary>
        private decimal                       _minOrig      = 0;
        private decimal                       _maxOrig      = 100;
        /// <summary>
        /// Value units per track position. TrackBarToValue multiplies by it and ValueToTrackBar
        /// divides by it.
        /// </summary>
        private decimal                       _trackBarScale = 1;
        /// <summary>
        /// Upper limit on the number of track positions across the range. Reset enforces it.
        /// </summary>
        private int                           _trackBarTicks = 100000;
        private decimal                       _valueSteps   = 1;
        private int                           _changeSmall  = 1;
        private int                           _changeLarge  = 5;
        private string                        _valueFormatter = "D";
        private bool                          _onlyOnMouseUp = false;
        private bool                          _intergerOnly = false;

        private readonly object _eventLock = new object();

        public decimal Value
        {
            get { return _value; }
            set
            {
                // Assigning an equal value does nothing and raises no event.
                if (value != _value)
                {
                    _value = value;
                    SetNumericUpDownValue();
                    SetTrackBarValue();
                    InvokeValueChangedEvent(new ValueEvent { Value = _value });
                }
            }
        }

        /// <summary>
        /// Setting Min or Max alone does not swap reversed bounds, but clamps the value into them.
        /// SetValues does both.
        /// </summary>
        public decimal Min
        {
            get { return _min; }
            set
            {
                _min = value;
                Reset();
            }
        }

        public decimal Max
        {
            get { return _max; }
            set
            {
                _max = value;
                Reset();
            }
        }

        /// <summary>
        /// Changing the cap rebuilds the scale at once through Reset.
        /// </summary>
        public int TrackBarTicks
        {
            get { return _trackBarTicks; }
            set
            {
                _trackBarTicks = value;
                Reset();
            }
        }

        public string Title
        {
            get { return labelTitle.Text; }
            set { labelTitle.Text = value; }
        }

        private bool _isZoomed = false;

        [System.ComponentModel.Description("Show or hide text value of graduations")]
        [System.ComponentModel.Category("RapidColorTrackBar")]
        public bool ShowDivisionsText
        {
            get { return _theTrackBar.ShowDivisionsText; }
            set { _theTrackBar.ShowDivisionsText = value; }
        }

        public bool OnlyOnMouseUp
        {
            get => _onlyOnMouseUp;
            set => _onlyOnMouseUp = value;
        }

        /// <summary>
        /// Only the next Reset reads this flag, so setting it alone leaves the current step and
        /// decimal places unchanged.
        /// </summary>
        public bool IntergerOnly
        {
            get => _intergerOnly;
            set => _intergerOnly = value;
        }

        public RapidDecimalTrackBar()
        {
            InitializeComponent();
            this.Init();
        }

        private void Init()
        {
            // Track bar is built here rather than in InitializeComponent and placed in the top row
            // across all three columns.
            _theTrackBar = new RapidColorTrackBar
            {
                Dock = DockStyle.Fill,
                TickColor = DefaultForeColor,
                ShowDivisionsText = false,
                ThumbRoundRectSize = new System.Drawing.Size(4, 4),
                ThumbSize = new System.Drawing.Size(4, 16)
            };
            this.tableLayoutPanel1.Controls.Add(_theTrackBar, 0, 0);
            this.tableLayoutPanel1.SetColumnSpan(_theTrackBar, 3);

            _theTrackBar.ButtonReleased                 += TheTrackBarOnButtonReleased;
            _theTrackBar.Scroll                         += TrackBarWinScroll;
            numericUpDownValue.ValueChanged             += NumericUpDownValueValueChanged;

            this.Reset();

            ToolStripMenuItem menuItem1 = new ToolStripMenuItem("Zoomed")
            {
                Checked      = _isZoomed,
                CheckOnClick = true
            };
            // The flag is flipped on each state change instead of reading Checked. It stays in
            // step because both start false.
            menuItem1.CheckStateChanged += MenuItem1_CheckStateChanged;
            ToolStripMenuItem  menuItem2 = new ToolStripMenuItem("Change Min", null, ChangeMin);
            ToolStripMenuItem  menuItem3 = new ToolStripMenuItem("Change Max", null, ChangeMax);
            ContextMenuStrip cm = new ContextMenuStrip();
            cm.Items.Add(menuItem1);
            cm.Items.Add(menuItem2);
            cm.Items.Add(menuItem3);
            this.ContextMenuStrip = cm;
        }

        private void ChangeMin(object sender, EventArgs e)
        {
            decimal newMin = _min;
            if (DecimalInputDialog.InputBox("Set new minimum value", "Min value:",  ref newMin) == DialogResult.OK)
            {
                // SetValues orders the bounds and clamps the current value into them.
                SetValues(newMin, _max, _value);
            }
        }

        private void ChangeMax(object sender, EventArgs e)
        {
            decimal newMax = _max;
            if (DecimalInputDialog.InputBox("Set new maximum value", "Max value:",  ref newMax) == DialogResult.OK)
            {
                SetValues(_min, newMax, _value);
            }
        }

        private void MenuItem1_CheckStateChanged(object sender, EventArgs e)
        {
            _isZoomed = !_isZoomed;
            ToggleZoomedView();
        }

        private void ToggleZoomedView()
        {
            if(_isZoomed)
            {
                decimal range = _max - _min;
                _minOrig = _min;
                _maxOrig = _max;
                // Zooming narrows the bounds to 10% of the range on each side of the value without
                // passing the old bounds. With 0..100 and value 60 this gives 50..70; with value 5
                // it gives 0..15.
                _min = (_value - (range * 0.1m)).Clamp(_min, _value);
                _max = (_value + (range * 0.1m)).Clamp(_value, _max);
                SetValues(_min, _max, _value);
            }
            else
            {
                // Restores the saved bounds and clamps the value, which may have moved while
                // zoomed, into them.
                SetValues(_minOrig, _maxOrig, _value);
            }
        }

        private void SetTrackBarValue()
        {
            // Scroll is detached so that setting the position from code does not feed back into
            // TrackBarWinScroll.
            _theTrackBar.Scroll -= TrackBarWinScroll;
            _theTrackBar.Value = ValueToTrackBar(_value);
            _theTrackBar.Scroll += TrackBarWinScroll;
        }

        private void SetNumericUpDownValue()
        {
            // NumericUpDown raises ValueChanged when Value changes from code. Detaching keeps
            // NumericUpDownValueValueChanged from running again and raising a second event.
            numericUpDownValue.ValueChanged -= NumericUpDownValueValueChanged;
            numericUpDownValue.Value        = _value;
            numericUpDownValue.ValueChanged += NumericUpDownValueValueChanged;
        }

        private decimal TrackBarToValue(int aValue)
        {
            // With scale 0.1, position 605 gives 60.5. The clamp keeps values derived from the end
            // positions inside the bounds.
            return ((decimal)aValue * _trackBarScale).Clamp(_min, _max);
        }

        private int ValueToTrackBar(decimal aValue)
        {
            // The int cast truncates toward zero: 60.57 at scale 0.1 gives 605.7, so position 605.
            int ret = (int)(aValue / _trackBarScale);
            ret = ret.Clamp(_theTrackBar.Minimum, _theTrackBar.Maximum);
            return ret;
        }

        public void SetValues(decimal aMin, decimal aMax, decimal aValue)
        {
            //Check for valid input
            if (aMin == aMax) aMax += 0.0001m;
            decimal lower = Math.Min(aMin, aMax);
            aMax        = Math.Max(aMin, aMax);
            aMin        = lower;
            aValue = Math.Max(aMin, Math.Min(aMax, aValue));
 
            _min = aMin;
            _max = aMax;
            _value = aValue;
            Reset();
        }

        private void Reset()
        {
            decimal maxMinusMin = _max - _min;
            // The step shrinks with the range, so a range of 0.5 takes step 0.001 and three
            // decimal places, giving 500 ticks.
            if (_intergerOnly)
            {
                _valueSteps = 1;
                numericUpDownValue.DecimalPlaces = 0;
            }
            else if (maxMinusMin <= 0.1m)
            {
                _valueSteps = 0.0001m;
                numericUpDownValue.DecimalPlaces = 4;
            }
            else if(maxMinusMin <= 1)
            {
                _valueSteps = 0.001m;
                numericUpDownValue.DecimalPlaces = 3;
            }
            else if (maxMinusMin <= 10)
            {
                _valueSteps = 0.01m;
                numericUpDownValue.DecimalPlaces = 2;
            }
            else if (maxMinusMin <= 100)
            {
                _valueSteps = 0.1m;
                numericUpDownValue.DecimalPlaces = 1;
            }
            else
            {
                _valueSteps = 1;
                numericUpDownValue.DecimalPlaces = 0;
            }

            // Ticks follow range over step, capped at TrackBarTicks and at least 1. Range 50 gives
            // step 0.1 and 500 ticks, so scale is 0.1; range 1,000,000 gives step 1 with ticks
            // capped at 100000, so scale is 10. Equal bounds take a scale of 1.
            int trackBarTicks = (int) (maxMinusMin / _valueSteps);
            int clampedTrackBarTicks = trackBarTicks.Clamp(1, _trackBarTicks);
            _trackBarScale = maxMinusMin == 0 ? 1 : (maxMinusMin / clampedTrackBarTicks);
            // Track bar bounds and position are the decimal ones divided by the scale and
            // truncated.
            _theTrackBar.SetValues((int)(_min / _trackBarScale), (int)(_max / _trackBarScale), (int)(_value / _trackBarScale));

            // These changes count track positions, not value units. At scale 0.1 a small change
            // moves the value 0.1 and a large one 0.5.
            _theTrackBar.LargeChange    = _changeLarge;
            _theTrackBar.SmallChange    = _changeSmall;
            // The number box bounds must be set before its value below, because NumericUpDown
            // throws when Value falls outside Minimum..Maximum. The handler is detached, so that
            // a box clamped to a new bound does not take that as the value; it is clamped here.
            _value = _value.Clamp(_min, _max);
            numericUpDownValue.ValueChanged -= NumericUpDownValueValueChanged;
            numericUpDownValue.Minimum  = _min;
            numericUpDownValue.Maximum  = _max;
            numericUpDownValue.ValueChanged += NumericUpDownValueValueChanged;
            // Tick spacing is the number of track positions per value unit, for example 10 at
            // scale 0.1.
            _theTrackBar.TickDivide     = 1f / (float)_trackBarScale;
            
            SetNumericUpDownValue();
            SetTrackBarValue();
        }

        private void NumericUpDownValueValueChanged(object sender, EventArgs e)
        {
            // The box value is clamped and written back so that the box, the track bar and _value
            // agree.
            _value = numericUpDownValue.Value.Clamp(_min, _max);
            SetNumericUpDownValue();
            SetTrackBarValue();
            // Edits in the number box always raise the event, whatever OnlyOnMouseUp says.
            InvokeValueChangedEvent(new ValueEvent{Value = _value});
        }

        private void TheTrackBarOnButtonReleased(object sender, EventArgs e)
        {
            // With OnlyOnMouseUp set, the release is the single point that reports a drag;
            // otherwise the scroll handler reports each step.
            _value = TrackBarToValue(_theTrackBar.Value);
            SetNumericUpDownValue();
            RapidMessenger.Debug($"TrackBar Button released {_value}");
            if (_onlyOnMouseUp)
                InvokeValueChangedEvent(new ValueEvent { Value = _value });
        }

        private void TrackBarWinScroll(object sender, EventArgs e)
        {
            // Scrolling updates only the box. The track position already reflects the new value.
            _value = TrackBarToValue(_theTrackBar.Value);
            SetNumericUpDownValue();
            if (!_onlyOnMouseUp)
                InvokeValueChangedEvent(new ValueEvent{Value = _value});
        }

        public event ValueChangedEventHandler ValueChangedEvents
        {
            add
            {
                lock (_eventLock)
                {
                    // Removing first means a handler added twice is still called once per change.
                    // The lock serialises adds and removes.
                    _valueChangedEvents -= value;
                    _valueChangedEvents += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _valueChangedEvents -= value;
                }
            }
        }

        private void InvokeValueChangedEvent(ValueEvent args)
        {
            // Handlers run on the caller's thread with this control as sender.
            _valueChangedEvents?.Invoke(this, args);
        }


        private System.ComponentModel.IContainer components = null;


        protected override void Dispose(bool disposing)
        {
            // Clean up any resources being used.
            if (disposing && (components != null))
            {
                // The track bar, number box and table are child controls, and base.Dispose
                // disposes those.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// Designer support - do not modify
        private void InitializeComponent()
        {
            this.numericUpDownValue = new System.Windows.Forms.NumericUpDown();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownValue)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // numericUpDownValue
            // 
            this.numericUpDownValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numericUpDownValue.Location = new System.Drawing.Point(319, 53);
            this.numericUpDownValue.Name = "numericUpDownValue";
            this.numericUpDownValue.Size = new System.Drawing.Size(153, 20);
            this.numericUpDownValue.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.Controls.Add(this.numericUpDownValue, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelTitle, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(475, 80);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTitle.Location = new System.Drawing.Point(161, 50);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(152, 30);
            this.labelTitle.TabIndex = 2;
            this.labelTitle.Text = "Title";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // RapidRangeTrackBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "RapidRangeTrackBar";
            this.Size = new System.Drawing.Size(475, 80);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownValue)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
