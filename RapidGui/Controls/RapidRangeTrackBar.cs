/*
 * Provides a two-thumb range selector that keeps a lower and an upper decimal value in step across
 * a custom range track bar and two NumericUpDown boxes. The track bar works in whole ticks, so
 * Reset derives a scale from the Min..Max span, and each conversion divides or multiplies by that
 * scale. Box edits, bar scrolls and changed ValueLower/ValueUpper assignments update the shared
 * fields, write them to the other widgets with their handlers detached, and raise
 * ValueChangedEvents. SetValues and the Min, Max and TrackBarTicks setters go through Reset
 * without raising the event. A context menu zooms the limits to the selected range or asks for new
 * limits.
 */
using CodeToast;
using EvlaLin;
using RapidGui.Dialogs;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RapidGui.Controls
{
	public class RapidRangeTrackBar : UserControl
	{
		private decimal _valueUpper = 60M;
		private decimal _valueLower = 30M;
		private decimal _min = 0.0M;
		private decimal _max = 100M;
		/// <summary>
		/// Limits saved on zooming in and restored on zooming out.
		/// </summary>
		private decimal _minOrig = 0.0M;
		private decimal _maxOrig = 100M;
		/// <summary>
		/// Value units per track-bar tick, set by Reset; a 0..100 span gives 0.1.
		/// </summary>
		private decimal _trackBarScale = 1.0M;
		/// <summary>
		/// Upper bound on the tick count that Reset allows for the whole span.
		/// </summary>
		private int _trackBarTicks = 100000;
		/// <summary>
		/// Value resolution chosen by Reset from the span, matching the boxes' decimal places.
		/// </summary>
		private decimal _valueSteps = 1M;
		private int _changeSmall = 1;
		private int _changeLarge = 5;
		private RapidColorRangeTrackBar _theTrackBar;
		private string _valueFormatter = "D";
		private readonly object _eventLock = new object();
		/// <summary>
		/// Backing delegate for ValueChangedEvents; add and remove change it only under _eventLock.
		/// </summary>
		private ValueChangedEventHandler _valueChangedEvents;
		private bool _isZoomed = false;
		private NumericUpDown numericUpDownValueUpper;
		private TableLayoutPanel tableLayoutPanel1;
		private Label labelTitle;
		private NumericUpDown numericUpDownValueLower;
		private System.ComponentModel.IContainer components = null;

		public RapidRangeTrackBar()
		{
			InitializeComponent();
			Init();
		}

		public decimal ValueLower
		{
			get => _valueLower;
			// Stores the value without clamping and raises the event only when it differs, so
			// assigning the current value does nothing.
			set
			{
				if (value != _valueLower)
				{
					_valueLower = value;
					SetNumericUpDownValue();
					SetTrackBarValue();
					InvokeValueChangedEvent(new ValueRangeEvent() { ValueLower = _valueLower, ValueUpper = _valueUpper });
				}
			}
		}

		public decimal ValueUpper
		{
			get => _valueUpper;
			set
			{
				if (value != _valueUpper)
				{
					_valueUpper = value;
					SetNumericUpDownValue();
					SetTrackBarValue();
					InvokeValueChangedEvent(new ValueRangeEvent() { ValueLower = _valueLower, ValueUpper = _valueUpper });
				}
			}
		}

		public decimal Min
		{
			get => _min;
			// Reset rebuilds the scale, the box limits and the positions, and it clamps the
			// current values into the new limits.
			set
			{
				_min = value;
				Reset();
			}
		}

		public decimal Max
		{
			get => _max;
			set
			{
				_max = value;
				Reset();
			}
		}

		public int TrackBarTicks
		{
			get => _trackBarTicks;
			set
			{
				_trackBarTicks = value;
				Reset();
			}
		}

		public string Title
		{
			get => labelTitle.Text;
			set => labelTitle.Text = value;
		}

		private void Init()
		{
			// set up the track bar
			_theTrackBar = new RapidColorRangeTrackBar()
			{
				Dock = DockStyle.Fill,
				TickColor = DefaultForeColor,
				ShowDivisionsText = false,
				ThumbRoundRectSize = new Size(4, 4),
				ThumbSize = new Size(4, 16),
			};
			// Row 0, spanning all three columns, above the lower box, the title and the upper box
			// in row 1.
			tableLayoutPanel1.Controls.Add(_theTrackBar, 0, 0);
			tableLayoutPanel1.SetColumnSpan(_theTrackBar, 3);
			_theTrackBar.Scroll += TrackBarWinScroll;

			numericUpDownValueUpper.ValueChanged += NumericUpDownValueUpper_ValueChanged;
			numericUpDownValueLower.ValueChanged += NumericUpDownValueLower_ValueChanged;

			// Reset writes to _theTrackBar, so the bar must be created before this call.
			Reset();

			var menuItem1 = new ToolStripMenuItem("Zoomed")
			{
				Checked = _isZoomed,
				CheckOnClick = true,
			};
			menuItem1.CheckStateChanged += MenuItem1_CheckStateChanged;
			var menuItem2 = new ToolStripMenuItem("Change Min", null, ChangeMin);
			var menuItem3 = new ToolStripMenuItem("Change Max", null, ChangeMax);
			var contextMenu = new ContextMenuStrip();
			contextMenu.Items.Add(menuItem1);
			contextMenu.Items.Add(menuItem2);
			contextMenu.Items.Add(menuItem3);
			ContextMenuStrip = contextMenu;
		}

		private void ChangeMin(object sender, EventArgs e)
		{
			var val = _min;
			// Only an OK result applies the entered value; SetValues puts the limits back in order
			// if the new minimum is above the maximum.
			if (Dialogs.DecimalInputDialog.InputBox("Set new minimum value", "Min value:", ref val) == DialogResult.OK)
			{
				SetValues(val, _max, _valueLower, _valueUpper);
			}
		}

		private void ChangeMax(object sender, EventArgs e)
		{
			var val = _max;
			if (Dialogs.DecimalInputDialog.InputBox("Set new maximum value", "Max value:", ref val) == DialogResult.OK)
			{
				SetValues(_min, val, _valueLower, _valueUpper);
			}
		}

		private void MenuItem1_CheckStateChanged(object sender, EventArgs e)
		{
			// Each check change flips the flag, so the flag follows the menu item's check mark.
			_isZoomed = !_isZoomed;
			ToggleZoomedView();
		}

		private void ToggleZoomedView()
		{
			if (_isZoomed)
			{
				// Pads the selection by 5% of its width on each side, kept within the old limits;
				// for example, 30..60 on 0..100 gives limits of 28.5..61.5.
				var range = _valueUpper - _valueLower;
				_minOrig = _min;
				_maxOrig = _max;
				_min = (_valueLower - range * 0.05M).Clamp(_min, _valueLower);
				_max = (_valueUpper + range * 0.05M).Clamp(_valueUpper, _max);
				SetValues(_min, _max, _valueLower, _valueUpper);
			}
			else
			{
				SetValues(_minOrig, _maxOrig, _valueLower, _valueUpper);
			}
		}

		private void SetTrackBarValue()
		{
			// Detached so that any Scroll raised while the positions are written does not reach
			// TrackBarWinScroll.
			_theTrackBar.Scroll -= TrackBarWinScroll;
			_theTrackBar.ValueUpper = ValueToTrackBar(_valueUpper);
			_theTrackBar.ValueLower = ValueToTrackBar(_valueLower);
			_theTrackBar.Scroll += TrackBarWinScroll;
		}

		private void SetNumericUpDownValue()
		{
			// Detached so that writing the boxes does not re-enter the ValueChanged handlers,
			// which would call this method again and raise the event.
			numericUpDownValueUpper.ValueChanged -= NumericUpDownValueUpper_ValueChanged;
			numericUpDownValueUpper.Value = _valueUpper;
			numericUpDownValueUpper.ValueChanged += NumericUpDownValueUpper_ValueChanged;

			numericUpDownValueLower.ValueChanged -= NumericUpDownValueLower_ValueChanged;
			numericUpDownValueLower.Value = _valueLower;
			numericUpDownValueLower.ValueChanged += NumericUpDownValueLower_ValueChanged;
		}

		private decimal TrackBarToValue(int aValue)
		{
			// Ticks are absolute (value / scale), so no offset is added; at scale 0.1, tick 300
			// gives 30.
			return (aValue * _trackBarScale).Clamp(_min, _max);
		}

		private int ValueToTrackBar(decimal aValue)
		{
			// The cast truncates toward zero, so at scale 0.1 a value of 30.07 maps to tick 300.
			var val = (int)(aValue / _trackBarScale);
			val = val.Clamp(_theTrackBar.Minimum, _theTrackBar.Maximum);
			return val;
		}

		public void SetValues(decimal aMin, decimal aMax, decimal aValueLower, decimal aValueUpper)
		{
			// Equal limits are widened to one tick, so the bar keeps a width. Example: 5..5
			// becomes 5..5.0001, which is one tick of 0.0001.
			if (aMin == aMax) aMax += 0.0001M;
			// Reversed limits are swapped, so 10..0 becomes 0..10; the values are then clamped
			// into those limits.
			var lower = Math.Min(aMin, aMax);
			aMax = Math.Max(aMin, aMax);
			aMin = lower;
			aValueLower = aValueLower.Clamp(aMin, aMax);
			aValueUpper = aValueUpper.Clamp(aMin, aMax);
			_min = aMin;
			_max = aMax;
			_valueLower = aValueLower;
			_valueUpper = aValueUpper;
			Reset();
		}

		private void Reset()
		{
			// The resolution steps down by a factor of ten per tier: a span up to 0.1 uses 4
			// decimals, up to 1 uses 3, up to 10 uses 2, up to 100 uses 1, and anything larger
			// uses whole numbers.
			var diff = _max - _min;
			if (diff <= 0.1M)
			{
				_valueSteps = 0.0001M;
				numericUpDownValueUpper.DecimalPlaces = 4;
				numericUpDownValueLower.DecimalPlaces = 4;
			}
			else if (diff <= 1M)
			{
				_valueSteps = 0.001M;
				numericUpDownValueUpper.DecimalPlaces = 3;
				numericUpDownValueLower.DecimalPlaces = 3;
			}
			else if (diff <= 10M)
			{
				_valueSteps = 0.01M;
				numericUpDownValueUpper.DecimalPlaces = 2;
				numericUpDownValueLower.DecimalPlaces = 2;
			}
			else if (diff <= 100M)
			{
				_valueSteps = 0.1M;
				numericUpDownValueUpper.DecimalPlaces = 1;
				numericUpDownValueLower.DecimalPlaces = 1;
			}
			else
			{
				_valueSteps = 1M;
				numericUpDownValueUpper.DecimalPlaces = 0;
				numericUpDownValueLower.DecimalPlaces = 0;
			}

			// For example, 0..100 gives a step of 0.1 and 1000 ticks, which lies within
			// 1.._trackBarTicks, so the scale is 0.1 and the bar runs 0..1000 with thumbs at 300
			// and 600.
			var tickCount = (int)(diff / _valueSteps);
			var clampedTrackBarTicks = tickCount.Clamp(1, _trackBarTicks);

			// Equal limits, set through Min or Max, take a scale of 1 rather than 0.
			_trackBarScale = diff == 0 ? 1 : diff / clampedTrackBarTicks;
			_theTrackBar.SetValues((int)(_min / _trackBarScale), (int)(_max / _trackBarScale), (int)(_valueLower / _trackBarScale), (int)(_valueUpper / _trackBarScale));
			_theTrackBar.LargeChange = _changeLarge;
			_theTrackBar.SmallChange = _changeSmall;

			// The box limits must be set before SetNumericUpDownValue, because NumericUpDown
			// throws when Value is outside Minimum..Maximum. The handlers are detached, so that a
			// box clamped to a new limit does not write the values back in between; the values
			// are clamped here.
			_valueLower = _valueLower.Clamp(_min, _max);
			_valueUpper = _valueUpper.Clamp(_min, _max);
			numericUpDownValueLower.ValueChanged -= NumericUpDownValueLower_ValueChanged;
			numericUpDownValueUpper.ValueChanged -= NumericUpDownValueUpper_ValueChanged;
			numericUpDownValueLower.Minimum = _min;
			numericUpDownValueLower.Maximum = _max;

			numericUpDownValueUpper.Minimum = _min;
			numericUpDownValueUpper.Maximum = _max;
			numericUpDownValueLower.ValueChanged += NumericUpDownValueLower_ValueChanged;
			numericUpDownValueUpper.ValueChanged += NumericUpDownValueUpper_ValueChanged;

			// Ticks per value unit; this is 10 at scale 0.1.
			_theTrackBar.TickDivide = 1.0f / (float)_trackBarScale;

			SetNumericUpDownValue();
			SetTrackBarValue();
		}

		private void NumericUpDownValueLower_ValueChanged(object sender, EventArgs e)
		{
			// The lower value is held between _min and the upper value, so typing 70 while upper
			// is 60 snaps the box back to 60.
			_valueLower = numericUpDownValueLower.Value.Clamp(_min, _valueUpper);
			SetNumericUpDownValue();
			SetTrackBarValue();
			InvokeValueChangedEvent(new ValueRangeEvent() { ValueLower = _valueLower, ValueUpper = _valueUpper });
		}

		private void NumericUpDownValueUpper_ValueChanged(object sender, EventArgs e)
		{
			// The upper value is held between the lower value and _max, the mirror of the lower
			// box.
			_valueUpper = numericUpDownValueUpper.Value.Clamp(_valueLower, _max);
			SetNumericUpDownValue();
			SetTrackBarValue();
			InvokeValueChangedEvent(new ValueRangeEvent() { ValueLower = _valueLower, ValueUpper = _valueUpper });
		}

		private void TrackBarWinScroll(object sender, EventArgs e)
		{
			// The bar is the source here, so only the boxes are refreshed.
			_valueLower = TrackBarToValue(_theTrackBar.ValueLower);
			_valueUpper = TrackBarToValue(_theTrackBar.ValueUpper);
			SetNumericUpDownValue();
			InvokeValueChangedEvent(new ValueRangeEvent() { ValueLower = _valueLower, ValueUpper = _valueUpper });
		}

		public delegate void ValueChangedEventHandler(object sender, ValueRangeEvent args);

		public event ValueChangedEventHandler ValueChangedEvents
		{
			add
			{
				// Removing before adding means that subscribing the same handler twice still
				// leaves one subscription.
				lock (_eventLock)
				{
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

		private void InvokeValueChangedEvent(ValueRangeEvent args)
		{
			// The delegate is null when nothing is subscribed, so the call is skipped.
			_valueChangedEvents?.Invoke(this, args);
		}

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
			this.numericUpDownValueUpper = new System.Windows.Forms.NumericUpDown();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.labelTitle = new System.Windows.Forms.Label();
			this.numericUpDownValueLower = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownValueUpper)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownValueLower)).BeginInit();
			this.SuspendLayout();
			// 
			// numericUpDownValueUpper
			// 
			this.numericUpDownValueUpper.Dock = System.Windows.Forms.DockStyle.Fill;
			this.numericUpDownValueUpper.Location = new System.Drawing.Point(319, 53);
			this.numericUpDownValueUpper.Name = "numericUpDownValueUpper";
			this.numericUpDownValueUpper.Size = new System.Drawing.Size(153, 20);
			this.numericUpDownValueUpper.TabIndex = 0;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
			this.tableLayoutPanel1.Controls.Add(this.numericUpDownValueUpper, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.labelTitle, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.numericUpDownValueLower, 0, 1);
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
			// numericUpDownValueLower
			// 
			this.numericUpDownValueLower.Dock = System.Windows.Forms.DockStyle.Fill;
			this.numericUpDownValueLower.Location = new System.Drawing.Point(3, 53);
			this.numericUpDownValueLower.Name = "numericUpDownValueLower";
			this.numericUpDownValueLower.Size = new System.Drawing.Size(152, 20);
			this.numericUpDownValueLower.TabIndex = 3;
			// 
			// RapidRangeTrackBar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "RapidRangeTrackBar";
			this.Size = new System.Drawing.Size(475, 80);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownValueUpper)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownValueLower)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
