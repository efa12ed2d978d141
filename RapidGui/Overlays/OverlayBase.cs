/*
 * Base for image overlays. It keeps a location, a pen, a hide flag and a TransFormation2D whose
 * Offset tracks the location and whose Scale is exposed directly, and it leaves drawing to
 * subclasses through Draw.
 */
using System.Drawing;
using System.Xml.Serialization;
using EvlaLin;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;


namespace RapidGui.Overlays
{
    public abstract class OverlayBase : IOverlay
    {
        protected PointF location;
        protected OverlayBase(PointF aLocation)
        {
            // This calls the virtual setter, so a subclass override runs here; only this base
            // setter copies the value into Transform.Offset.
            Location = aLocation;
        }
        
        public virtual PointF Location
        {
            get => location;
            set
            {
                location = value;
                Transform.Offset = location;
            }
        }

        public float Scale
        {
            get => Transform.Scale;
            set => Transform.Scale = value;
        }
        public Pen ThePen
        {
            get => thePen;
            set => thePen = value;
        }
        public abstract void Draw(Graphics aGraphics, TransFormation2D aTransFormation2D);
        protected PointF ZeroF = new PointF(0,0);
        /// <summary>
        /// A width of 0 draws a one-pixel line whatever the transform's scale.
        /// </summary>
        protected Pen thePen = new Pen(DefaultColor, 0);
        protected readonly TransFormation2D Transform = new TransFormation2D();
        protected static Color DefaultColor = Color.Red;
        protected bool _hide = false;

        public override string ToString()
        {
            string str = "";
            // Two decimals in the current culture, e.g. "Location: [3.50,2.00]".
            str += "Location: ["+ location.X.ToString("F2")+ ","+ location.Y.ToString("F2") + "]";
            return str;
        }

        public bool Hide
        {
            get => _hide;
            set => _hide = value;
        }

        public TransFormation2D Transform1
        {
            get => Transform;
        }
    }
}
