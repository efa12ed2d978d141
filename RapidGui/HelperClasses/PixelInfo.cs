/*
 * Holds a pixel's location, colour and optional numeric value and formats them as one line;
 * MouseMoveEventArgs carries one such record.
 */
using System.Drawing;

namespace RapidGui.HelperClasses
{
    public class PixelInfo
    {
        public Color Color;
        public Point Location;
        /// <summary>
        /// NaN marks "no value"; the two-argument constructor leaves it, so ToString omits the V
        /// field.
        /// </summary>
        public float Value = float.NaN;

        public PixelInfo(Point location, Color color)
        {
            Location = location;
            Color = color;
        }

        public PixelInfo(Point location, Color color, float aValue)
        {
            Location = location;
            Color = color;
            Value = aValue;
        }

        /// <summary>
        /// Example: pixel (3,4), pure red, no value gives "(3,4) RGB: 255,0,0 HSB: 0,1,0.5"; with
        /// value 1.5, "V: 1.500" follows the location. HSB parts print with at most two decimals.
        /// </summary>
        public override string ToString()
        {
            if (float.IsNaN(Value))
                return $"({Location.X},{Location.Y}) RGB: {Color.R},{Color.G},{Color.B} HSB: " +
                       Color.GetHue().ToString("0.##") + "," + Color.GetSaturation().ToString("0.##") + "," +
                       Color.GetBrightness().ToString("0.##");
            return $"({Location.X},{Location.Y}) V: {Value:F3} RGB: {Color.R},{Color.G},{Color.B} HSB: " +
                   Color.GetHue().ToString("0.##") + "," + Color.GetSaturation().ToString("0.##") + "," +
                   Color.GetBrightness().ToString("0.##");
        }
    }

    public class MouseMoveEventArgs
    {
        public PixelInfo ThePixelInfo;
    }
}
