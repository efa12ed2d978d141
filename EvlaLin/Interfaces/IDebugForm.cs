using System.Collections.Generic;
using System.Drawing;

namespace EvlaLin.Interfaces
{
    /// <summary>
    /// This is mainly for image processing.  Prototype.
    /// </summary>
    public interface IDebugForm
    {
        /// <summary>
        /// Send an image through to the debug form.
        /// </summary>
        /// <param name="aName">Name to give the image</param>
        /// <param name="aBitmap">The image</param>
        /// <param name="aFitZoom">Whether to scale the image to the display view port</param>
        void AddImageTab(string aName, Bitmap aBitmap, bool aFitZoom);

        /// <summary>
        /// Send an overlay to the debug form.
        /// </summary>
        /// <param name="anOverlays"></param>
        void AddOverlays(IEnumerable<IOverlay> anOverlays);
    }
}
