/*
 * Draws a text label at the overlay's local origin after applying the overlay transform. It is
 * either filled with one brush or, when OutLined is set, drawn as a glyph path stroked with
 * PenOutline and filled with BrushFill. Font and FontSize are kept in step: setting a font copies
 * its size, and setting a size builds a new font with the same family and style. In fixed-size
 * mode a scaled font is built for each draw; otherwise the stored font is used as is.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using EvlaLin.ImageProcessing;
using EvlaLin.Interfaces;

namespace RapidGui.Overlays {
    public class OverlayText : OverlayBase {
        private string _text;
        private Brush _brush;
        private bool _fixedSize;
        private static readonly Brush DefaulBrush = new SolidBrush(Color.Red);
        private static readonly Font DefaultFont = new Font(FontFamily.GenericMonospace, 8);
        private Font _font = DefaultFont;
        private float _fontSize = DefaultFont.Size;
        private StringFormat _strFormat = new StringFormat();

        //drawing outlined text
        private bool _outLined = false;
        private Pen _penOutline = new Pen(Color.Black);
        private Brush _brushFill = new SolidBrush(Color.Red);

        public OverlayText(PointF aLocation, string aText, Brush aBrush = null, bool aFixedSize = false) : base(aLocation) {
            // A null brush falls back to the one static red brush shared by all instances.
            _brush = aBrush ?? DefaulBrush;
            this._text = aText;
            this._fixedSize = aFixedSize;
        }

        public string Text {
            get { return _text; }
            set { _text = value; }
        }

        //drawing outlined text
        public bool OutLined {
            get { return _outLined; }
            set { _outLined = value; }
        }

        public Pen PenOutline {
            get { return _penOutline; }
            set { _penOutline = value; }
        }

        public Brush BrushFill {
            get { return _brushFill; }
            set { _brushFill = value; }
        }

        public Font Font {
            get { return _font; }
            set {
                _font = value; _fontSize = _font.Size;
            }
        }

        public float FontSize {
            get { return _fontSize; }
            set {
                _fontSize = value;
                // This replaces the font rather than changing it; for example, FontSize = 12 on
                // the default font gives a monospace font of size 12.
                _font = new Font(_font.FontFamily, _fontSize, _font.Style);
            }
        }

        public bool FixedSize {
            get { return _fixedSize; }
            set { _fixedSize = value; }
        }

        public override void Draw(Graphics aGraphics, TransFormation2D aTransFormation2D) {
            if (_hide) return;
            aGraphics.MultiplyTransform(Transform.TheMatrix);
            if (_fixedSize) {
                // Font size rescaled for the zoom on each draw, e.g. 12 at zoom 2 becomes 6 world
                // units so it appears as 12; a new font is made each draw and disposed after it.
                var fontScaled = (float)aTransFormation2D.InvScaleDistance(_fontSize);
                var font = new Font(_font.FontFamily, fontScaled, _font.Style);
                // Outlined mode ignores _brush and uses _penOutline and _brushFill.
                if (_outLined) DrawOutlineString(aGraphics, _text, font, _penOutline, _brushFill, new PointF(0, 0), _strFormat);
                else aGraphics.DrawString(_text, font, _brush, new PointF(0, 0), _strFormat);
                font.Dispose();
            } else {
                if (_outLined) DrawOutlineString(aGraphics, _text, _font, _penOutline, _brushFill, new PointF(0, 0), _strFormat);
                else aGraphics.DrawString(_text, _font, _brush, new PointF(0, 0), _strFormat);
            }
        }

        public static void DrawOutlineString(Graphics aGraphics, string text, Font font, Pen pen, Brush fillBrush, PointF location, StringFormat strFormat) {
            var fontFamily = font.FontFamily;
            var path = new GraphicsPath();
            // The font style is passed as the integer that AddString takes, and font.Size is used
            // as the em size.
            path.AddString(text, fontFamily, (int)font.Style, font.Size, location, strFormat);

            // This sets the join on the caller's pen itself, so the passed pen keeps the round
            // join after this call.
            pen.LineJoin = LineJoin.Round;
            aGraphics.DrawPath(pen, path);
            // Filling after stroking covers the inner part of the outline.
            aGraphics.FillPath(fillBrush, path);

            path.Dispose();
        }
    }
}
