using System.Diagnostics;
using ImageProcessing.DeformModels;
using EvlaLin;
using EvlaLin.ImageProcessing;
using EvlaLin.ImageProcessing.Processors;
using EvlaLin.OpenTkHelpers;
using OpenTK;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageProcessing.DeformationFilter
{
    /// <summary>
    /// Lens-distortion processor that remaps an image through the current deform model and maps
    /// single points both ways between the source and deformed images.
    /// </summary>
    public class ImageProcessorDeform : ImageProcessorBase
    {
        System.Drawing.Bitmap filteredImage;

        IDeformMap theDeformMap;
        IDeformModel theDeformModel;
        DeformImageProps theDstImageProps;
        IImageFilter theFilter;
        DeformImageProps theSrcImageProps;
        // True while theDstImageProps was made here from the source size, not set by the caller.
        bool dstImagePropsFromSrc;



        public ImageProcessorDeform(DeformModelBase aDeformModelBase)
        {
            name = aDeformModelBase.Name;
            theFilter = new DeformationFilter();

            // The processor exposes the model's own parameters, so editing them changes the model
            // directly.
            parameters.AddRange(aDeformModelBase.ParameterList.Parameters);
            theDeformModel = aDeformModelBase;
            theSrcImageProps = null;
            theDstImageProps = null;
        }

        public IDeformModel TheDeformModel
        {
            get => theDeformModel;
            set
            {
                theDeformModel = value;
                // Clears the old model's parameters first. A model that is not a DeformModelBase
                // leaves the list empty.
                parameters.Parameters.Clear();
                if (theDeformModel is DeformModelBase)
                    parameters.AddRange(((DeformModelBase)theDeformModel).ParameterList.Parameters);
            }
        }

        /// <summary>
        ///     The target image properties the processor deforms to.
        /// </summary>
        /// <seealso cref="TheSrcImageProps" />
        public DeformImageProps TheDstImageProps
        {
            get => theDstImageProps;
            set { theDstImageProps = value; dstImagePropsFromSrc = false; }
        }

        /// <summary>
        ///     The source image properties the processor deforms from.
        /// </summary>
        /// <seealso cref="TheDstImageProps" />
        public DeformImageProps TheSrcImageProps
        {
            get => theSrcImageProps;
            set => theSrcImageProps = value;
        }

        public System.Drawing.Bitmap FilteredImage => filteredImage;

        public override void Process(System.Drawing.Bitmap aBitmap)
        {
            // Source properties are rebuilt only when the bitmap size changes, so same-size frames
            // keep any crop that was set on them.
            if (theSrcImageProps == null || theSrcImageProps.OrigSize != aBitmap.Size.ToVector2d())
            {
                theSrcImageProps = new DeformImageProps
                {
                    OrigSize = aBitmap.Size.ToVector2d(),
                    CropOffset = Vector2d.Zero
                };

                theSrcImageProps.CropSize = theSrcImageProps.OrigSize;

                // Destination properties follow the source size unless the caller set them, so a
                // target set by the caller survives size changes.
                if (theDstImageProps == null || dstImagePropsFromSrc)
                {
                    dstImagePropsFromSrc = true;
                    theDstImageProps = new DeformImageProps
                    {
                        OrigSize = aBitmap.Size.ToVector2d(),
                        CropOffset = Vector2d.Zero
                    };
                    theDstImageProps.CropSize = theDstImageProps.OrigSize;
                }
            }

            // Lens models are centred on the uncropped source, e.g. 640x480 gives (320, 240).
            if (theDeformModel is LensAbcModel)
                ((LensAbcModel)theDeformModel).LensCenter = theSrcImageProps.OrigSize * 0.5;
            else if (theDeformModel is LensK1K2Model)
                ((LensK1K2Model)theDeformModel).LensCenter = theSrcImageProps.OrigSize * 0.5;

            // The map is recomputed on every call because the model parameters may have changed
            // since the last frame.
            theDeformMap = theDeformModel.ComputeDeformMap(theSrcImageProps, theDstImageProps);
            ((DeformationFilter)theFilter).TheDeformMap = theDeformMap;

            // The filter only gets 24bpp RGB input, so other formats go through a converted copy.
            if (aBitmap.PixelFormat != PixelFormat.Format24bppRgb)
            {
                using (var newBitmap = ImageTools.Clone(aBitmap, PixelFormat.Format24bppRgb))
                    filteredImage = theFilter.Apply(newBitmap);
            }
            else
            {
                filteredImage = theFilter.Apply(aBitmap);
            }


            result = new ImageProcessResult
            {
                Image = filteredImage
            };
        }


        /// <summary>
        ///     Performs the distortion, redistortion or unchanged transform depending on the
        ///     DeformModel set.
        /// </summary>
        /// <param name="location">Location to transform (distort).</param>
        /// <returns>The transformed location.</returns>
        /// <seealso cref="InvTrans" />
        public System.Drawing.PointF Trans(System.Drawing.Point location)
        {
            // Before the first Process call with no source properties set, this returns (0, 0).
            var retVal = System.Drawing.Point.Empty;
            // Points are mapped relative to the source crop size, not the full image size.
            if (theDeformModel != null && theSrcImageProps != null)
                retVal = theDeformModel.Trans(location.ToVector2d(), theSrcImageProps.CropSize).ToPoint();

            return retVal;
        }

        /// <summary>
        ///     Performs the inverse transform of the set DeformModel.
        /// </summary>
        /// <param name="location">Location to transform (distort).</param>
        /// <returns>The inversely transformed location.</returns>
        public System.Drawing.PointF InvTrans(System.Drawing.Point location)
        {
            var retVal = System.Drawing.Point.Empty;
            if (theDeformModel != null && theSrcImageProps != null)
                retVal = theDeformModel.InvTrans(location.ToVector2d(), theSrcImageProps.CropSize).ToPoint();

            return retVal;
        }
    }
}
