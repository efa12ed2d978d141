using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvlaLin.Logger {
    partial class UserControlLogPlayer {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            tableLayoutPanel1 = new TableLayoutPanel();
            buttonPauseResume = new Button();
            labelFileStatus = new Label();
            checkBoxRealTime = new CheckBox();
            trackBarFile = new TrackBar();
            labelFileInfo = new Label();
            labelDateTime = new Label();
            tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(trackBarFile)).BeginInit();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 4;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            tableLayoutPanel1.Controls.Add(buttonPauseResume, 0, 4);
            tableLayoutPanel1.Controls.Add(checkBoxRealTime, 1, 4);
            tableLayoutPanel1.Controls.Add(trackBarFile, 0, 3);
			tableLayoutPanel1.Controls.Add(labelFileStatus, 1, 2);
			tableLayoutPanel1.Controls.Add(labelFileInfo, 0, 0);
            tableLayoutPanel1.Controls.Add(labelDateTime, 2, 4);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.Size = new Size(434, 150);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // buttonPauseResume
            // 
            buttonPauseResume.Dock = DockStyle.Fill;
            buttonPauseResume.Location = new Point(3, 123);
            buttonPauseResume.Name = "buttonPauseResume";
            buttonPauseResume.Size = new Size(102, 24);
            buttonPauseResume.TabIndex = 0;
            buttonPauseResume.Text = "Play";
            buttonPauseResume.UseVisualStyleBackColor = true;
            buttonPauseResume.Click += buttonPauseResume_Click;
            // 
            // labelFileStatus
            // 
            labelFileStatus.AutoSize = true;
            tableLayoutPanel1.SetColumnSpan(labelFileStatus, 2);
            labelFileStatus.Dock = DockStyle.Fill;
            labelFileStatus.Location = new Point(111, 60);
            labelFileStatus.Name = "labelFileStatus";
            labelFileStatus.Size = new Size(210, 30);
            labelFileStatus.TabIndex = 1;
            labelFileStatus.Text = "--/--";
            labelFileStatus.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // checkBoxRealTime
            // 
            checkBoxRealTime.AutoSize = true;
            checkBoxRealTime.Dock = DockStyle.Fill;
            checkBoxRealTime.Location = new Point(111, 123);
            checkBoxRealTime.Name = "checkBoxRealTime";
            checkBoxRealTime.Size = new Size(102, 24);
            checkBoxRealTime.TabIndex = 2;
            checkBoxRealTime.Text = "Real Time";
            checkBoxRealTime.UseVisualStyleBackColor = true;
            checkBoxRealTime.CheckedChanged += checkBoxRealTime_CheckedChanged;
            // 
            // trackBarFile
            // 
            tableLayoutPanel1.SetColumnSpan(trackBarFile, 4);
            trackBarFile.Dock = DockStyle.Fill;
            trackBarFile.Location = new Point(3, 93);
            trackBarFile.Name = "trackBarFile";
            trackBarFile.Size = new Size(428, 24);
            trackBarFile.TabIndex = 3;
            trackBarFile.Scroll += trackBarFile_Scroll;
            // 
            // labelFileInfo
            // 
            labelFileInfo.AutoSize = true;
			tableLayoutPanel1.SetColumnSpan(labelFileInfo, 4);
			labelFileInfo.Dock = DockStyle.Fill;
			labelFileInfo.Location = new Point(3, 0);
			labelFileInfo.Name = "labelFileInfo";
			labelFileInfo.Size = new Size(428, 30);
			labelFileInfo.TabIndex = 4;
			labelFileInfo.Text = "unknown";
			labelFileInfo.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // labelDateTime
            // 
            labelDateTime.AutoSize = true;
            tableLayoutPanel1.SetColumnSpan(labelDateTime, 2);
            labelDateTime.Dock = DockStyle.Fill;
            labelDateTime.Location = new Point(219, 120);
            labelDateTime.Name = "labelDateTime";
            labelDateTime.Size = new Size(212, 30);
            labelDateTime.TabIndex = 5;
            labelDateTime.Text = "DateTime";
            labelDateTime.TextAlign = ContentAlignment.MiddleRight;
            // 
            // UserControlLogPlayer
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Name = "UserControlLogPlayer";
            Size = new Size(434, 150);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(trackBarFile)).EndInit();
            ResumeLayout(false);

        }

		#endregion

		private TableLayoutPanel tableLayoutPanel1;
		private Button buttonPauseResume;
		private Label labelFileStatus;
		private CheckBox checkBoxRealTime;
		private TrackBar trackBarFile;
		private Label labelFileInfo;
        private Label labelDateTime;
    }
}
