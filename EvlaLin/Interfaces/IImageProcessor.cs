using EvlaLin.ImageProcessing.Processors;
using EvlaLin.Parameter;
using System.Drawing;

namespace EvlaLin.Interfaces
{
    /// <summary>
    /// Prototype interface for image processing.  Must implement this interface to all
    /// image processing classes. Also inherits from the IParametersOwner interface
    /// </summary>
    public interface IImageProcessor : IParametersOwner
    {
        /// <summary>
        /// The string name of this interface, once constructer this is invariant for the life of the program.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Result container for the latest result from this interface.
        /// </summary>
        ImageProcessResult Result { get; }
        /// <summary>
        /// Manager class coordinating this interface.
        /// </summary>
        ImageProcessorManager TheManager { get; set; }
        /// <summary>
        /// Method which the manager class interface to request for processing of an image.
        /// </summary>
        /// <param name="aBitmap">System.Drawing.Bitmap of the image to process</param>
        void Process(Bitmap aBitmap);
    }
}
