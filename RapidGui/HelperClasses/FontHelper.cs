/*
 * Changes control font sizes while keeping each font's family and style. ChangeFont sets one size
 * on every control in a list. The two private overloads, alike apart from their parameter type,
 * find the largest size at which a text still fits a control's width.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace RapidGui.HelperClasses
{
    public static class FontHelper
    {
        public static void ChangeFont(List<Control> controls, float newFontSize)
        {
            foreach (var ctrl in controls)
            {
                ctrl.Font = new System.Drawing.Font(ctrl.Font.FontFamily, newFontSize, ctrl.Font.Style);
            }
        }

        /// <summary>
        /// Grows the font by 0.5 point while the text is narrower than the client area, then steps
        /// back one size. Example: with a width of 100 and a text 80, 90 and 101 wide at 10, 10.5
        /// and 11 points, it ends at 10.5. A text that already fills the width keeps its size, and
        /// the font never shrinks.
        /// </summary>
        private static float FontSizeLabelTextToFitWidth(Label aLabel, string text)
        {
            float sizeOfLabelCurr = aLabel.Font.Size;
            while (aLabel.ClientRectangle.Width >
                    TextRenderer.MeasureText(text, aLabel.Font).Width)
            {
                sizeOfLabelCurr = aLabel.Font.Size;
                aLabel.Font = new System.Drawing.Font(aLabel.Font.FontFamily, aLabel.Font.Size + 0.5f, aLabel.Font.Style);
            }

            aLabel.Font = new System.Drawing.Font(aLabel.Font.FontFamily, sizeOfLabelCurr, aLabel.Font.Style);
            return aLabel.Font.Size;
        }

        private static float FontSizeLabelTextToFitWidth(Control aLabel, string text)
        {
            float sizeOfLabelCurr = aLabel.Font.Size;
            while (aLabel.ClientRectangle.Width >
                    TextRenderer.MeasureText(text, aLabel.Font).Width)
            {
                sizeOfLabelCurr = aLabel.Font.Size;
                aLabel.Font = new System.Drawing.Font(aLabel.Font.FontFamily, aLabel.Font.Size + 0.5f, aLabel.Font.Style);
            }

            aLabel.Font = new System.Drawing.Font(aLabel.Font.FontFamily, sizeOfLabelCurr, aLabel.Font.Style);
            return aLabel.Font.Size;
        }
    }
}
