/*
 * Pairs a bitmap with the overlays drawn for it, as two plain public fields.
 */
using System.Collections.Generic;
using System.Drawing;
using EvlaLin.Interfaces;

namespace EvlaLin.ImageProcessing.Processors
{
    public class ImageProcessResult
    {
        public Bitmap Image;
        public List<IOverlay> Overlays;
    }
}
