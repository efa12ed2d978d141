/*
 * Holds a color as three floats with an adjustable input range. It converts to byte RGB or Color
 * by linear rescaling with clamping, and multiplies colors channel by channel. GetCalFactors
 * derives per-channel gains that bring measured values up to a gamma-encoded target, and these can
 * be applied with the * operator.
 */
using System;
using System.Drawing;

namespace EvlaLin.ImageProcessing.RapidColor
{
    public class RgbFloat
    {
        public float Blue;
        public float Green;
        private float minVal;
        public float Red;
        /// <summary>
        /// The MinVal..MaxVal range maps onto 0..255 and defaults to 0..1. MinVal must differ from
        /// MaxVal, because their difference is the divisor.
        /// </summary>
        private float maxVal = 1.0f;

        public RgbFloat()
        {
        }

        public RgbFloat(float red, float green, float blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public float MinVal
        {
            get { return minVal; }
            set { minVal = value; }
        }

        public float MaxVal
        {
            get { return maxVal; }
            set { maxVal = value; }
        }

        /// <summary>
        /// With the default range, Red 0.5 gives 127.5, which Math.Round sends to 128 (ties to
        /// even), and Red 1.2 gives 306, which is clamped to 255.
        /// </summary>
        public Rgb GetRgb()
        {
            var range = maxVal - minVal;

            var rgb = new Rgb();
            var fVal = (Red - minVal)/range*255.0f;
            rgb.Red = (byte) Math.Round(fVal.Clamp(0.0f, 255.0f));
            fVal = (Green - minVal)/range*255.0f;
            rgb.Green = (byte) Math.Round(fVal.Clamp(0.0f, 255.0f));
            fVal = (Blue - minVal)/range*255.0f;
            rgb.Blue = (byte) Math.Round(fVal.Clamp(0.0f, 255.0f));

            return rgb;
        }

        /// <summary>
        /// Same mapping as GetRgb, returned as an opaque Color.
        /// </summary>
        public Color GetColor()
        {
            var range = maxVal - minVal;
            var fVal = (Red - minVal) / range * 255.0f;
            var r = (byte)Math.Round(fVal.Clamp(0.0f, 255.0f));
            fVal = (Green - minVal) / range * 255.0f;
            var g = (byte)Math.Round(fVal.Clamp(0.0f, 255.0f));
            fVal = (Blue - minVal) / range * 255.0f;
            var b = (byte)Math.Round(fVal.Clamp(0.0f, 255.0f));

            return Color.FromArgb(r, g, b);
        }

        public override string ToString()
        {
            return "[" + Red.ToString("F4") + "," + Green.ToString("F4") + "," + Blue.ToString("F4") + "]";
        }

        /// <summary>
        /// The result carries the default range, not the operands' MinVal and MaxVal.
        /// </summary>
        public static RgbFloat operator *(RgbFloat a, RgbFloat b)
        {
            return new RgbFloat(a.Red*b.Red, a.Green*b.Green, a.Blue*b.Blue);
        }

        /// <summary>
        /// The target is 255 times percentReflectance to the power 1/2.2, and each factor is the
        /// target divided by the measured channel. For 0.18, the target is about 117.0, so a
        /// measured Red of 100 gets factor 1.17. A zero channel gives an infinite factor.
        /// </summary>
        public static RgbFloat GetCalFactors(RgbFloat colVals, float percentReflectance)
        {
            var calFactors = new RgbFloat();
            var gammaReflectance = 0xFF;
            var maxGammaReflectance = (float) Math.Pow(percentReflectance, 1.0/2.2) * gammaReflectance;

            var calFactor = maxGammaReflectance;
            calFactors.Red = calFactor/colVals.Red;
            calFactors.Green = calFactor/colVals.Green;
            calFactors.Blue = calFactor/colVals.Blue;

            return calFactors;
        }
    }
}
