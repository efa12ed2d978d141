/*
 * Abstract base for deformation models whose subclasses supply the point mapping in both
 * directions. Trans maps a destination point to a source position, and InvTrans maps back.
 * ComputeDeformMap samples Trans once per pixel of the destination crop, building a rounded
 * source-coordinate lookup. ComputeDeformIntensity samples Trans in the same order and records how
 * far each pixel moves. The model name and parameter list are shared state for owners of the
 * model.
 */
using System.Drawing.Imaging;
using OpenTK;
using EvlaLin;
using EvlaLin.MathAndStats;
using EvlaLin.Parameter;

namespace ImageProcessing.DeformationFilter
{
    // *************************************************************************************************
    // zugrunde liegendes Deformationsmodell: T(aDest) = aSrc o. inv(T)(aSrc) = aDest
    //                         (analog zum NormalizationModel)

    //                                      ^ aDestPoint    ^ aSrcPoint
    //                                       \              |
    //                                         \            |
    //           Koordinatensys. des Eingabe-   \           | T(§): DestImage -> SrcImage
    //           bildes (immer der Bereich      ^ aSrcR     ^ aDestR
    //           aus aSrcImageCoordinatesRect)   \           |
    //                                            \          | inv(T)(§): SrcImage -> DestImage
    //                     aSrcImageCoordinatesRect \        |
    //                 -------------------------------\------|-------------------------
    //                 | InputImage          .         \    |
    //                 |                 OriginSrc      \   | aDestImageCoordinatesRect
    //                 |                                 \  |
    //                 |                                  \ |
    //                 |                                    \
    //                 |                                     \  Koordinatensys. des Ausgabebildes
    //                 |                                       OriginDest           (immer der
    //                 |                                                             Bereich
    //                 ---------------------------------------------------------   aDestImageCoordinatesRect)

    public abstract class DeformModelBase : IDeformModel, IParametersOwner
    {
        /// <summary>
        /// Exposed through ParameterList below, so subclasses can register their parameters here.
        /// </summary>
        protected readonly RapidParameterList parameterList = new RapidParameterList("Unknown Deform Model");
        protected string name = "Unknown Deform Model";

        // ---------------------------------------------------------------------------------------------

        public abstract Vector2d Trans(Vector2d aDstPoint, Vector2d aDstSize);
        /// <summary>
        /// Trans receives the source crop size rather than the destination size, so a model can
        /// scale its mapping to the source image.
        /// </summary>
        public abstract Vector2d InvTrans(Vector2d aSrcPoint, Vector2d aSrcSize);

        // ---------------------------------------------------------------------------------------------

        public string Name { get { return name; } set { name = value; } }

        // ---------------------------------------------------------------------------------------------

        public virtual IDeformMap ComputeDeformMap(DeformImageProps aSrcProps, DeformImageProps aDestProps)
        {
          // The map stores both image props, so a consumer can tell which source and destination
          // geometry the indices refer to.
          var deformMap = new DeformMap { SrcImageProps = aSrcProps, DstImageProps = aDestProps };

            // The cast truncates, so a crop size of 640.7 yields 640 columns.
            int outW = (int)aDestProps.CropSize.X;
            int outH = (int)aDestProps.CropSize.Y;

            // The loops walk absolute destination coordinates starting at the crop offset, while
            // the array index i starts at zero.
            var outerLeft = (int)aDestProps.CropOffset.X;
            var outerTop = (int)aDestProps.CropOffset.Y;

            // Row-major layout: i = (y - outerTop) * outW + (x - outerLeft).
            deformMap.SrcX = new int[outW * outH];
            deformMap.SrcY = new int[outW * outH];

            int i = 0;
            for (int y = outerTop; y < outH + outerTop; y++)
            {
                for (int x = outerLeft; x < outW + outerLeft; x++, i++)
                {
                    // The source crop size goes to Trans even though x and y are destination
                    // coordinates.
                    Vector2d pos = Trans(new Vector2d(x, y), aSrcProps.CropSize);

                    // Adding 0.5 before the int cast rounds non-negative values, so 3.4 gives 3
                    // and 3.6 gives 4. The cast truncates toward zero, so -0.7 gives 0.
                    deformMap.SrcX[i] = (int)(pos.X + 0.5);
                    deformMap.SrcY[i] = (int)(pos.Y + 0.5);
                }
            }

            return deformMap;
        }

        public RapidParameterList ParameterList { get { return this.parameterList; } }

        // ---------------------------------------------------------------------------------------------

        public virtual ArrayF ComputeDeformIntensity(DeformImageProps aSrcProps, DeformImageProps aDestProps)
        {
            var deformMap = new DeformMap { SrcImageProps = aSrcProps, DstImageProps = aDestProps };

            int outW = (int)aDestProps.CropSize.X;
            int outH = (int)aDestProps.CropSize.Y;

            var outerLeft = (int)aDestProps.CropOffset.X;
            var outerTop = (int)aDestProps.CropOffset.Y;

            deformMap.SrcX = new int[outW * outH];
            deformMap.SrcY = new int[outW * outH];

            // Same outW by outH shape and linear index i as the lookup map, so entries line up
            // pixel for pixel.
            ArrayF intensity = new ArrayF(outW, outH);

            int i = 0;
            for (int y = outerTop; y < outH + outerTop; y++)
            {
                for (int x = outerLeft; x < outW + outerLeft; x++, i++)
                {
                    Vector2d posDest = new Vector2d(x, y);
                    // The half-pixel shift is added to both axes, so an identity Trans gives
                    // (x+0.5, y+0.5) and a length of about 0.707, not 0.
                    Vector2d posSrc = Trans(posDest, aSrcProps.CropSize) + Vector2d.One * 0.5;

                    // Euclidean distance between the destination pixel and its shifted source
                    // position.
                    intensity[i] = (float)(posSrc - posDest).Length;
                }
            }
            return intensity;
        }
    }
}
