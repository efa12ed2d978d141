/*
 * Displays appended text in a scrolling, color-coded list limited to a fixed number of lines,
 * dropping the oldest first. It has no message source of its own: callers push text through
 * Append, which keeps the line open for continuation, or AppendLine. Lines live in a ring buffer
 * with cached pixel widths for the horizontal extent. A 50 ms UI timer applies pending scroll-size
 * changes and repaints only when something changed, and Append does no thread marshalling itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using EvlaLin;
using Timer = System.Windows.Forms.Timer;

namespace RapidGui
{
    public class RapidMinimalTextControl : ScrollableControl
    {
        /// <summary>
        /// A stored line with its text, its cached pixel width and the message type that selects
        /// its brush.
        /// </summary>
        private struct DisplayLine
        {
            public readonly string Str;
            public readonly int Dx;
            public readonly RapidMessenger.EventTypes MessageType;
            public DisplayLine(string str, int dx, RapidMessenger.EventTypes aMessageType)
            {
                Str = str;
                Dx = dx;
                MessageType = aMessageType;
            }
        }
        /// <summary>
        /// Colors per message type. As a static field it is initialized before FontBrushes, whose
        /// initializer reads it.
        /// </summary>
        private static readonly Dictionary<RapidMessenger.EventTypes, Color> FontColors = new Dictionary<RapidMessenger.EventTypes, Color>
        {
            { RapidMessenger.EventTypes.Normal, Color.Black },
            { RapidMessenger.EventTypes.Warning, Color.Red },
            { RapidMessenger.EventTypes.Trace, Color.Blue },
            { RapidMessenger.EventTypes.Error, Color.OrangeRed },
            { RapidMessenger.EventTypes.Important, Color.DarkBlue },
            { RapidMessenger.EventTypes.Critical, Color.Red },
            { RapidMessenger.EventTypes.TraceListener, Color.Red },
            { RapidMessenger.EventTypes.TraceListenerWrite, Color.Red },
            { RapidMessenger.EventTypes.TraceListenerWriteLine, Color.Red },
            { RapidMessenger.EventTypes.Debug, Color.DarkCyan },
            { RapidMessenger.EventTypes.Status1, Color.Orange },
            { RapidMessenger.EventTypes.Status2, Color.Black },
            { RapidMessenger.EventTypes.Status3, Color.Blue },
            { RapidMessenger.EventTypes.Info, Color.Black },
            { RapidMessenger.EventTypes.Event, Color.DarkGreen },
            { RapidMessenger.EventTypes.UserInfo, Color.DarkBlue },
            { RapidMessenger.EventTypes.Exception, Color.DarkRed },
            { RapidMessenger.EventTypes.RedirectedFromConsol, Color.Gray },
            { RapidMessenger.EventTypes.Rx, Color.DarkMagenta },
            { RapidMessenger.EventTypes.Tx, Color.Purple },
            { RapidMessenger.EventTypes.Unknown, Color.DimGray }
        };
        /// <summary>
        /// Brushes built once from FontColors and shared by every instance. OnPaint indexes this
        /// table directly, so each type it draws must have an entry.
        /// </summary>
        private static readonly Dictionary<RapidMessenger.EventTypes, Brush> FontBrushes = new Dictionary<RapidMessenger.EventTypes, Brush>
        {
            { RapidMessenger.EventTypes.Normal, new SolidBrush(FontColors[RapidMessenger.EventTypes.Normal]) },
            { RapidMessenger.EventTypes.Warning, new SolidBrush(FontColors[RapidMessenger.EventTypes.Warning]) },
            { RapidMessenger.EventTypes.Trace, new SolidBrush(FontColors[RapidMessenger.EventTypes.Trace]) },
            { RapidMessenger.EventTypes.Error, new SolidBrush(FontColors[RapidMessenger.EventTypes.Error]) },
            { RapidMessenger.EventTypes.Important, new SolidBrush(FontColors[RapidMessenger.EventTypes.Important]) },
            { RapidMessenger.EventTypes.Critical, new SolidBrush(FontColors[RapidMessenger.EventTypes.Critical]) },
            { RapidMessenger.EventTypes.TraceListener, new SolidBrush(FontColors[RapidMessenger.EventTypes.TraceListener]) },
            { RapidMessenger.EventTypes.TraceListenerWrite, new SolidBrush(FontColors[RapidMessenger.EventTypes.TraceListenerWrite]) },
            { RapidMessenger.EventTypes.TraceListenerWriteLine, new SolidBrush(FontColors[RapidMessenger.EventTypes.TraceListenerWriteLine]) },
            { RapidMessenger.EventTypes.Debug, new SolidBrush(FontColors[RapidMessenger.EventTypes.Debug]) },
            { RapidMessenger.EventTypes.Status1, new SolidBrush(FontColors[RapidMessenger.EventTypes.Status1]) },
            { RapidMessenger.EventTypes.Status2, new SolidBrush(FontColors[RapidMessenger.EventTypes.Status2]) },
            { RapidMessenger.EventTypes.Status3, new SolidBrush(FontColors[RapidMessenger.EventTypes.Status3]) },
            { RapidMessenger.EventTypes.Info, new SolidBrush(FontColors[RapidMessenger.EventTypes.Info]) },
            { RapidMessenger.EventTypes.Event, new SolidBrush(FontColors[RapidMessenger.EventTypes.Event]) },
            { RapidMessenger.EventTypes.UserInfo, new SolidBrush(FontColors[RapidMessenger.EventTypes.UserInfo]) },
            { RapidMessenger.EventTypes.Exception, new SolidBrush(FontColors[RapidMessenger.EventTypes.Exception]) },
            { RapidMessenger.EventTypes.RedirectedFromConsol, new SolidBrush(FontColors[RapidMessenger.EventTypes.RedirectedFromConsol]) },
            { RapidMessenger.EventTypes.Rx, new SolidBrush(FontColors[RapidMessenger.EventTypes.Rx]) },
            { RapidMessenger.EventTypes.Tx, new SolidBrush(FontColors[RapidMessenger.EventTypes.Tx]) },
            { RapidMessenger.EventTypes.Unknown, new SolidBrush(FontColors[RapidMessenger.EventTypes.Unknown]) }
        };
        private const int kcstrMaxDefault = 100;
        private Timer _updateTimer;
        /// <summary>
        /// Ring whose capacity equals its length. Valid entries are the currentNumberOfLines slots
        /// from oldesLineIndex onward, wrapping to index 0.
        /// </summary>
        private DisplayLine[] DisplayLineBuffer;
        private int currentNumberOfLines;
        private int oldesLineIndex;
        private int lineWidthMax;


        public RapidMinimalTextControl() : this(kcstrMaxDefault) { }

        private int _intervalUpdateMs = 50;
        /// <summary>
        /// Marks pending changes for the next timer tick; it is true at start so the first tick
        /// lays out the control.
        /// </summary>
        private bool _dirty = true;
        /// <summary>
        /// When false, the last stored line is still open and the next Append continues it.
        /// </summary>
        private bool startNewLine = true;


        public RapidMinimalTextControl(int cstrMax) : base()
        {
            Init(cstrMax);
        }

        private void Init(int cstrMax)
        {
            // Setting Font here triggers the re-measure in OnFontChanged before the buffer exists;
            // with zero stored lines that loop never reads the buffer.
            Font = new Font(new FontFamily(GenericFontFamilies.Monospace), 8);
            this.BackColor = DefaultBackColor;
            DisplayLineBuffer = new DisplayLine[cstrMax];
            DoubleBuffered = true;
            _updateTimer = new Timer
            {
                Interval = _intervalUpdateMs
            };
            _updateTimer.Tick += UpdateTimer_Tick;
            _updateTimer.Enabled = true;
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            UpdateControl();
        }

        public int BufferLines
        {
            get => DisplayLineBuffer.Length;
            set
            {
                if (value == DisplayLineBuffer.Length) return;
                // Reallocation discards all content rather than copying it; assigning the current
                // capacity returns early and keeps it.
                DisplayLineBuffer = new DisplayLine[value];
                Clear();
            }
        }
        public void Append(string aText, RapidMessenger.EventTypes anMessageType)
        {
            Append(aText, false, anMessageType);
        }
        /// <summary>
        /// AppendLine closes the line it writes. Example: Append("12"), Append("3"),
        /// AppendLine("4") stores the single line "1234".
        /// </summary>
        public void AppendLine(string strLine, RapidMessenger.EventTypes anMessageType)
        {
            Append(strLine, true, anMessageType);
        }

        public void Clear()
        {
            // Entries are left in the array; resetting the indices makes them unreachable.
            oldesLineIndex = 0;
            currentNumberOfLines = 0;
            startNewLine = true;
            ComputeVirtualSize(false);
            _dirty = true;
        }




        private void Append(string aText, bool aStartNewLine, RapidMessenger.EventTypes anMessageType)
        {
            // Splitting on every line-break form returns at least one element, so each call stores
            // at least one line.
            string[] lines = aText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            if (!startNewLine)
            {
                // Takes the open last line back out of the count and prefixes it to the first new
                // piece, which then lands in that same slot.
                int lastLineBufferIdx = (oldesLineIndex + --currentNumberOfLines) % DisplayLineBuffer.Length;
                lines[0] = DisplayLineBuffer[lastLineBufferIdx].Str + lines[0];
            }

            using (Graphics g = CreateGraphics())
            {
                for (int ix = 0; ix < lines.Length; ix++)
                {
                    // Writes continue past the valid range and wrap, overwriting the oldest slots
                    // when the ring is full. The count may exceed the capacity until the next two
                    // lines fix it.
                    int bufferIdx = (oldesLineIndex + currentNumberOfLines++) % DisplayLineBuffer.Length;
                    string line = lines[ix];
                    DisplayLineBuffer[bufferIdx] = new DisplayLine(line, (int)g.MeasureString(line, Font).Width, anMessageType);
                }
            }
            // Example with capacity 4, oldest 1 and 4 lines: appending 2 lines writes slots 1 and
            // 2 and the count becomes 6. Oldest moves to (1+2)%4 = 3 and the count is capped at 4,
            // so the valid order is slots 3, 0, 1, 2.
            oldesLineIndex = (oldesLineIndex + Math.Max(0, currentNumberOfLines - DisplayLineBuffer.Length)) % DisplayLineBuffer.Length;
            currentNumberOfLines = Math.Min(currentNumberOfLines, DisplayLineBuffer.Length);
            startNewLine = aStartNewLine;
            ComputeVirtualSize(false);
            _dirty = true;
        }

        public static Color DefaultBackColor => SystemColors.Window;

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            // A font change invalidates every cached width, so all lines are measured again.
            ComputeVirtualSize(true);
        }



        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            // Only lines between the current scroll offset and the bottom of the control are
            // drawn; the translation shifts their virtual y coordinates into the client area.
            int firstVisibleLine = -AutoScrollPosition.Y / Font.Height;
            int y = firstVisibleLine * Font.Height;
            int bottom = -AutoScrollPosition.Y + Height;
            g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);

            while ((y < bottom) && (firstVisibleLine < currentNumberOfLines))
            {
                int lineIdx = (oldesLineIndex + firstVisibleLine++) % DisplayLineBuffer.Length;
                g.DrawString(DisplayLineBuffer[lineIdx].Str, Font, FontBrushes[DisplayLineBuffer[lineIdx].MessageType], 0, y);
                y += Font.Height;
            }
        }
        private void ComputeVirtualSize(bool aMeasureText)
        {
            lineWidthMax = aMeasureText ? DxLineMaxMeasured() : DxLineMax();
        }
        private void UpdateControl()
        {
            // Several appends between ticks lead to one scroll update and one repaint.
            if (!_dirty) return;
            UpdateScrollBars();
            Invalidate();
            _dirty = false;
        }


        private int DxLineMax()
        {
            int max = 0;
            for (int ix = 0; ix < currentNumberOfLines; ix++)
            {
                int bufferIx = (oldesLineIndex + ix) % DisplayLineBuffer.Length;
                int dx = DisplayLineBuffer[bufferIx].Dx;
                if (dx > max) max = dx;
            }
            return max;
        }

        private int DxLineMaxMeasured()
        {
            int max = 0;
            using (Graphics g = CreateGraphics())
            {
                for (int ix = 0; ix < currentNumberOfLines; ix++)
                {
                    int bufferIx = (oldesLineIndex + ix) % DisplayLineBuffer.Length;
                    string line = DisplayLineBuffer[bufferIx].Str;
                    int dx = (int)g.MeasureString(line, Font).Width;
                    DisplayLineBuffer[bufferIx] = new DisplayLine(line, dx, DisplayLineBuffer[bufferIx].MessageType);
                    if (dx > max) max = dx;
                }
            }
            return max;
        }


        private void UpdateScrollBars()
        {
            // Checked against the old extent before it is replaced, so a view that was at the end
            // keeps following new lines and one scrolled up stays where it is.
            bool scrolledToEnd = -AutoScrollPosition.Y + ClientSize.Height >= AutoScrollMinSize.Height;
            AutoScrollMinSize = new Size(lineWidthMax, Font.Height * currentNumberOfLines);
            // AutoScrollPosition is read back negative but set with positive values, hence the
            // negated X.
            if (scrolledToEnd) AutoScrollPosition = new Point(-AutoScrollPosition.X, AutoScrollMinSize.Height - ClientSize.Height);
        }
    }

}
