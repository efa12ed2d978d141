/*
 * Checks binary morphology filters on small 8bpp images, written and read as rows of '#' and '.'.
 * It covers single-pass dilate and erode with the default kernel, multi-pass filters compared with
 * repeated single passes, and the kernel-size check in every constructor. Gray and Rows address
 * pixels through LockBits and the row stride.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using EvlaLin.ImageProcessing;
using ImageProcessing;
using ImageProcessing.MorphFilter;
using Xunit;

public class FilterTests
{
    // An 8bpp gray image of the given rows, 255 where a row has '#'.
    static Bitmap Gray(params string[] aRows)
    {
        var image = ImageTools.CreateGrayscaleImage(aRows[0].Length, aRows.Length);
        var data = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
        for (int y = 0; y < aRows.Length; y++)
            for (int x = 0; x < aRows[y].Length; x++)
                Marshal.WriteByte(data.Scan0, y * data.Stride + x, aRows[y][x] == '#' ? (byte)255 : (byte)0);
        image.UnlockBits(data);
        return image;
    }

    static string[] Rows(Bitmap anImage)
    {
        var data = anImage.LockBits(new Rectangle(Point.Empty, anImage.Size), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
        var rows = new string[anImage.Height];
        for (int y = 0; y < anImage.Height; y++)
            for (int x = 0; x < anImage.Width; x++)
                rows[y] += Marshal.ReadByte(data.Scan0, y * data.Stride + x) == 255 ? '#' : '.';
        anImage.UnlockBits(data);
        return rows;
    }

    [Fact]
    public void DilateGrowsAPixelToItsKernelAndErodeIgnoresNeighboursOutsideTheImage()
    {
        var dilated = new DilateBinary().Apply(Gray(".....", ".#...", ".....", "....."));
        // The single pixel at (1, 1) grows into the 3 x 3 block from (0, 0) to (2, 2).
        Assert.Equal(new[] { "###..", "###..", "###..", "....." }, Rows(dilated));
        // Eroding that block keeps (0, 0), (1, 0), (0, 1) and (1, 1), whose neighbours inside the
        // image are all set; (2, y) loses because (3, y) is clear, and row 2 loses because row 3
        // is clear.
        Assert.Equal(new[] { "##...", "##...", ".....", "....." }, Rows(new ErodeBinary().Apply(dilated)));
    }

    [Fact]
    public void MultiPassFiltersEqualRepeatedSinglePasses()
    {
        // The image has holes at (2, 2) and (3, 6) and a lone pixel at (9, 7), so two dilations
        // fill and grow them while two erosions widen the holes and drop the lone pixel.
        var image = Gray("######......", "######......", "##.###......", "######......", "######......",
            "######......", "###.##......", "######...#..", "######......");
        IImageFilter dilate = new DilateBinary(), erode = new ErodeBinary();
        var dilated = Rows(dilate.Apply(dilate.Apply(image)));
        var eroded = Rows(erode.Apply(erode.Apply(image)));
        Assert.Equal(dilated, Rows(new MultiDilateBinary(2).Apply(image)));
        Assert.Equal(dilated, Rows(new MultiDilateBinaryMainlyBlack(2).Apply(image)));
        Assert.Equal(eroded, Rows(new MultiErodeBinary(2).Apply(image)));
        Assert.Equal(eroded, Rows(new MultiErodeBinaryMainlyBlack(2).Apply(image)));
    }

    [Theory]
    [InlineData(1, 3)]
    [InlineData(4, 3)]
    [InlineData(3, 27)]
    public void KernelSidesMustBeOddFrom3To25(int aRows, int aColumns)
    {
        var kernel = new short[aRows, aColumns];
        Assert.Throws<ArgumentException>(() => new DilateBinary(kernel));
        Assert.Throws<ArgumentException>(() => new ErodeBinary(kernel));
        Assert.Throws<ArgumentException>(() => new MultiDilateBinary(kernel, 1));
        Assert.Throws<ArgumentException>(() => new MultiErodeBinary(kernel, 1));
        Assert.Throws<ArgumentException>(() => new MultiDilateBinaryMainlyBlack(kernel, 1));
        Assert.Throws<ArgumentException>(() => new MultiErodeBinaryMainlyBlack(kernel, 1));
        // A 25 x 3 kernel is at both accepted bounds and must construct without throwing.
        new DilateBinary(new short[25, 3]);
    }
}
