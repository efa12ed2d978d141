/*
 * Hosts a range track bar over 0..4095 and an AutoScale check box that drive an image control's
 * value scale. Range changes are sent as floats to SetImageFScale, followed by a repaint. While
 * the image control scales automatically, the bar is disabled.
 */
using CodeToast;

namespace RapidGui.Controls
{
	using System;
	using System.Windows.Forms;

	public class UserControlDisplayProperties : UserControl
	{
		private RapidRangeTrackBar _theRangeTrackBarRaw;
		private RapidControlImage _imageControl;
		private TableLayoutPanel tableLayoutPanel1;
		private CheckBox checkBoxAutoScale;
		private System.ComponentModel.IContainer components = null;

		public UserControlDisplayProperties()
		{
			InitializeComponent();
			Init();
		}

		private void Init()
		{
			_theRangeTrackBarRaw = new RapidRangeTrackBar()
			{
				Dock = DockStyle.Fill,
				Title = "Value",
			};
			// Starts with the whole 0..4095 range selected and a step of 1, because the span
			// exceeds 100.
			_theRangeTrackBarRaw.SetValues(0, 4095, 0, 4095);
			_theRangeTrackBarRaw.ValueChangedEvents += TheRangeTrackBarRawValueChangedEvents;
			tableLayoutPanel1.Controls.Add(_theRangeTrackBarRaw, 0, 1);
			tableLayoutPanel1.SetColumnSpan(_theRangeTrackBarRaw, 2);
		}

		public void SetImageControl(RapidControlImage anImageControl)
		{
			_imageControl = anImageControl;
			// Checked is set and UpdateAutoScale is also called directly, because assigning an
			// unchanged Checked value does not raise CheckedChanged.
			if (_imageControl != null) Async.UI(() =>
			{
				checkBoxAutoScale.Checked = _imageControl.AutoValueScale;
				UpdateAutoScale();
			}, this, false);
		}

		private void TheRangeTrackBarRawValueChangedEvents(object sender, ValueRangeEvent args)
		{
			// Range changes that arrive before SetImageControl has been given a control are
			// dropped.
			_imageControl?.SetImageFScale((float)args.ValueLower, (float)args.ValueUpper);
			_imageControl?.Invalidate();
		}

		private void checkBoxAutoScale_CheckedChanged(object sender, EventArgs e)
		{
			if (_imageControl != null)
			{
				_imageControl.AutoValueScale = checkBoxAutoScale.Checked;
				UpdateAutoScale();
			}
		}

		private void UpdateAutoScale()
		{
			// Requires a non-null _imageControl; both callers check this before calling. Turning
			// auto-scale off pushes the bar's current range to the image control.
			if (_imageControl.AutoValueScale)
			{
				_theRangeTrackBarRaw.Enabled = false;
			}
			else
			{
				_theRangeTrackBarRaw.Enabled = true;
				_imageControl?.SetImageFScale((float)_theRangeTrackBarRaw.ValueLower, (float)_theRangeTrackBarRaw.ValueUpper);
			}

			_imageControl?.Invalidate();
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
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.checkBoxAutoScale = new System.Windows.Forms.CheckBox();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Controls.Add(this.checkBoxAutoScale, 0, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 5;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 210F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(322, 259);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// checkBoxAutoScale
			// 
			this.checkBoxAutoScale.AutoSize = true;
			this.checkBoxAutoScale.Dock = System.Windows.Forms.DockStyle.Fill;
			this.checkBoxAutoScale.Location = new System.Drawing.Point(3, 3);
			this.checkBoxAutoScale.Name = "checkBoxAutoScale";
			this.checkBoxAutoScale.Size = new System.Drawing.Size(155, 24);
			this.checkBoxAutoScale.TabIndex = 0;
			this.checkBoxAutoScale.Text = "AutoScale";
			this.checkBoxAutoScale.UseVisualStyleBackColor = true;
			this.checkBoxAutoScale.CheckedChanged += new System.EventHandler(this.checkBoxAutoScale_CheckedChanged);
			// 
			// UserControlDisplayProperties
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "UserControlDisplayProperties";
			this.Size = new System.Drawing.Size(322, 259);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
