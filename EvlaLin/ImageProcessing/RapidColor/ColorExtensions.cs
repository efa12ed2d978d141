/*
 * Adjusts a color's lightness, saturation, hue or alpha. Each method reads the HSL components from
 * System.Drawing.Color, changes one of them, and rebuilds the color with ColorHelper.FromHsl,
 * keeping the original alpha. The percent arguments are fractions of the current value, so 0.2
 * scales it by 1.2 when lightening.
 */
using System.Drawing;

namespace EvlaLin.ImageProcessing.RapidColor
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Brightness 0.6 with percent 0.5 gives 0.9; with percent 1 it gives 1.2, which is clamped
        /// to 1. A result at or below zero becomes 0.1 rather than 0, so a black input comes back
        /// as dark gray.
        /// </summary>
        public static Color Lighten(this Color color, float percent)
        {
            var brightness = color.GetBrightness();
            brightness += brightness*percent;

            if (brightness > 1.0)
            {
                brightness = 1f;
            }
            else if (brightness <= 0f)
            {
                brightness = 0.1f;
            }

            return ColorHelper.FromHsl(color.A, color.GetHue(), color.GetSaturation(), brightness);
        }

        /// <summary>
        /// A result at or below zero becomes 0.1. A gray input, whose GetHue is 0, therefore gains
        /// a slight red tint.
        /// </summary>
        public static Color ChangeSaturation(this Color color, float percent)
        {
            var saturation = color.GetSaturation();
            saturation += saturation * percent;

            if (saturation > 1.0)
            {
                saturation = 1f;
            }
            else if (saturation <= 0f)
            {
                saturation = 0.1f;
            }

            return ColorHelper.FromHsl(color.A, color.GetHue(), saturation, color.GetBrightness());
        }

        /// <summary>
        /// The hue wraps only once: 350 plus 20 gives 370, which becomes 10. A result of exactly 0
        /// becomes 360, which FromHsl treats like 0. Offsets beyond one full turn leave the hue out
        /// of range, and FromHsl then throws.
        /// </summary>
        public static Color ChangeHue(this Color color, float offsetInDegree)
        {
            var hue = color.GetHue();
            hue += offsetInDegree;

            if (hue > 360f)
            {
                hue -= 360f;  
            }
            else if (hue <= 0f)
            {
                hue += 360f;
            } 
            
            return ColorHelper.FromHsl(color.A, hue, color.GetSaturation(), color.GetBrightness());
        }

        /// <summary>
        /// Unlike Lighten, a result at or below zero stays 0, so darkening by 1 gives black.
        /// </summary>
        public static Color Darken(this Color color, float percent)
        {
            var brightness = color.GetBrightness();
            brightness -= brightness*percent;

            if (brightness > 1.0)
            {
                brightness = 1f;
            }
            else if (brightness <= 0f)
            {
                brightness = 0f;
            }

            return ColorHelper.FromHsl(color.A, color.GetHue(), color.GetSaturation(), brightness);
        }

        /// <summary>
        /// Keeps the RGB channels and replaces alpha; Color.FromArgb throws for alpha outside 0 to
        /// 255.
        /// </summary>
        public static Color SetTransparency(this Color color, int alpha)
        {
            return Color.FromArgb(alpha, color.R, color.G, color.B);
        }
    }
}
