namespace RapidGui.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    using EvlaLin;
    using EvlaLin.ImageProcessing;
    using EvlaLin.Interfaces;
    using EvlaLin.MathAndStats;
    using EvlaLin.Process;

    using RapidGui.Controls;
    using RapidGui.HelperClasses;

    /// <summary>
    /// Its a RapidFormImage.
    /// </summary>
    public class RapidFormImage : RapidFormBase, IImageOwner
    {
        /// <summary>The image info status label</summary>
        private ToolStripStatusLabel _imageInfoStatusLabel;

        /// <summary>The pixel information status label</summary>
        private ToolStripStatusLabel _pixelInfoStatusLabel;

        /// <summary>The theImageControl</summary>
        private IImageOwner _theImageControl;

        /// <summary>The status strip1</summary>
        private StatusStrip statusStrip1;

        /// <summary>Required designer variable.</summary>
        private IContainer components = null;

        /// <summary>Initializes a new instance of the <see cref="RapidFormImage" /> class.</summary>
        /// <param name="standAlone">a standAlone.</param>
        /// <param name="useMinimalMessageForm">a useMinimalMessageForm.</param>
        public RapidFormImage(bool standAlone = false, bool useMinimalMessageForm = false)
            : base(standAlone, useMinimalMessageForm, false)
        {
            // InitializeComponent must run first, because Init adds its labels to statusStrip1.
            this.InitializeComponent();
            this.Init();
        }

        /// <summary>
        /// Gets the base control image.
        /// </summary>
        /// <value>The base control image.</value>
        public RapidControlImage BaseControlImage => _theImageControl.BaseControlImage;

        /// <summary>
        /// Gets or sets the image float.
        /// </summary>
        /// <value>The image float.</value>
        public ArrayF ImageF
        {
            // Every IImageOwner member forwards to _theImageControl. The constructor creates it in
            // Init, so it is set once construction returns.
            get => this._theImageControl.ImageF;
            set => this._theImageControl.ImageF = value;
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        public Bitmap Image
        {
            get => this._theImageControl.Image;
            set => this._theImageControl.Image = value;
        }

        /// <summary>
        /// Gets the overlays.
        /// </summary>
        /// <value>The overlays.</value>
        public List<IOverlay> Overlays => this._theImageControl.Overlays;

        /// <summary>
        /// Gets the transformation.
        /// </summary>
        /// <value>The transformation.</value>
        public TransFormation2D Transformation => _theImageControl.Transformation;

        /// <summary>Sets the active.</summary>
        /// <param name="sender">a sender.</param>
        public void SetActive(object sender)
        {
            _theImageControl.SetActive(sender);
        }

        /// <summary>
        /// Gets the theImage control.
        /// </summary>
        /// <value>The theImage control.</value>
        public IImageOwner TheImageControl => this._theImageControl;

        /// <summary>Raises the <see cref="E:MouseMoveEvents" /> event.</summary>
        public event RapidControlImage.MouseMoveEventHandler MouseMoveEvents
        {
            // Handlers are attached directly to the inner control, so they are raised with that
            // control's arguments.
            add => this._theImageControl.MouseMoveEvents += value;
            remove => this._theImageControl.MouseMoveEvents -= value;
        }

        /// <summary>Raises the <see cref="E:ImageControlEvents" /> event.</summary>
        public event RapidControlImage.ImageControlEventHandler ImageControlEvents
        {
            add => this._theImageControl.ImageControlEvents += value;
            remove => this._theImageControl.ImageControlEvents -= value;
        }

        /// <summary>Clears the overlays.</summary>
        public void ClearOverlays()
        {
            this._theImageControl.ClearOverlays();
        }

        /// <summary>Adds the overlay.</summary>
        /// <param name="anOverlay">a overlay.</param>
        public void AddOverlay(IOverlay anOverlay)
        {
            this._theImageControl.AddOverlay(anOverlay);
        }

        /// <summary>Adds the overlays.</summary>
        /// <param name="anOverlays">a overlays.</param>
        public void AddOverlays(IEnumerable<IOverlay> anOverlays)
        {
            this._theImageControl.AddOverlays(anOverlays);
        }

        /// <summary>Removes the overlay.</summary>
        /// <param name="anOverlay">a overlay.</param>
        public void RemoveOverlay(IOverlay anOverlay)
        {
            this._theImageControl.RemoveOverlay(anOverlay);
        }

        /// <summary>Redraws this instance.</summary>
        public void Redraw()
        {
            this._theImageControl.Redraw();
        }

        /// <summary>Sets the image information.</summary>
        private void SetImageInfo()
        {
            if (this.Image == null)
                this._imageInfoStatusLabel.Text = "null";
            else
                this._imageInfoStatusLabel.Text = "[" + this.Image.Width + "x" + this.Image.Height + "] "
                                                  + this.Image.PixelFormat.ToString().Replace("Format", "");

            // The cast to object forces a reference null check, bypassing any == overload on
            // TransFormation2D. The zoom is appended even when there is no image: a scale of 1.5
            // gives "null zoom: 1.50".
            if ((object)this.Transformation != null)
                this._imageInfoStatusLabel.Text += " zoom: " + this.Transformation.Scale.ToString("F2");
        }

        /// <summary>Inits this instance.</summary>
        private void Init()
        {
            // The image control fills the form and is brought to the front, so the bottom-docked
            // status strip keeps its own space.
            this._theImageControl = new RapidControlImageZoom() { Dock = DockStyle.Fill };
            // The cast requires _theImageControl to still be a RapidControlImageZoom, which is
            // true only because it is assigned on the previous line.
            this.Controls.Add((RapidControlImageZoom)this._theImageControl);
            ((Control)this._theImageControl).BringToFront();

            // This relative file name is looked up in the working directory. If the file is
            // missing, the control starts without an image.
            string myImageFile = "logo 1d small.jpg";
            if (File.Exists(myImageFile))
            {
                // A Bitmap built from a file keeps that file locked while the Bitmap is alive.
                Bitmap myImage = new Bitmap(myImageFile);
                if (myImage != null) this._theImageControl.Image = myImage;
            }

            // The file association details for .jpg and .txt are only logged at Debug level.
            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, ProcessHelper.GetAssociationDetails(".jpg").ToString());

            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, ProcessHelper.GetAssociationDetails(".txt").ToString());

            // The status labels are created here rather than in the designer. The image info label
            // comes first and the pixel info label second.
            this._imageInfoStatusLabel = new ToolStripStatusLabel { BorderSides = ToolStripStatusLabelBorderSides.All };
            this.statusStrip1.Items.Add(this._imageInfoStatusLabel);
            this._pixelInfoStatusLabel = new ToolStripStatusLabel { BorderSides = ToolStripStatusLabelBorderSides.All };
            this.statusStrip1.Items.Add(this._pixelInfoStatusLabel);

            // Handlers are attached only after both labels exist, so they never write to a null
            // label.
            this._theImageControl.MouseMoveEvents += this.TheImageControl_MouseMoveEvents;
            this._theImageControl.ImageControlEvents += this.TheImageControl_ImageControlEvents;
        }

        /// <summary>Theimage control_image control events.</summary>
        /// <param name="sender">a sender.</param>
        /// <param name="args">a args.</param>
        private void TheImageControl_ImageControlEvents(object sender, ImageControlEventArgs args)
        {
            // Only NewImage and ScaleChanged change the size, format or zoom shown, so only they
            // refresh the image info.
            switch (args.Type)
            {
                case ImageControlEventArgs.Types.Unknown:
                    break;
                case ImageControlEventArgs.Types.NewImage:
                case ImageControlEventArgs.Types.ScaleChanged:
                    this.SetImageInfo();
                    break;
                case ImageControlEventArgs.Types.SetActive:
                    break;
                default:
                    break;
            }
        }

        /// <summary>Theimage control_ mouse move events.</summary>
        /// <param name="sender">a sender.</param>
        /// <param name="args">a args.</param>
        private void TheImageControl_MouseMoveEvents(object sender, MouseMoveEventArgs args)
        {
            // When the arguments carry no pixel info, the label keeps its previous text.
            if (args.ThePixelInfo != null) this._pixelInfoStatusLabel.Text = args.ThePixelInfo.ToString();
        }

        /// <summary>Releases unmanaged and - optionally - managed resources.</summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only
        /// unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>Required method for Designer support - do not modify
        /// the contents of this method with the code editor.</summary>
        private void InitializeComponent()
        {
            this.statusStrip1 = new StatusStrip();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Location = new Point(0, 249);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(532, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // RapidFormImage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(532, 271);
            this.Controls.Add(this.statusStrip1);
            this.Name = "RapidFormImage";
            this.Text = "RapidFormImage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
