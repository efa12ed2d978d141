/*
 * Abstract base for bitmap filters: subclasses implement Apply, and each instance owns a parameter
 * list titled "Image Filter", exposed through ParameterList.
 */
using System.Drawing;
using EvlaLin.Parameter;

namespace ImageProcessing
{
    public abstract class ImageFilterBase : IImageFilter, IParametersOwner
    {
        public abstract Bitmap Apply(Bitmap srcImg);
        protected readonly RapidParameterList parameters = new RapidParameterList("Image Filter");
        public RapidParameterList ParameterList => parameters;

        protected ImageFilterBase()
        {

        }
    }
}
