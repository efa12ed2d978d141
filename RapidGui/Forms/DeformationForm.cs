/*
 * Sets up a deformation viewer: the source image sits in the top pane and the processed result in
 * the bottom pane of a horizontal split, beside a process manager control holding four deformation
 * processors built on different models. Loading a bitmap shows it in the top pane; selecting a
 * processor or changing a hooked parameter reprocesses the current bitmap, and a finished result
 * replaces the bottom image. Moving the mouse over either pane places a small circle there and,
 * through the current processor's Trans or InvTrans, the matching circle in the other pane.
 */
namespace RapidGui.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using CodeToast;
    using Controls;
    using HelperClasses;
    using ImageProcessing.DeformationFilter;
    using ImageProcessing.DeformModels;
    using OpenTK;
    using Overlays;
    using EvlaLin.ImageProcessing.Processors;
    using EvlaLin.Interfaces;
    using EvlaLin.Parameter;

    public partial class DeformationForm
    {
        /// <summary>
        /// InitializeComponent must run first, since Init adds controls to the split containers and
        /// table layout it creates.
        /// </summary>
        public DeformationForm(bool standAlone = false, bool useMinimalMessageForm = false) : base(standAlone, useMinimalMessageForm)
        {
            InitializeComponent();

            Init();
        }

        private void Init()
        {
            srcImageControl = new RapidControlImageZoom {Dock = DockStyle.Fill};
            splitContainerImages.Panel1.Controls.Add(srcImageControl);

            dstImageControl = new RapidControlImageZoom { Dock = DockStyle.Fill };
            splitContainerImages.Panel2.Controls.Add(dstImageControl);

            theControlImageProcessManager = new UserControlImageProcessManager { Dock = DockStyle.Fill };
            tableLayoutPanelControls.Controls.Add(theControlImageProcessManager, 0, 0);
            tableLayoutPanelControls.SetColumnSpan(theControlImageProcessManager, 2);
            // The manager control covers both columns and the first four rows, 300 + 30 + 30 + 30
            // = 390 pixels, leaving the fifth fixed row and the stretching last row free.
            tableLayoutPanelControls.SetRowSpan(theControlImageProcessManager, 4);

            // The manager is read from the control here, and the parameter loop below walks its
            // Processors, so only processors present when that loop runs get their parameters
            // hooked.
            theImageProcessorManager = theControlImageProcessManager.TheImageProcessorManager;
            theControlImageProcessManager.ProcessorEvents +=
                TheControlImageProcessManagerEvents;

            theControlImageProcessManager.AddProcessor(
                new ImageProcessorDeform(new FourCornerModelPerspective()));

            // The bilinear model gets an explicit 200 x 300 destination, with a crop at offset
            // zero covering that whole size.
            theControlImageProcessManager.AddProcessor(
                new ImageProcessorDeform(new FourCornerModelBilinear())
            {
                TheDstImageProps = new DeformImageProps()
                {
                    OrigSize = new OpenTK.Vector2d(200, 300),
                    CropOffset = Vector2d.Zero,
                    CropSize = new Vector2d(200, 300)
                }
            });

            theControlImageProcessManager.AddProcessor(
                new ImageProcessorDeform(new LensK1K2Model()));

            theControlImageProcessManager.AddProcessor(
                new ImageProcessorDeform(new LensAbcModel()));

            // The parameters of every processor are hooked, so a change to the shown model's
            // parameters restarts processing on the current bitmap.
            foreach (var processor in theImageProcessorManager.Processors)
                foreach (var parameter in processor.ParameterList.Parameters)
                    parameter.PropertyChanged += 
                        Parameter_PropertyChanged;

            srcImageControl.Resize += SrcImageControl_Resize;
            dstImageControl.Resize += DstImageControl_Resize;
            splitContainerImages.Resize += SplitContainerImages_Resize;

            srcImageControl.MouseMoveEvents += SrcImageControl_MouseMoveEvents;
            dstImageControl.MouseMoveEvents += DstImageControl_MouseMoveEvents;

            srcImageControl.AddOverlays(srcMouseMarker);
            dstImageControl.AddOverlays(dstMouseMarker);
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is not examined, so a change to any hooked parameter triggers the same
            // restart on the current bitmap.
            theImageProcessorManager.StartProcessing(theImageProcessorManager.CurrentBitmap);
        }

        private void SplitContainerImages_Resize(object sender, EventArgs e)
        {
            // Keeps the two image panes equal in height; for a height of 543 and a splitter width
            // of 4, (543 - 4) * 0.5 + 0.5 = 270 after truncation, so adding 0.5 rounds halves up.
            splitContainerImages.SplitterDistance =
                (int)((splitContainerImages.Height - splitContainerImages.SplitterWidth) * 0.5 + 0.5);
        }

        void TheControlImageProcessManagerEvents(object sender, ImageProcessorEventArgs args)
        {
            // The load and result cases update controls and go through Async.UI with this form;
            // the processor-selected case starts processing directly, and ProcessFilesFinished and
            // ProcessingStarted are ignored.
            switch (args.TheEventType)
            {
                case ImageProcessorEventArgs.EventTypesProcessor.BitmapLoaded:
                    Async.UI(() => { ImageLoaded(theImageProcessorManager.CurrentBitmap); }, this);
                    break;
                case ImageProcessorEventArgs.EventTypesProcessor.ProcessFilesFinished:
                    break;
                case ImageProcessorEventArgs.EventTypesProcessor.ProcessingFinished:
                    Async.UI(() => { UpdateResult(theImageProcessorManager.CurrentResult); }, this);
                    break;
                case ImageProcessorEventArgs.EventTypesProcessor.ManagerProcessorSelected:
                    theImageProcessorManager.StartProcessing(theImageProcessorManager.CurrentBitmap);
                    break;
                case ImageProcessorEventArgs.EventTypesProcessor.ProcessingStarted:
                    break;
            }
        }

        void ImageLoaded(Bitmap anImage)
        {
            srcImageControl.Image = anImage;
            // FitZoom runs after the image is set so it works on the new image's size.
            srcImageControl.FitZoom();
        }

        void UpdateResult(ImageProcessResult aResult)
        {
            // A null result leaves the previous image and overlays in the bottom pane unchanged.
            if (aResult == null) return;

            dstImageControl.Image = aResult.Image;
            // The earlier result's overlays go; the mouse marker stays.
            dstImageControl.ClearOverlays();
            dstImageControl.AddOverlays(dstMouseMarker);
            if (aResult.Overlays != null)
                dstImageControl.AddOverlays(aResult.Overlays);
            dstImageControl.FitZoom();
        }

        /// <summary>
        /// Both markers are static, so all instances of this form share and move the same two
        /// circles, which the srcMouseMarker and dstMouseMarker lists wrap.
        /// </summary>
        static readonly IOverlay srcCircle = new OverlayCircle(default(PointF), 2f) { FixedSize = true };
        static readonly IOverlay dstCircle = new OverlayCircle(default(PointF), 2f) { FixedSize = true };

        private void DstImageControl_MouseMoveEvents(object sender, MouseMoveEventArgs args)
        {
            // Without pixel info neither circle moves.
            if (args == null || args.ThePixelInfo == null) return;

            dstCircle.Location = args.ThePixelInfo.Location;
            dstImageControl.Refresh();

            // Trans maps a result-pane point to the source pane; the cast requires the current
            // processor to be an ImageProcessorDeform.
            srcCircle.Location =
                ((ImageProcessorDeform)theImageProcessorManager.CurrentImageProcessor)
                .Trans(args.ThePixelInfo.Location);
            srcImageControl.Refresh();
        }

        private void SrcImageControl_MouseMoveEvents(object sender, MouseMoveEventArgs args)
        {
            if (args == null || args.ThePixelInfo == null) return;

            srcCircle.Location = args.ThePixelInfo.Location;
            srcImageControl.Refresh();

            // InvTrans goes the other way, from a source-pane point to its place in the result
            // pane.
            dstCircle.Location =
                ((ImageProcessorDeform) theImageProcessorManager.CurrentImageProcessor)
                .InvTrans(args.ThePixelInfo.Location);
            dstImageControl.Refresh();
        }

        private void DstImageControl_Resize(object sender, EventArgs e)
        {
            // Refits the image whenever the pane is resized so the zoom follows the new control
            // size.
            dstImageControl.FitZoom();
        }

        private void SrcImageControl_Resize(object sender, EventArgs e)
        {
            srcImageControl.FitZoom();
        }
    }
}
