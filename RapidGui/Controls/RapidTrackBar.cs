/*
 * Keeps one decimal value in step across a track bar, a numeric box and the Value property, and
 * raises ValueChangedEvents whenever it changes from any of them. Reset derives the tick scale
 * from Min, Max and TrackBarTicks, sets the limits of both controls, then writes the value to the
 * box and the thumb. The Min, Max and TrackBarTicks setters each call Reset. Each control's
 * handler is detached while code writes to that control, so one change gives one event.
 */
using EvlaLin;
using System;
using System.Drawing;
using System.Windows.Forms;
using RapidGui.Controls;

namespace RapidGui.Controls
{
	/// <summary>
	/// User control pairing a single-value track bar with one numeric box. The decimal value maps
	/// to integer ticks of trackBarScale units.
	/// </summary>
	public class RapidTrackBar : UserControl
	{
		/// <summary>
		/// The current value in value units; the box shows it as is, and the thumb shows it divided
		/// by trackBarScale.
		/// </summary>
		private decimal value;
		private decimal min;
		private decimal max = 100M;
		private decimal trackBarScale = 1.0M;
		private int trackBarTicks = 200;
		/// <summary>
		/// Held as ITrackBar, so the tick divider can only be set through a type check in Reset.
		/// </summary>
		private ITrackBar theTrackBar;
		private readonly object eventLock = new object();
		private ValueChangedEventHandler valueChangedEvents;
		private NumericUpDown numericUpDownValue;
		private TableLayoutPanel tableLayoutPanel1;
		private Label labelTitle;
		private System.ComponentModel.IContainer components = null;

		public RapidTrackBar()
		{
			InitializeComponent();
			Init();
		}

		public decimal Value
		{
			get => value;
			set
			{
				// Assigning the current value raises no event. A new value must lie within
				// Min..Max, because it reaches the box unclamped.
				if (value != this.value)
				{
					this.value = value;
					SetNumericUpDownValue();
					SetTrackBarValue();
					// This sends the new value, the same one now held in the field.
					InvokeValueChangedEvent(new ValueEvent() { Value = value });
				}
			}
		}

		public decimal Min
		{
			get => min;
			set
			{
				// Min is stored without a check against Max or Value; Reset then rebuilds the
				// scale and both controls' limits.
				min = value;
				Reset();
			}
		}

		public decimal Max
		{
			get => max;
			set
			{
				max = value;
				Reset();
			}
		}

		public int TrackBarTicks
		{
			get => trackBarTicks;
			set
			{
				trackBarTicks = value;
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
			var twn = new RapidColorTrackBar()
			{
				Dock = DockStyle.Fill,
				TickColor = DefaultForeColor,
				ShowDivisionsText = false,
				ThumbRoundRectSize = new Size(4, 4),
				ThumbSize = new Size(4, 16),
			};
			tableLayoutPanel1.Controls.Add(twn, 0, 0);
			tableLayoutPanel1.SetColumnSpan(twn, 3);
			theTrackBar = twn;

			theTrackBar.Scroll += TrackBarWinScroll;

			numericUpDownValue.ValueChanged += NumericUpDownValue_ValueChanged;

			Reset();
		}

		private void SetTrackBarValue()
		{
			// Detached so that moving the thumb from code does not re-enter TrackBarWinScroll.
			theTrackBar.Scroll -= TrackBarWinScroll;
			theTrackBar.Value = ValueToTrackBar(value);
			theTrackBar.Scroll += TrackBarWinScroll;
		}

		private void SetNumericUpDownValue()
		{
			numericUpDownValue.ValueChanged -= NumericUpDownValue_ValueChanged;
			numericUpDownValue.Value = value;
			numericUpDownValue.ValueChanged += NumericUpDownValue_ValueChanged;
		}

		/// <summary>
		/// Ticks turn back into values by multiplying by the scale. Example: tick 57 at scale 0.5
		/// gives 28.5, then clamped to min..max.
		/// </summary>
		private decimal TrackBarToValue(int aValue)
		{
			return (aValue * trackBarScale).Clamp(min, max);
		}

		private int ValueToTrackBar(decimal aValue)
		{
			// The cast truncates, so a value between ticks goes to the lower tick on the positive
			// side. Example: 28.7 at scale 0.5 is tick 57.
			var val = (int)(aValue / trackBarScale);
			val = val.Clamp(theTrackBar.Minimum, theTrackBar.Maximum);
			return val;
		}

		private void Reset()
		{
			var range = max - min;
			// TrackBarTicks must be non-zero, or this decimal division throws; equal Min and Max
			// take a scale of 1. Example: the default 0..100 over 200 ticks gives 0.5 per tick and
			// ticks 0..200.
			trackBarScale = range == 0 ? 1 : range / trackBarTicks;
			// Tick positions are absolute, so a min of 10 at scale 0.5 gives a track bar minimum
			// of 20, not 0.
			theTrackBar.Minimum = (int)(min / trackBarScale);
			theTrackBar.Maximum = (int)(max / trackBarScale);
			theTrackBar.TickFrequency = 5;
			theTrackBar.LargeChange = 5;
			theTrackBar.SmallChange = 1;

			// This is set before SetNumericUpDownValue, because a Value outside Minimum..Maximum
			// throws.
			numericUpDownValue.Minimum = min;
			numericUpDownValue.Maximum = max;

			// TickDivide is only on RapidColorTrackBar, not on ITrackBar.
			if (theTrackBar is RapidColorTrackBar twn)
			{
				twn.TickDivide = 1.0f / (float)trackBarScale;
			}
			SetNumericUpDownValue();
			SetTrackBarValue();
		}

		private void NumericUpDownValue_ValueChanged(object sender, EventArgs e)
		{
			// With only one value there is no other bound to respect, so the box is not rewritten.
			value = numericUpDownValue.Value.Clamp(min, max);
			SetTrackBarValue();
			InvokeValueChangedEvent(new ValueEvent() { Value = value });
		}

		private void TrackBarWinScroll(object sender, EventArgs e)
		{
			// The thumb is the source here, so only the box is rewritten, and the value is always
			// a whole number of ticks.
			value = TrackBarToValue(theTrackBar.Value);
			SetNumericUpDownValue();
			InvokeValueChangedEvent(new ValueEvent() { Value = value });
		}

		public delegate void ValueChangedEventHandler(object sender, ValueEvent args);

		public event ValueChangedEventHandler ValueChangedEvents
		{
			add
			{
				lock (eventLock)
				{
					// Removing first keeps a handler from being subscribed twice.
					valueChangedEvents -= value;
					valueChangedEvents += value;
				}
			}
			remove
			{
				lock (eventLock)
				{
					valueChangedEvents -= value;
				}
			}
		}

		private void InvokeValueChangedEvent(ValueEvent args)
		{
			// Handlers run synchronously, after both controls already show the new value.
			valueChangedEvents?.Invoke(this, args);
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
			this.tableLayoutPanel1.Controls.Add(this.labelTitle, 0, 1);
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
			this.labelTitle.Location = new System.Drawing.Point(3, 50);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(152, 30);
			this.labelTitle.TabIndex = 2;
			this.labelTitle.Text = "Title";
			this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// RapidTrackBar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "RapidTrackBar";
			this.Size = new System.Drawing.Size(475, 80);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownValue)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
