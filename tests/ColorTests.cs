/*
 * Checks colour helpers against exact expected values: a palette set on an 8bpp image and
 * recognised again, HSL and wavelength conversions, clamping of float colours into bytes, and a 2D
 * scale, offset and flip transform. The transform is applied through a GDI+ Matrix, then inverted,
 * and also through its own point methods. Each test builds its own inputs, so no state is shared.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using EvlaLin.ImageProcessing;
using EvlaLin.ImageProcessing.RapidColor;
using Xunit;

public class ColorTests
{
    [Fact]
    public void Palettes_LookupAndKeyOfAn8bppImage()
    {
        var image = ImageTools.CreateGrayscaleImage(4, 4);
        ImageTools.SetPalette(image, RapidColorPaletts.PaletteKeys.Jet);
        // The key is read back from the image's palette alone; a new Bitmap has the default 32bpp
        // ARGB format and no palette, so no key object comes back.
        Assert.Equal(RapidColorPaletts.PaletteKeys.Jet, RapidColorPaletts.GetPalletKey(image).Key);
        Assert.Null(RapidColorPaletts.GetPalletKey(new Bitmap(4, 4)));
    }

    [Fact]
    public void FromHslAndWavelengthsGiveKnownColours()
    {
        // Hue 120 with saturation 1 and lightness 0.5 gives pure green, while saturation 0 gives
        // mid gray 128 whatever the hue.
        Assert.Equal(Color.FromArgb(255, 0, 255, 0), ColorHelper.FromHsl(255, 120, 1, 0.5f));
        Assert.Equal(Color.FromArgb(128, 128, 128), ColorHelper.FromHsl(255, 0, 0, 0.5f));
        Assert.Equal(Color.FromArgb(255, 0, 0), ColorHelper.WaveLengthToColor(700));
        var rgb = ColorHelper.WaveLengthToRgb2(600);
        Assert.Equal(((byte)254, (byte)64, (byte)0), (rgb.Red, rgb.Green, rgb.Blue));
    }

    [Fact]
    public void RgbFloat_ClampsIntoTheByteRange()
    {
        var colour = new RgbFloat(2, -1, 0.5f);
        // Each channel is clamped and scaled by 255: 2 becomes 255, -1 becomes 0, and 0.5 gives
        // 127.5, which rounds to 128.
        Assert.Equal(Color.FromArgb(255, 0, 128), colour.GetColor());
        var rgb = colour.GetRgb();
        Assert.Equal(((byte)255, (byte)0, (byte)128), (rgb.Red, rgb.Green, rgb.Blue));
    }

    [Fact]
    public void TransFormation2D_PointThereAndBack()
    {
        var transform = new TransFormation2D { Scale = 2, OffsetX = 10, OffsetY = 5, FlipY = true };
        var points = new[] { new PointF(3, 4) };
        using (Matrix matrix = transform.TheMatrix)
        {
            matrix.TransformPoints(points);
            // Traced: (3, 4) scaled by 2 is (6, 8). Flipping Y gives -8, and the offsets give 6 +
            // 10 = 16 and -8 + 5 = -3.
            Assert.Equal(new PointF(16, -3), points[0]);
            // Inverting in place maps the moved point back, which the assert after the using block
            // checks once the matrix is disposed.
            matrix.Invert();
            matrix.TransformPoints(points);
        }
        Assert.Equal(new PointF(3, 4), points[0]);
        Assert.Equal(new PointF(3, 4), transform.InvScalePointF(transform.ScalePointF(new PointF(3, 4))));
    }
}
