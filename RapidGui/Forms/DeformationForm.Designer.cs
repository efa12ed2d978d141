namespace RapidGui.Forms
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using CodeToast;
    using Controls;
    using HelperClasses;
    using ImageProcessing.DeformationFilter;
    using ImageProcessing.DeformModels;
    using Overlays;
    using EvlaLin.ImageProcessing.Processors;
    using EvlaLin.Interfaces;
    using EvlaLin.Parameter;

    public partial class DeformationForm : RapidFormBase
    {
        RapidControlImageZoom dstImageControl = null;
        RapidControlImageZoom srcImageControl = null;

        private UserControlImageProcessManager theControlImageProcessManager;
        private ImageProcessorManager theImageProcessorManager = null;
        private SplitContainer splitContainer1;
        private TableLayoutPanel tableLayoutPanelControls;
        private SplitContainer splitContainerImages;

        readonly private List<IOverlay> srcMouseMarker = new List<IOverlay>() {srcCircle};
        readonly private List<IOverlay> dstMouseMarker = new List<IOverlay>() {dstCircle};

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.splitContainer1 = new SplitContainer();
            this.tableLayoutPanelControls = new TableLayoutPanel();
            this.splitContainerImages = new SplitContainer();
            ((ISupportInitialize)this.splitContainer1).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((ISupportInitialize)this.splitContainerImages).BeginInit();
            this.splitContainerImages.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = BorderStyle.FixedSingle;
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.FixedPanel = FixedPanel.Panel1;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanelControls);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainerImages);
            this.splitContainer1.Size = new Size(925, 543);
            this.splitContainer1.SplitterDistance = 308;
            this.splitContainer1.TabIndex = 0;
            // 
            // tableLayoutPanelControls
            // 
            this.tableLayoutPanelControls.ColumnCount = 2;
            this.tableLayoutPanelControls.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelControls.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelControls.Dock = DockStyle.Fill;
            this.tableLayoutPanelControls.Location = new Point(0, 0);
            this.tableLayoutPanelControls.Name = "tableLayoutPanelControls";
            this.tableLayoutPanelControls.RowCount = 6;
            this.tableLayoutPanelControls.RowStyles.Add(new RowStyle(SizeType.Absolute, 300F));
            this.tableLayoutPanelControls.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanelControls.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanelControls.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanelControls.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanelControls.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanelControls.Size = new Size(306, 541);
            this.tableLayoutPanelControls.TabIndex = 0;
            // 
            // splitContainerImages
            // 
            this.splitContainerImages.BorderStyle = BorderStyle.FixedSingle;
            this.splitContainerImages.Dock = DockStyle.Fill;
            this.splitContainerImages.Location = new Point(0, 0);
            this.splitContainerImages.Name = "splitContainerImages";
            this.splitContainerImages.Orientation = Orientation.Horizontal;
            this.splitContainerImages.Size = new Size(613, 543);
            this.splitContainerImages.SplitterDistance = 257;
            this.splitContainerImages.TabIndex = 0;
            // 
            // DeformationForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(925, 543);
            this.Controls.Add(this.splitContainer1);
            this.Name = "DeformationForm";
            this.Text = "DeformationForm";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainer1).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainerImages).EndInit();
            this.splitContainerImages.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
