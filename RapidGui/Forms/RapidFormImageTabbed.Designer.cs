namespace RapidGui.Forms
{
    using CodeToast;
    using EvlaLin.Process;
    using EvlaLin;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using HelperClasses;
    using Controls;
    using EvlaLin.MathAndStats;

    partial class RapidFormImageTabbed : IImageOwner
    {
        private IImageOwner theImageControl;
        private ToolStripStatusLabel imageInfoStatusLabel;
        private ToolStripStatusLabel pixelInfoStatusLabel;
        private StatusStrip statusStrip1;

        private IContainer components = null;

        public RapidControlImage BaseControlImage
        {
            get => theImageControl.BaseControlImage;
        }

        public ArrayF ImageF
        {
            get { return theImageControl.ImageF; }
            set { theImageControl.ImageF = value; }
        }

        public Bitmap Image
        {
            get { return theImageControl.Image; }
            set { theImageControl.Image = value; }
        }

        public event RapidControlImage.MouseMoveEventHandler MouseMoveEvents
        {
            add { theImageControl.MouseMoveEvents += value; }
            remove { theImageControl.MouseMoveEvents -= value; }
        }

        public event RapidControlImage.ImageControlEventHandler ImageControlEvents
        {
            add { theImageControl.ImageControlEvents += value; }
            remove { theImageControl.ImageControlEvents -= value; }
        }

        public System.Collections.Generic.List<EvlaLin.Interfaces.IOverlay> Overlays
        {
            get { return theImageControl.Overlays; }
        }

        public EvlaLin.ImageProcessing.TransFormation2D Transformation
        {
            get { return theImageControl.Transformation; }
        }

        public void SetActive(object sender)
        {
            theImageControl.SetActive(sender);
        }

        public void Redraw()
        {
            theImageControl.Redraw();
        }

        public RapidControlImageTabbed TheImageControl
        {
            get => (RapidControlImageTabbed) theImageControl;
        }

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
            this.statusStrip1 = new StatusStrip();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new Point(0, 404);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(641, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // RapidFormImageTabbed
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(641, 426);
            this.Controls.Add(this.statusStrip1);
            this.Name = "RapidFormImageTabbed";
            this.Text = "RapidFormImageTabbed";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
