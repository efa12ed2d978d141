/*
 * Hosts a single RapidControlImageTabbed filling the form above a status strip and passes overlay
 * calls straight to it. Image events from the control refresh a status label with size, pixel
 * format and zoom, while mouse moves write the pixel under the cursor into a second label. At
 * start it shows a logo file from the working directory if one exists and posts the file
 * associations of .jpg and .txt as debug messages.
 */
namespace RapidGui.Forms
{
    using CodeToast;
    using EvlaLin.Process;
    using EvlaLin;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using HelperClasses;
    using Controls;
    using EvlaLin.MathAndStats;

    public partial class RapidFormImageTabbed : RapidFormBase
    {
        /// <summary>
        /// InitializeComponent creates statusStrip1, which Init fills with labels, so it has to run
        /// first.
        /// </summary>
        public RapidFormImageTabbed(bool standAlone = false, bool useMinimalMessageForm = false)
            : base(standAlone, useMinimalMessageForm)
        {
            InitializeComponent();

            Init();
        }

        private void SetImageInfo()
        {
            if (Image == null)
                imageInfoStatusLabel.Text = "null";
            else
                imageInfoStatusLabel.Text = "[" + Image.Width + "x" + Image.Height + "] " + Image.PixelFormat.ToString().Replace("Format", "");
            // For a 640x480 Format24bppRgb image at scale 1.5 this gives "[640x480] 24bppRgb zoom:
            // 1.50"; with no image the text is "null", still followed by the zoom when a
            // transformation exists.
            if (Transformation != null)
                imageInfoStatusLabel.Text += " zoom: " + Transformation.Scale.ToString("F2");
        }

        void Init()
        {
            theImageControl = new RapidControlImageTabbed {Dock = DockStyle.Fill};
            // BringToFront puts the fill-docked control first in z-order, so it docks last and
            // fills only the space the status strip leaves.
            Controls.Add((Control) theImageControl);
            ((Control) theImageControl).BringToFront();

            // The relative name resolves against the current working directory; if the file is
            // absent, the control starts without an image.
            const string aFilename = "logo 1d small.jpg";
            if (File.Exists(aFilename))
            {
                var anImage = new Bitmap(aFilename);
                if(anImage != null)
                    theImageControl.Image = anImage;
            }


            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, ProcessHelper.GetAssociationDetails(".jpg") + "");
            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, ProcessHelper.GetAssociationDetails(".txt") + "");

            imageInfoStatusLabel = new ToolStripStatusLabel { BorderSides = ToolStripStatusLabelBorderSides.All };
            statusStrip1.Items.Add(imageInfoStatusLabel);
            pixelInfoStatusLabel = new ToolStripStatusLabel { BorderSides = ToolStripStatusLabelBorderSides.All };
            statusStrip1.Items.Add(pixelInfoStatusLabel);

            // Handlers are attached only after the labels exist because they write to them; the
            // logo set earlier therefore reaches no handler.
            theImageControl.MouseMoveEvents += TheImageControl_MouseMoveEvents;
            theImageControl.ImageControlEvents += TheImageControl_ImageControlEvents;
        }

        private void TheImageControl_ImageControlEvents(object sender, ImageControlEventArgs args)
        {
            // New image, scale change and activation all rebuild the info text; other event types
            // are ignored.
            switch (args.Type)
            {
                case ImageControlEventArgs.Types.NewImage:
                case ImageControlEventArgs.Types.ScaleChanged:
                    SetImageInfo();
                    break;
                case ImageControlEventArgs.Types.SetActive:
                    SetImageInfo();
                    break;
            }
        }

        private void TheImageControl_MouseMoveEvents(object sender, MouseMoveEventArgs args)
        {
            // With no pixel info the label keeps its last text.
            if(args.ThePixelInfo != null)
                pixelInfoStatusLabel.Text = args.ThePixelInfo.ToString();
        }


        public void ClearOverlays()
        {
            theImageControl.ClearOverlays();
        }

        public void AddOverlay(EvlaLin.Interfaces.IOverlay anOverlay)
        {
            theImageControl.AddOverlay(anOverlay);
        }

        public void AddOverlays(IEnumerable<EvlaLin.Interfaces.IOverlay> anOverlays)
        {
            theImageControl.AddOverlays(anOverlays);
        }

        public void RemoveOverlay(EvlaLin.Interfaces.IOverlay anOverlay)
        {
            theImageControl.RemoveOverlay(anOverlay);
        }
    }
}
