/*
 * A Windows Forms control that lets the user pick an image processor, choose image files and run
 * the processing. The combo box is bound to the manager's Processors list, so a selection index
 * maps straight to a processor that SetCurrentProcessor makes current, after which the settings
 * panel is rebuilt. Pressing Process disables the inputs, runs the manager's ProcessFiles on a
 * background thread, and re-enables them on the UI thread when it returns. Subscribers to
 * ProcessorEvents are attached directly to the manager's own event.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EvlaLin.ImageProcessing.Processors
{
	/// <summary>
	/// Main user control for running various image processors.
	/// </summary>
	public class UserControlImageProcessManager : System.Windows.Forms.UserControl
	{
		ImageProcessorManager theImageProcessorManager;
		private System.Windows.Forms.GroupBox groupBoxProcessManager;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private bool hideButtons = false;
		private System.Windows.Forms.ComboBox comboBoxProcessors;
		private System.Windows.Forms.Button buttonOpen;
		private System.Windows.Forms.Button buttonProcess;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Main control constructor.
		/// </summary>
		public UserControlImageProcessManager()
		{
			// InitializeComponent must come first because Init uses comboBoxProcessors, which is
			// created there.
			InitializeComponent();
			Init();
		}

		/// <summary>
		/// Main control constructor.
		/// </summary>
		/// <param name="aImageProcessorManager">User supplied manager to use with this control.</param>
		public UserControlImageProcessManager(ImageProcessorManager aImageProcessorManager)
		{
			// The manager is stored before Init runs, so Init keeps this one instead of creating a
			// default manager.
			theImageProcessorManager = aImageProcessorManager;
			InitializeComponent();
			Init();
		}

		private void Init()
		{
			// Without a supplied manager, the control creates and owns an empty one.
			if (theImageProcessorManager == null) theImageProcessorManager = new ImageProcessorManager();
			theImageProcessorManager.ProcessorEvents += new ImageProcessorManager.ProcessorEventHandler(TheImageProcessorManagerProcessorEvents);
			// Each processor is shown by its Name property, which ImageProcessorBase returns as
			// its name field.
			comboBoxProcessors.DisplayMember = "Name";
			comboBoxProcessors.DataSource = theImageProcessorManager.Processors;
			// The handler is attached after DataSource is set, so selection changes raised by the
			// initial binding do not call SetCurrentProcessor.
			comboBoxProcessors.SelectedIndexChanged += new EventHandler(ComboBoxProcessors_SelectedIndexChanged);
		}

		/// <summary>
		/// Should the Open/ProcessImage buttons be visibale.
		/// </summary>
		public bool HideButtons
		{
			get { return hideButtons; }
			// Setting true hides both Open and Process; the combo box stays visible.
			set { hideButtons = value; buttonOpen.Visible = !hideButtons; buttonProcess.Visible = !hideButtons; }
		}

		/// <summary>
		/// Get the image process manager.
		/// </summary>
		public ImageProcessorManager TheImageProcessorManager
		{
			get { return theImageProcessorManager; }
		}

		/// <summary>
		/// Events when processing images.
		/// </summary>
		public event ImageProcessorManager.ProcessorEventHandler ProcessorEvents
		{
			// Handlers go straight onto the manager's event, so they receive the same events as
			// TheImageProcessorManagerProcessorEvents.
			add { theImageProcessorManager.ProcessorEvents += value; }
			remove { theImageProcessorManager.ProcessorEvents -= value; }
		}

		void TheImageProcessorManagerProcessorEvents(object sender, ImageProcessorEventArgs args)
		{		
			switch (args.TheEventType)
			{
				case ImageProcessorEventArgs.EventTypesProcessor.Unknown:
					break;
				case ImageProcessorEventArgs.EventTypesProcessor.ProcessingStarted:
					break;
				case ImageProcessorEventArgs.EventTypesProcessor.ProcessingFinished:
					break;
				case ImageProcessorEventArgs.EventTypesProcessor.ManagerNoProcessorSelected:
					break;
			}
		}	

		/// <summary>
		/// Runs on a background thread; BusyProcessing is posted back to the UI thread because the
		/// buttons belong to it. A file that cannot be loaded ends the run and is reported.
		/// </summary>
		private void ProcessFiles()
		{
			try
			{
				theImageProcessorManager.ProcessFiles();
			}
			catch (Exception e)
			{
				RapidMessenger.Exception("ProcessFiles", e);
			}
			CodeToast.Async.UI(delegate() { BusyProcessing(false); }, this, false);
		}

		/// <summary>
		/// Add an image processor.
		/// </summary>
		/// <param name="aImageProcessor">The processor to add.</param>
		public void AddProcessor(EvlaLin.Interfaces.IImageProcessor aImageProcessor)
		{
			theImageProcessorManager.AddProcessor(aImageProcessor);
			// The settings panel is rebuilt for whatever processor the manager now reports as
			// current.
			SetSelectedProcessor();
		}
		void SetSelectedProcessor()
		{
			// Row 3 is the percent-sized row that takes the remaining height; the old panel is
			// removed, and a new one is placed only when the processor has settings.
			tableLayoutPanel1.Controls.Remove(tableLayoutPanel1.GetControlFromPosition(0, 3));
			if (theImageProcessorManager.CurrentImageProcessor.ParameterList.Parameters.Count > 0)
			{
				EvlaLin.Parameter.UserControlParameters ucp = new EvlaLin.Parameter.UserControlParameters(theImageProcessorManager.CurrentImageProcessor);
				ucp.Dock = DockStyle.Fill;
				tableLayoutPanel1.Controls.Add(ucp, 0, 3);
				tableLayoutPanel1.SetColumnSpan(ucp, 2);
			}
		}

		void ComboBoxProcessors_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The index is passed unchanged because the combo box items are the manager's
			// Processors list in the same order.
			theImageProcessorManager.SetCurrentProcessor(comboBoxProcessors.SelectedIndex);
			SetSelectedProcessor();
		}

		void BusyProcessing(bool aBusy)
		{
			// true disables the buttons and the combo box for the duration of a run; false enables
			// them again.
			buttonOpen.Enabled = !aBusy;
			buttonProcess.Enabled = !aBusy;
			comboBoxProcessors.Enabled = !aBusy;
		}

		private void buttonOpen_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog d = new OpenFileDialog();
			// The lower-case patterns are for Mono's dialog, which matches them case-sensitively.
			d.Filter = "Image Files(*.BMP;*.JPG;*.GIF;*.PNG)|*.BMP;*.JPG;*.GIF;*.PNG;*.bmp;*.jpg;*.gif;*.png|All files (*.*)|*.*" ;
			d.Multiselect = true;
			// Only an OK result replaces the file list; cancelling keeps the files chosen earlier.
			if (DialogResult.OK == d.ShowDialog())
				theImageProcessorManager.SetFileNames(d.FileNames);
		}

		private void buttonProcess_Click(object sender, System.EventArgs e)
		{
			// Controls are disabled before the background run starts, so a second click cannot
			// start another run on the same manager.
			BusyProcessing(true);	
			CodeToast.Async.Do(delegate() { ProcessFiles(); });
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			// Removing the subscription stops a manager that outlives the control, such as one
			// passed to the constructor, from holding a reference to it.
			if (disposing)
				theImageProcessorManager.ProcessorEvents -= TheImageProcessorManagerProcessorEvents;
			base.Dispose(disposing);
		}

		#region Designer generated code

		/// <summary>
		/// Row 0 holds the combo box across both columns, row 1 holds Open and Process, and row 3
		/// is left empty for SetSelectedProcessor to fill.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBoxProcessManager = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.buttonOpen = new System.Windows.Forms.Button();
			this.comboBoxProcessors = new System.Windows.Forms.ComboBox();
			this.buttonProcess = new System.Windows.Forms.Button();
			this.groupBoxProcessManager.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxProcessManager
			// 
			this.groupBoxProcessManager.Controls.Add(this.tableLayoutPanel1);
			this.groupBoxProcessManager.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxProcessManager.Location = new System.Drawing.Point(0, 0);
			this.groupBoxProcessManager.Name = "groupBoxProcessManager";
			this.groupBoxProcessManager.Size = new System.Drawing.Size(208, 222);
			this.groupBoxProcessManager.TabIndex = 0;
			this.groupBoxProcessManager.TabStop = false;
			this.groupBoxProcessManager.Text = "Process Manager";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Controls.Add(this.buttonOpen, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.comboBoxProcessors, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.buttonProcess, 1, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(202, 203);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// buttonOpen
			// 
			this.buttonOpen.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonOpen.Location = new System.Drawing.Point(3, 33);
			this.buttonOpen.Name = "buttonOpen";
			this.buttonOpen.Size = new System.Drawing.Size(95, 24);
			this.buttonOpen.TabIndex = 2;
			this.buttonOpen.Text = "Open";
			this.buttonOpen.UseVisualStyleBackColor = true;
			this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
			// 
			// comboBoxProcessors
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.comboBoxProcessors, 2);
			this.comboBoxProcessors.Dock = System.Windows.Forms.DockStyle.Fill;
			this.comboBoxProcessors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxProcessors.FormattingEnabled = true;
			this.comboBoxProcessors.Location = new System.Drawing.Point(3, 3);
			this.comboBoxProcessors.Name = "comboBoxProcessors";
			this.comboBoxProcessors.Size = new System.Drawing.Size(196, 21);
			this.comboBoxProcessors.TabIndex = 0;
			// 
			// buttonProcess
			// 
			this.buttonProcess.Dock = System.Windows.Forms.DockStyle.Fill;
			this.buttonProcess.Location = new System.Drawing.Point(104, 33);
			this.buttonProcess.Name = "buttonProcess";
			this.buttonProcess.Size = new System.Drawing.Size(95, 24);
			this.buttonProcess.TabIndex = 1;
			this.buttonProcess.Text = "Process";
			this.buttonProcess.UseVisualStyleBackColor = true;
			this.buttonProcess.Click += new System.EventHandler(this.buttonProcess_Click);
			// 
			// UserControlImageProcessManager
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBoxProcessManager);
			this.Name = "UserControlImageProcessManager";
			this.Size = new System.Drawing.Size(208, 222);
			this.groupBoxProcessManager.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

	}
}
