using System.Collections.Generic;
using System.Drawing;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;
using EvlaLin.MathAndStats;
using RapidGui.Controls;

namespace RapidGui
{
    /// <summary>
    /// Anything that shows an image with overlays. The context menu commands find their owner
    /// through it, and the image forms forward every member to the view they hold.
    /// </summary>
    public interface IImageOwner
    {
        RapidControlImage BaseControlImage { get; }
        ArrayF ImageF { get; set; }
        Bitmap Image { get; set; }
        List<IOverlay> Overlays { get; }
        TransFormation2D Transformation { get; }
        void SetActive(object sender);
        event RapidControlImage.MouseMoveEventHandler MouseMoveEvents;
        event RapidControlImage.ImageControlEventHandler ImageControlEvents;
        void ClearOverlays();
        void AddOverlay(IOverlay anOverlay);
        void AddOverlays(IEnumerable<IOverlay> anOverlays);
        void RemoveOverlay(IOverlay anOverlay);
        void Redraw();
    }
}
