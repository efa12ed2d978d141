/*
 * Defines a named color palette record and static color conversions. Two separate curves map a
 * wavelength in the 380 to 780 range to RGB: WaveLengthToRgb2 uses sine segments and returns an
 * Rgb, while WaveLengthToRgb uses linear ramps with gamma and backs WaveLengthToColor. FromHsl
 * checks its ranges and builds a color from the largest, middle and smallest channel values,
 * ordered by hue sextant.
 */
using System;
using System.Drawing;

namespace EvlaLin.ImageProcessing.RapidColor
{
    /// <summary>
    /// The array is stored as given. Key keeps its default value when the two-argument constructor
    /// is used.
    /// </summary>
    public class ColorPalette
    {
        public RapidColorPaletts.PaletteKeys Key;
        public string Name;
        public Color[] Palette;

        public ColorPalette(string name, Color[] palette)
        {
            Name = name;
            Palette = palette;
        }

        public ColorPalette(RapidColorPaletts.PaletteKeys key, string name, Color[] palette)
        {
            Key = key;
            Name = name;
            Palette = palette;
        }
    }

    public static class ColorHelper
    {
        /// <summary>
        /// Exponent applied in WaveLengthToRgb; a value below 1 lifts mid intensities.
        /// </summary>
        private static double Gamma = 0.8;
        private static double IntensityMax = 255.0;

        /// <summary>
        /// Each channel is a sine bump over its own interval and 0 outside it; the result is scaled
        /// to 0..255 and truncated by the byte cast. At L = 540, G = 0.78 * sin(pi*86/163), about
        /// 0.777, so 198; R and B are 0.
        /// </summary>
        public static Rgb WaveLengthToRgb2(double L)
        {
            double R;
            if (L < 380) R = 0;
            else if (L < 400) R = 0.05 - 0.05 * Math.Sin(Math.PI * (L - 366) / (433 - 400));
            else if (L < 435) R = 0.31 * Math.Sin(Math.PI * (L - 395) / 81);
            else if (L < 460) R = 0.31 * Math.Sin(Math.PI * (L - 412) / 48);
            else if (L < 540) R = 0.00;
            else if (L < 590) R = 0.99 * Math.Sin(Math.PI * (L - 540) / (644 - 540));
            else if (L < 670) R = 1.00 * Math.Sin(Math.PI * (L - 507) / (689 - 507));
            else if (L < 730) R = 0.32 - 0.32 * Math.Sin(Math.PI * (L - 670) / 128);
            else R = 0;
            double G;
            if (L < 454) G = 0;
            else if (L < 617) G = 0.78 * Math.Sin(Math.PI * (L - 454) / (617 - 454));
            else G = 0;
            double B;
            if (L < 380) B = 0;
            else if (L < 400) B = 0.14 - 0.14 * Math.Sin(Math.PI * (L - 364) / 35);
            else if (L < 445) B = 0.96 * Math.Sin(Math.PI * (L - 395) / 104);
            else if (L < 510) B = 0.96 * Math.Sin(Math.PI * (L - 377) / 133);
            else B = 0;
            return new Rgb((byte)(R*255), (byte)(G*255), (byte)(B*255));
        }

        /// <summary>
        /// WaveLengthToRgb returns red, green and blue in that order; alpha is 255.
        /// </summary>
        public static Color WaveLengthToColor(double aWavelength)
        {
            var rgb = WaveLengthToRgb(aWavelength);
            return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
        }

        /// <summary>
        /// Ramps each channel by wavelength band, then applies a factor that fades to 0.3 toward
        /// 380 and 780, then applies Gamma. At 600, r = 1, g = 45/65 ≈ 0.692 and the factor is 1,
        /// giving (255, 190, 0). Outside 380..781 the result is black.
        /// </summary>
        public static byte[] WaveLengthToRgb(double aWavelength)
        {
            double r, g, b;
            if (aWavelength >= 380 && aWavelength < 440)
            {
                r = -(aWavelength - 440) / (440 - 380);
                g = 0;
                b = 1;
            }
            else if (aWavelength >= 440 && aWavelength < 490)
            {
                r = 0;
                g = (aWavelength - 440) / (490 - 440);
                b = 1;
            }
            else if (aWavelength >= 490 && aWavelength < 510)
            {
                r = 0;
                g = 1;
                b = -(aWavelength - 510) / (510 - 490);
            }
            else if (aWavelength >= 510 && aWavelength < 580)
            {
                r = (aWavelength - 510) / (580 - 510);
                g = 1;
                b = 0;
            }
            else if (aWavelength >= 580 && aWavelength < 645)
            {
                r = 1;
                g = -(aWavelength - 645) / (645 - 580);
                b = 0;
            }
            else if (aWavelength >= 645 && aWavelength < 781)
            {
                r = 1;
                g = 0;
                b = 0;
            }
            else
            {
                r = 0;
                g = 0;
                b = 0;
            }
            double factor;
            if (aWavelength >= 380 && aWavelength < 420)
                factor = 0.3 + 0.7*(aWavelength - 380)/(420 - 380);
            else if (aWavelength >= 420 && aWavelength < 701)
                factor = 1.0;
            else if (aWavelength >= 701 && aWavelength < 781)
                factor = 0.3 + 0.7*(780 - aWavelength)/(780 - 700);
            else
                factor = 0;
            var rgb = new byte[3];
            // A zero channel skips Math.Pow and stays 0. The result cannot exceed 255, because r,
            // g, b and the factor never exceed 1.
            rgb[0] = (r == 0.0 ? (byte)0 : (byte) Math.Round(IntensityMax*Math.Pow(r*factor, Gamma)));
            rgb[1] = (g == 0.0 ? (byte)0 : (byte) Math.Round(IntensityMax*Math.Pow(g*factor, Gamma)));
            rgb[2] = (b == 0.0 ? (byte)0 : (byte) Math.Round(IntensityMax*Math.Pow(b*factor, Gamma)));
            return rgb;
        }

        /// <summary>
        /// Accepts alpha 0..255, hue 0..360 inclusive, and saturation and lighting 0..1; any other
        /// value throws ArgumentOutOfRangeException naming that parameter. Zero saturation returns
        /// a gray of lighting*255 whatever the hue.
        /// </summary>
        public static Color FromHsl(int alpha, float hue, float saturation, float lighting)
        {
            if (0 > alpha || 255 < alpha)
            {
                throw new ArgumentOutOfRangeException("alpha");
            }
            if (0f > hue || 360f < hue)
            {
                throw new ArgumentOutOfRangeException("hue");
            }
            if (0f > saturation || 1f < saturation)
            {
                throw new ArgumentOutOfRangeException("saturation");
            }
            if (0f > lighting || 1f < lighting)
            {
                throw new ArgumentOutOfRangeException("lighting");
            }

            if (0f == saturation)
            {
                return Color.FromArgb(alpha, Convert.ToInt32(lighting * 255), Convert.ToInt32(lighting * 255), Convert.ToInt32(lighting * 255));
            }

            float fMax, fMid, fMin;

            // fMax and fMin spread around lighting by the saturation; lighting 0.5 with saturation
            // 1 gives fMax 1 and fMin 0.
            if (0.5 < lighting)
            {
                fMax = lighting - (lighting*saturation) + saturation;
                fMin = lighting + (lighting*saturation) - saturation;
            }
            else
            {
                fMax = lighting + (lighting*saturation);
                fMin = lighting - (lighting*saturation);
            }

            // The sextant decides which channel takes the max, mid or min value, and hue becomes
            // an offset within its pair of sextants. For hue 90: sextant 1, 1.5 - 2 = -0.5, and
            // the odd branch gives fMid = fMin + 0.5*(fMax - fMin). Hue 300 and above is first
            // shifted by -360, so sextant 5 measures back from red.
            var iSextant = (int) Math.Floor(hue/60f);
            if (300f <= hue)
            {
                hue -= 360f;
            }

            hue /= 60f;
            hue -= 2f*(float) Math.Floor(((iSextant + 1f)%6f)/2f);
            if (0 == iSextant%2)
            {
                fMid = hue*(fMax - fMin) + fMin;
            }
            else
            {
                fMid = fMin - hue*(fMax - fMin);
            }

            // Convert.ToInt32 rounds to the nearest integer, sending ties to even.
            var iMax = Convert.ToInt32(fMax*255);
            var iMid = Convert.ToInt32(fMid*255);
            var iMin = Convert.ToInt32(fMin*255);

            // Sextant 0, and the 6 that hue exactly 360 produces, both fall to the default
            // red-major order.
            switch (iSextant)
            {
                case 1:
                    return Color.FromArgb(alpha, iMid, iMax, iMin);
                case 2:
                    return Color.FromArgb(alpha, iMin, iMax, iMid);
                case 3:
                    return Color.FromArgb(alpha, iMin, iMid, iMax);
                case 4:
                    return Color.FromArgb(alpha, iMid, iMin, iMax);
                case 5:
                    return Color.FromArgb(alpha, iMax, iMin, iMid);
                default:
                    return Color.FromArgb(alpha, iMax, iMid, iMin);
            }
        }
    }
}
