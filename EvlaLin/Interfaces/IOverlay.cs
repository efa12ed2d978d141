using EvlaLin.ImageProcessing;
using System.Drawing;

namespace EvlaLin.Interfaces
{
    /// <summary>
    /// Interface for specifying an overlay that is to be drawn over the camera display. This
    /// would be used for the helper functions and what not of processes.
    /// </summary>
    public interface IOverlay
    {
        /// <summary>
        /// Position of origin of the overlay on the display in pixel coordinates xy
        /// wtih zero,zero at the top left of the display.
        /// </summary>
        PointF Location { get; set; }

        /// <summary>
        /// Color and boundary of the overlay
        /// </summary>
        Pen ThePen { get; set; }

        /// <summary>
        /// If true, this overlay should not be drawn.
        /// False when this overlay should be drawn.
        /// </summary>
        bool Hide { get; set; }

        /// <summary>
        /// Implementation specific draw routine for this overlay. When called
        /// perform all neccessary drawing to output the overlay.
        /// </summary>
        /// <param name="aGraphics">The System.Drawing.Graphics object to draw onto.</param>
        /// <param name="aTransFormation2D">A transformation object specifiying how to transform the overlay to take into account
        /// scaling,translation and rotations relative to the image</param>
        void Draw(Graphics aGraphics, TransFormation2D aTransFormation2D);
    }
}
