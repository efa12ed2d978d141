using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RapidGui.Forms
{
    /// <summary>
    /// Places a window, such as a message console, on the second screen when there is one, else on
    /// the primary screen.
    /// </summary>
    public static class FormPlacer
    {
        public enum Locations
        {
            Below,
            BottomRight
        }

        /// <summary>
        /// Moves the form to the given place of the second screen's working area (the primary one
        /// when there is no second), spanning its full width or height when asked.
        /// </summary>
        public static void PlaceOnSecondScreenIfPossible(Form aForm, Locations aLocation, bool aFullWidth, bool aFullHeight)
        {
            Screen screen = Screen.AllScreens.FirstOrDefault(s => !s.Primary) ?? Screen.PrimaryScreen;
            Rectangle area = screen.WorkingArea;
            int width = aFullWidth ? area.Width : aForm.Width;
            int height = aFullHeight ? area.Height : aForm.Height;
            int x = aLocation == Locations.BottomRight ? area.Right - width : area.Left;
            aForm.StartPosition = FormStartPosition.Manual;
            aForm.Bounds = new Rectangle(x, area.Bottom - height, width, height);
        }
    }
}
