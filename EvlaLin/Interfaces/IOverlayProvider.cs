using System.Collections.Generic;
using System.Drawing;

namespace EvlaLin.Interfaces
{
    /// <summary>
    /// Interface for describing a class which is capabale of returning a list of overlays
    /// used for drawing over the camera display to indicate visually certain features or function
    /// helpers etc.
    /// </summary>
    public interface IOverlayProvider
    {
        /// <summary>
        /// Return a list of all the overlays that should be drawn at this point in time.
        /// </summary>
        /// <returns>List of IOverlay</returns>
        List<IOverlay> GetOverlays();

        /// <summary>
        /// Return a list of all the overlays that should be drawn at this point in time.
        /// Provides an image size that should be used as this may override the latest
        /// known image size of the overlay provider.
        /// </summary>
        /// <param name="anImageSize">The size of the image that the overlay is to be drawn on.</param>
        /// <returns></returns>
        List<IOverlay> GetOverlays(Size anImageSize);
    }
}
