using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using EvlaLin.ImageProcessing.RapidColor;

namespace EvlaLin.ImageProcessing
{
    /// <summary>
    /// Bitmap helpers: grayscale 8bpp images, copies, palettes and writing one trace as a column
    /// of a trace history image.
    /// </summary>
    public static class ImageTools
    {
        /// <summary>
        /// A new 8bpp indexed bitmap with the gray palette, so pixel value v shows as (v, v, v).
        /// </summary>
        public static Bitmap CreateGrayscaleImage(int width, int height)
        {
            var aR = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            SetPalette(aR, RapidColorPaletts.PaletteKeys.Gray);
            return aR;
        }

        /// <summary>
        /// A converting copy in aFormat (a non-indexed format), drawn pixel for pixel.
        /// </summary>
        public static Bitmap Clone(Bitmap aSource, PixelFormat aFormat)
        {
            var aR = new Bitmap(aSource.Width, aSource.Height, aFormat);
            using (var g = Graphics.FromImage(aR))
                g.DrawImage(aSource, new Rectangle(0, 0, aSource.Width, aSource.Height));
            return aR;
        }

        /// <summary>
        /// A copy in the same format. A deep copy owns its pixels (and palette) outright, so it
        /// lives on after the source is disposed or changed.
        /// </summary>
        public static Bitmap Clone(this Bitmap aSource, bool aDeepCopy)
        {
            if (!aDeepCopy)
                return (Bitmap)aSource.Clone();
            var rect = new Rectangle(0, 0, aSource.Width, aSource.Height);
            var aR = new Bitmap(aSource.Width, aSource.Height, aSource.PixelFormat);
            if ((aSource.PixelFormat & PixelFormat.Indexed) != 0)
                aR.Palette = aSource.Palette;
            BitmapData src = aSource.LockBits(rect, ImageLockMode.ReadOnly, aSource.PixelFormat);
            BitmapData dst = aR.LockBits(rect, ImageLockMode.WriteOnly, aSource.PixelFormat);
            var buffer = new byte[src.Stride * src.Height];
            Marshal.Copy(src.Scan0, buffer, 0, buffer.Length);
            Marshal.Copy(buffer, 0, dst.Scan0, buffer.Length);
            aR.UnlockBits(dst);
            aSource.UnlockBits(src);
            return aR;
        }

        /// <summary>
        /// Writes the palette of aKey into an indexed image. Image.Palette hands out a copy, so
        /// the copy is filled and assigned back.
        /// </summary>
        public static void SetPalette(Bitmap anImage, RapidColorPaletts.PaletteKeys aKey)
        {
            System.Drawing.Imaging.ColorPalette palette = anImage.Palette;
            Color[] colors = RapidColorPaletts.GetColorPalette(aKey).Palette;
            for (int i = 0; i < palette.Entries.Length && i < colors.Length; i++)
                palette.Entries[i] = colors[i];
            anImage.Palette = palette;
        }

        public static void CopyColorPalette(Bitmap aSource, Bitmap aDest)
        {
            aDest.Palette = aSource.Palette;
        }

        /// <summary>
        /// Writes aLine as column aLineIndex of an 8bpp image, aLine[i] into row i.
        /// </summary>
        public static void WriteLineDataIntoImage(Bitmap anImage, byte[] aLine, int aLineIndex)
            => WriteColumn(anImage, aLine.Length, aLineIndex, i => aLine[i]);

        /// <summary>
        /// As the byte overload, with each value scaled from [aMin, aMax] to 0..255 and clamped.
        /// </summary>
        public static void WriteLineDataIntoImage(Bitmap anImage, ushort[] aLine, int aLineIndex, float aMin, float aMax)
            => WriteColumn(anImage, aLine.Length, aLineIndex, i => ToByte(aLine[i], aMin, aMax));

        public static void WriteLineDataIntoImage(Bitmap anImage, int[] aLine, int aLineIndex, float aMin, float aMax)
            => WriteColumn(anImage, aLine.Length, aLineIndex, i => ToByte(aLine[i], aMin, aMax));

        public static void WriteLineDataIntoImage(Bitmap anImage, float[] aLine, int aLineIndex, float aMin, float aMax)
            => WriteColumn(anImage, aLine.Length, aLineIndex, i => ToByte(aLine[i], aMin, aMax));

        static byte ToByte(float aValue, float aMin, float aMax)
        {
            return (byte)((int)((aValue - aMin) * 255 / (aMax - aMin))).Clamp(0, 255);
        }

        static unsafe void WriteColumn(Bitmap anImage, int aLength, int aColumn, Func<int, byte> aValueAt)
        {
            BitmapData data = anImage.LockBits(new Rectangle(0, 0, anImage.Width, anImage.Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            byte* pPixel = (byte*)data.Scan0.ToPointer() + aColumn;
            for (int i = 0; i < aLength; i++, pPixel += data.Stride)
                (*pPixel) = aValueAt(i);
            anImage.UnlockBits(data);
        }
    }
}
