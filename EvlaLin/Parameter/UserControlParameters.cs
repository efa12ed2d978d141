/*
 * Builds a WinForms panel that shows an IParametersOwner's parameters as a two-column table, with
 * a label on the left and a control matched to the parameter's Type on the right, tied to it by
 * data bindings. The public constructor runs the private one, which lays out the group box and
 * table and creates the tool tip, and then Init fills the table. Labels carry their parameter in
 * Tag so the hover handlers can show its ToStringNice text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EvlaLin.Parameter
{
	public class UserControlParameters : UserControl
	{
		private readonly IParametersOwner theParametersOwner;

		public UserControlParameters(IParametersOwner aParametersOwner) : this()
		{
			theParametersOwner = aParametersOwner;
			Init();
		}

		/// <summary>
		/// Created with components as its container, so Dispose releases it.
		/// </summary>
		private readonly ToolTip toolTipParameters;
		private GroupBox groupBoxParameters;
		private TableLayoutPanel tableLayoutPanel1;

		private System.ComponentModel.IContainer components = null;

		private UserControlParameters()
		{
			InitializeComponent();
			components = new System.ComponentModel.Container();

			toolTipParameters = new ToolTip(components)
				{
					AutoPopDelay = 2000,
					InitialDelay = 500,
					ReshowDelay = 500,

				};
		}

		/// <summary>
		/// Hides the base Name so setting it also retitles the group box; InitializeComponent sets
		/// base.Name directly, leaving the title as Parameters.
		/// </summary>
		public new string Name
		{
			get { return base.Name; }
			set
			{
				base.Name = value;
				groupBoxParameters.Text = base.Name;
			}
		}

		/// <summary>
		/// Replaces the row styles from InitializeComponent and adds one 30-pixel row per parameter
		/// with ShowControl set. RowCount starts at 1 and grows before each add, so RowCount - 2 is
		/// the new row: the first parameter lands in row 0 once RowCount is 2. A null owner leaves
		/// the table empty.
		/// </summary>
		private void Init()
		{
			tableLayoutPanel1.RowStyles.Clear();
			tableLayoutPanel1.ColumnCount = 2;
			tableLayoutPanel1.RowCount = 1;
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
			tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));

			if (theParametersOwner != null)
			{
				foreach (RapidParameter parameter in theParametersOwner.ParameterList.Parameters)
				{
					// An exception for one parameter is logged and the loop goes on to the next.
					try
					{
						if (parameter.ShowControl)
						{
							Label label = GetLabel(parameter);
							Control theControl = GetControl(parameter);
							tableLayoutPanel1.RowCount = tableLayoutPanel1.RowCount + 1;
							tableLayoutPanel1.RowStyles.Add(new RowStyle() { Height = 30, SizeType = SizeType.Absolute });
							tableLayoutPanel1.Controls.Add(label, 0, tableLayoutPanel1.RowCount - 2);
							tableLayoutPanel1.Controls.Add(theControl, 1, tableLayoutPanel1.RowCount - 2);
						}
					}
					catch (Exception ex)
					{
						RapidMessenger.Exception(String.Format("UserControlParameters.Init: {0}",parameter), ex);
					}

				}
			}
		}

		/// <summary>
		/// Picks a control by Type and binds it to the parameter's value and range properties,
		/// writing back as soon as the control's property changes. Types without a case, such as
		/// StringSet, get a Not implemented label.
		/// </summary>
		private Control GetControl(RapidParameter aParameter)
		{
			Control theControl = null;

			switch (aParameter.Type)
			{
				case RapidParameter.Types.Double:
					NumericUpDown numericUpDownDouble = new NumericUpDown()
						{
							DecimalPlaces = aParameter.DoubleDisplayDecimalPlaces,
							Enabled = aParameter.IsSettable
						};
					// Enabled bindings use DataSourceUpdateMode.Never, so the control follows the
					// parameter but never writes back to it.
					numericUpDownDouble.DataBindings.Add(new Binding("Enabled", aParameter, "IsSettable", false,
									DataSourceUpdateMode.OnPropertyChanged) { DataSourceUpdateMode = DataSourceUpdateMode.Never });
					if (aParameter.RangeDouble != null)
					{
						// Matches the RangeDouble getter, which reports a lower bound of 0 for
						// read-only parameters.
						if (aParameter.IsSettable == false)
							numericUpDownDouble.Minimum = 0.0M;
						else
							numericUpDownDouble.Minimum = (decimal)aParameter.RangeDouble.LowerBound;
						numericUpDownDouble.Maximum = (decimal)aParameter.RangeDouble.UpperBound;
					}
					numericUpDownDouble.DataBindings.Add(new Binding("Minimum", aParameter, "RangeDouble.LowerBound", false, DataSourceUpdateMode.OnPropertyChanged));
					numericUpDownDouble.DataBindings.Add(new Binding("Maximum", aParameter, "RangeDouble.UpperBound", false, DataSourceUpdateMode.OnPropertyChanged));
					numericUpDownDouble.DataBindings.Add(new Binding("Value", aParameter, "ValueDouble", false, DataSourceUpdateMode.OnPropertyChanged));
					theControl = numericUpDownDouble;
					break;
				case RapidParameter.Types.Int32:
					NumericUpDown numericUpDownInt32 = new NumericUpDown()
						{
							Enabled = aParameter.IsSettable
						};
					if (aParameter.RangeInt32 != null)
					{
						numericUpDownInt32.Minimum = aParameter.RangeInt32.LowerBound;
						numericUpDownInt32.Maximum = aParameter.RangeInt32.UpperBound;
					}
					numericUpDownInt32.DataBindings.Add(new Binding("Minimum", aParameter, "RangeInt32.LowerBound", false, DataSourceUpdateMode.OnPropertyChanged));
					numericUpDownInt32.DataBindings.Add(new Binding("Maximum", aParameter, "RangeInt32.UpperBound", false, DataSourceUpdateMode.OnPropertyChanged));
					numericUpDownInt32.DataBindings.Add(new Binding("Value", aParameter, "ValueInt32", false, DataSourceUpdateMode.OnPropertyChanged));
					// Bound to NotBusyRequestingValueChange rather than IsSettable, so the box is
					// disabled both when read-only and while a value request is in progress.
					numericUpDownInt32.DataBindings.Add(new Binding("Enabled", aParameter, "NotBusyRequestingValueChange",
						false, DataSourceUpdateMode.OnPropertyChanged) { DataSourceUpdateMode = DataSourceUpdateMode.Never });
					theControl = numericUpDownInt32;
					break;
				case RapidParameter.Types.Int64:
					NumericUpDown numericUpDownInt64 = new NumericUpDown()
					{
						Enabled = aParameter.IsSettable
					};
					if (aParameter.RangeInt64 != null)
					{
						numericUpDownInt64.Minimum = aParameter.RangeInt64.LowerBound;
						numericUpDownInt64.Maximum = aParameter.RangeInt64.UpperBound;
					}
					numericUpDownInt64.DataBindings.Add(new Binding("Minimum", aParameter, "RangeInt64.LowerBound", false, DataSourceUpdateMode.OnPropertyChanged));
					numericUpDownInt64.DataBindings.Add(new Binding("Maximum", aParameter, "RangeInt64.UpperBound", false, DataSourceUpdateMode.OnPropertyChanged));
					numericUpDownInt64.DataBindings.Add(new Binding("Value", aParameter, "ValueInt64", false, DataSourceUpdateMode.OnPropertyChanged));
					theControl = numericUpDownInt64;
					break;
				case RapidParameter.Types.Enum:
					Label labelEnum = new Label() { Text = "", TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Fill };
					// Enum parameters show ValueString as read-only text, not ValueEnum.
					labelEnum.DataBindings.Add(new Binding("Text", aParameter, "ValueString", false, DataSourceUpdateMode.OnPropertyChanged));
					theControl = labelEnum;
					break;
				case RapidParameter.Types.String:
					Label labelString = new Label() { Text = "", TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Fill };
					labelString.DataBindings.Add(new Binding("Text", aParameter, "ValueString", false, DataSourceUpdateMode.OnPropertyChanged));
					theControl = labelString;
					break;
				case RapidParameter.Types.Bool:
					CheckBox checkBoxBool = new CheckBox()
						{
							Text = "",
							CheckAlign = ContentAlignment.MiddleCenter,
							Checked = aParameter.ValueBool,
							Enabled = aParameter.IsSettable
						};
					checkBoxBool.DataBindings.Add(new Binding("Checked", aParameter, "ValueBool", false, DataSourceUpdateMode.OnPropertyChanged));
					checkBoxBool.DataBindings.Add(new Binding("Enabled", aParameter, "IsSettable", false,
						DataSourceUpdateMode.OnPropertyChanged) { DataSourceUpdateMode = DataSourceUpdateMode.Never });
					theControl = checkBoxBool;
					break;
				case RapidParameter.Types.Button:
					Button button = new Button() {Text = aParameter.DisplayName};
					// Attaches the delegate ButtonClick holds right now; reassigning ButtonClick
					// later leaves this button's handlers unchanged, and a null field adds none.
					button.Click += aParameter.ButtonClick;
					theControl = button;
					break;
			}

			if (theControl == null)
			{
				theControl = new Label() { Text = "Not implemented", TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Fill };
			}
			
			theControl.Dock = DockStyle.Fill;
			return theControl;
		}

		private void TempControl_MouseLeave(object sender, EventArgs e)
		{
			Control control = sender as Control;
			RapidParameter rapidParameter = control?.Tag as RapidParameter;
			if (rapidParameter != null)
				toolTipParameters.Hide(control);
		}

		/// <summary>
		/// Only controls whose Tag is a RapidParameter react; GetLabel sets that on labels, not on
		/// value controls.
		/// </summary>
		private void TempControl_MouseEnter(object sender, EventArgs e)
		{
			Control control = sender as Control;
			RapidParameter rapidParameter = control?.Tag as RapidParameter;
			if (rapidParameter != null)
				toolTipParameters.Show(rapidParameter.ToStringNice(), control);
		}

		private Label GetLabel(RapidParameter aParameter)
		{
			Label label = new Label() { Dock = DockStyle.Fill, Text = aParameter.DisplayName, TextAlign = ContentAlignment.MiddleCenter };
			if (!String.IsNullOrEmpty(aParameter.Units))
				label.Text += " [" + aParameter.Units + "]";
			if (label != null)
			{
				label.Tag = aParameter;
				label.MouseEnter += TempControl_MouseEnter;
				label.MouseLeave += TempControl_MouseLeave;
			}
			return label;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// A group box filling the control holds a single-bordered two-column table; Init later
		/// clears the row style added here.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBoxParameters = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.groupBoxParameters.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxParameters
			// 
			this.groupBoxParameters.Controls.Add(this.tableLayoutPanel1);
			this.groupBoxParameters.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxParameters.Location = new System.Drawing.Point(0, 0);
			this.groupBoxParameters.Name = "groupBoxParameters";
			this.groupBoxParameters.Size = new System.Drawing.Size(253, 241);
			this.groupBoxParameters.TabIndex = 0;
			this.groupBoxParameters.TabStop = false;
			this.groupBoxParameters.Text = "Parameters";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(247, 222);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// UserControlCameraParameters
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBoxParameters);
			base.Name = "UserControlCameraParameters";
			this.Size = new System.Drawing.Size(253, 241);
			this.groupBoxParameters.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
