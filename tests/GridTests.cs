/*
 * Tests the 2D grids ArrayF and ArrayD and the cubes ArrayF3D and ArrayD3D. It covers arithmetic,
 * rows and columns, masks, bitmap conversion, binary, text and raw file formats, slices, averages,
 * calibration steps and the byte-array helpers. The expected arrays follow the layout the asserts
 * show: x varies fastest, so the index is x + width * y, plus width * height * z for cubes.
 * GridFilesRoundTrip reuses one unique temp path, deleted in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EvlaLin;
using EvlaLin.Hyperspectral;
using EvlaLin.IO;
using EvlaLin.MathAndStats;
using Xunit;

public class GridTests
{
    // 2 x 2 grid, rows [1,2] and [3,4].
    static ArrayF Grid() => new ArrayF(2, 2, new float[] { 1, 2, 3, 4 });

    // The 4 x 3 x 2 cube of 0..23: value = x + 4y + 12z.
    static float[] Ramp(int n, float start = 0) { var d = new float[n]; for (int i = 0; i < n; i++) d[i] = start + i; return d; }
    static ArrayF3D CubeF() => new ArrayF3D(4, 3, 2, Ramp(24));
    static ArrayD3D CubeD() => new ArrayD3D(4, 3, 2, Array.ConvertAll(Ramp(24), v => (double)v));

    static string TempFile() => Path.Combine(Path.GetTempPath(), "grid_" + Guid.NewGuid().ToString("N"));

    [Fact]
    public void GridMathsRowsAndColumns()
    {
        ArrayF a = Grid();
        Assert.Equal(10f, a.Sum());
        Assert.Equal(2.5f, a.Average());
        Assert.Equal(4f, a[1, 1]);
        ArrayF.MinMax mm = a.GetMinMax();
        Assert.Equal(new[] { 1f, 4f }, new[] { mm.Min, mm.Max });
        // Row sums are 1 + 2 = 3 and 3 + 4 = 7; column sums are 1 + 3 = 4 and 2 + 4 = 6.
        Assert.Equal(new[] { 3f, 7f }, a.SumRows().Data);
        Assert.Equal(new[] { 4f, 6f }, a.SumColumns().Data);
        Assert.Equal(new[] { 3f, 4f }, a.GetRow(1).Data);
        Assert.Equal(new[] { 2f, 4f }, a.GetColumn(1).Data);
        Assert.Equal(new[] { 3f, 4f }, ArrayF.GetMaxInColumns(a).Data);
        // Column 0 holds 1 and 3, so its maximum is in row 1; row 1 holds 3 and 4, so its minimum
        // is at x 0.
        Assert.Equal(1, ArrayF.GetMaxInColumnIdx(a, 0));
        Assert.Equal(0, ArrayF.GetMinInRowIdx(a, 1));
        Assert.Equal(new[] { 1f, 4f, 9f, 16f }, a.SquareOfEachValue().Data);
        Assert.Equal(new[] { 1f, 2f }, new ArrayF(1, 2, new float[] { 1, 4 }).SquareRootOfEachValue().Data);
        Assert.Equal(new[] { 1f, 2f, 3f, 4f }, (-a).AbsOfEachValue().Data);
        // The vector (2, 3) multiplies each row element by element: 1*2, 2*3, 3*2 and 4*3.
        Assert.Equal(new[] { 2f, 6f, 6f, 12f }, ArrayF.MultVectorFWithEachRow(a, new ArrayF(2, 1, new float[] { 2, 3 }).GetRow(0)).Data);
        // Each VectorF becomes a column.
        Assert.Equal(new[] { 1f, 3f, 2f, 4f }, new ArrayF(new List<VectorF> { a.GetRow(0), a.GetRow(1) }).Data);
        // The value comes first and the column index second, so column 0 becomes 9 in both rows.
        a.SetColumn(9f, 0);
        Assert.Equal(new[] { 9f, 2f, 9f, 4f }, a.Data);
    }

    [Fact]
    public void SubGridsOperatorsAndMasks()
    {
        ArrayF a = Grid();
        // The rectangle at x 1, y 0, one wide and two high, picks column 1.
        Assert.Equal(new[] { 2f, 4f }, ArrayF.GetSubArray(a, new Rectangle(1, 0, 1, 2)).Data);
        ArrayF clone = ArrayF.Clone(a);
        clone[0] = 7f;
        // The clone has its own data, so writing to it leaves a unchanged.
        Assert.Equal(1f, a[0]);
        Assert.Equal(new[] { 2f, 4f, 6f, 8f }, (a + a).Data);
        Assert.Equal(new[] { 0.5f, 1f, 1.5f, 2f }, (a / 2f).Data);
        Assert.Equal(new[] { 0f, 0f, 1f, 1f }, (a > 2f).Data);
        Assert.Equal(new[] { 0f, 1f, 0f, 0f }, (a == 2f).Data);
        // Comparisons give 0 or 1 masks, and & keeps only 2, the one value strictly between 1 and
        // 3.
        Assert.Equal(new[] { 0f, 1f, 0f, 0f }, ((a > 1f) & (a < 3f)).Data);

        ArrayD d = new ArrayD(2, 2);
        d.Data[0] = 16; d.Data[3] = 4;
        // Only 16 and 4 exceed 3, so the mask sums to 2.
        Assert.Equal(2.0, (d > 3.0).Sum());
        ArrayD.SquareRootOfEachValue(d);
        // The square root works in place, giving 4 and 2, while / returns a new grid, which is why
        // d still holds 4 and 2 when it is converted next.
        Assert.Equal(new[] { 2.0, 0, 0, 1 }, (d / 2).Data);
        Assert.Equal(new[] { 4f, 0, 0, 2 }, ArrayD.ToArrayF(d).Data);
    }

    [Fact]
    public void BitmapRoundTrip()
    {
        ArrayF a = new ArrayF(3, 2, new float[] { 0, 50, 100, 150, 200, 255 });
        using (Bitmap bitmap = ArrayF.ArrayFToBitmap(a, 0f, 1f))
            Assert.Equal(a.Data, new ArrayF(bitmap).Data);
        // Scaled: min 0 -> 0, max 255 -> 255; clamped with offset 100 and scale 2.
        using (Bitmap scaled = ArrayF.GetBitmapScaled(a / 5f))
            Assert.Equal(a.Data, new ArrayF(scaled).Data);
        // Traced: each value has the offset subtracted, is multiplied by the scale, then clamped.
        // So 150 gives (150 - 100) * 2 = 100, 255 gives 310 and clamps to 255, and anything up to
        // 100 gives 0.
        using (Bitmap clamped = ArrayF.ArrayFToBitmapClamp(a, 100f, 2f))
            Assert.Equal(new[] { 0f, 0, 0, 100, 200, 255 }, new ArrayF(clamped).Data);
        using (Bitmap rgb = new Bitmap(2, 1, PixelFormat.Format24bppRgb))
        {
            // Only pixel 1 is coloured; the RGB split puts red first, while the BGR split reverses
            // the three channels.
            rgb.SetPixel(1, 0, Color.FromArgb(10, 20, 30));
            ArrayF[] rgbs = ArrayF.Bitmap2ArrayFsRGB(rgb);
            ArrayF[] bgrs = ArrayF.Bitmap2ArrayFsBGR(rgb);
            Assert.Equal(new[] { 10f, 20f, 30f }, new[] { rgbs[0][1], rgbs[1][1], rgbs[2][1] });
            Assert.Equal(new[] { 30f, 20f, 10f }, new[] { bgrs[0][1], bgrs[1][1], bgrs[2][1] });
        }
    }

    [Fact]
    public void GridFilesRoundTrip()
    {
        string path = TempFile();
        try
        {
            ArrayF a = new ArrayF(3, 2, new float[] { 1, 2, 3, 4, 5, 300 });
            ArrayF.WriteToBinaryFile(path, a);
            ArrayF b = ArrayF.LoadFromBinaryFile(path);
            Assert.Equal(new[] { 3, 2 }, new[] { b.Width, b.Height });
            Assert.Equal(a.Data, b.Data);

            // Mask bytes clamp to 255.
            ArrayF.WriteMaskToBinaryFile(path, a);
            // Written as mask bytes, 300 is clamped to 255 and the other values pass through.
            Assert.Equal(new[] { 1f, 2, 3, 4, 5, 255 }, ArrayF.LoadMaskFromBinaryFile(path).Data);

            a.SaveDataToTextFile(path);
            // Each value is followed by a comma, with one line per row.
            Assert.Equal("1,2,3," + Environment.NewLine + "4,5,300," + Environment.NewLine, File.ReadAllText(path));

            using (var stream = new MemoryStream())
            {
                // The BinaryFormatter round trip works only while ArrayF stays serializable.
                new BinaryFormatter().Serialize(stream, a);
                stream.Position = 0;
                Assert.Equal(a.Data, ((ArrayF)new BinaryFormatter().Deserialize(stream)).Data);
            }

            ArrayF3D.WriteToBinaryFile(path, CubeF());
            ArrayF3D f3 = ArrayF3D.LoadFromBinaryFile(path);
            Assert.Equal(new[] { 4, 3, 2 }, new[] { f3.Width, f3.Height, f3.Depth });
            Assert.Equal(CubeF().Data, f3.Data);

            ArrayD3D.WriteToBinaryFile(path, CubeD());
            Assert.Equal(CubeD().Data, ArrayD3D.LoadFromBinaryFile(path).Data);

            // Raw files carry no header: the depth comes from the file length.
            ArrayF3D.WriteToFloatFile(path, CubeF(), 7);
            // The file is 24 floats of 4 bytes, 96 bytes, with nothing else in it.
            Assert.Equal(96, new FileInfo(path).Length);
            // Traced: the depth is 96 / (4 * 3 * 4 bytes) = 2.
            f3 = ArrayF3D.ReadFromFloatFile(path, 4, 3);
            Assert.Equal(2, f3.Depth);
            Assert.Equal(CubeF().Data, f3.Data);

            ArrayD3D.WriteToDoubleFile(path, CubeD());
            // The same 24 values are read as 2 wide and 3 high, so the depth comes out as 24 / 6 =
            // 4 and the flat data is unchanged.
            ArrayD3D d3 = ArrayD3D.ReadFromDoubleFile(path, 2, 3);
            Assert.Equal(4, d3.Depth);
            Assert.Equal(CubeD().Data, d3.Data);

            File.WriteAllBytes(path, new byte[] { 1, 0, 2, 0, 0, 1, 4, 0 });
            // The bytes are read as little-endian 16-bit values, so (0, 1) is 256. As 2 x 1 the
            // four values make depth 2; as 2 x 2 they make depth 1.
            Assert.Equal(new[] { 1f, 2, 256, 4 }, ArrayF3D.ReadFromUint16File(path, 2, 1).Data);
            Assert.Equal(new[] { 1.0, 2, 256, 4 }, ArrayD3D.ReadFromUint16File(path, 2, 2).Data);

            // A missing file gives null rather than an exception.
            Assert.Null(ByteArrayHelper.FileToFloatArray(path + ".missing", 16));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void CubeSlicesAndAverages()
    {
        ArrayF3D f = CubeF();
        ArrayD3D d = CubeD();
        // Traced: 3 + 4 * 2 + 12 * 1 = 23.
        Assert.Equal(23f, f[3, 2, 1]);
        Assert.Equal(Ramp(12, 12), ArrayF3D.ToXyArrayF(f, 1).Data);
        Assert.Equal(new[] { 4f, 5, 6, 7, 16, 17, 18, 19 }, ArrayF3D.ToXzArrayF(f, 1).Data);
        // With z across and y down at x 1, the rows are (1, 13), (5, 17) and (9, 21).
        Assert.Equal(new[] { 1f, 13, 5, 17, 9, 21 }, ArrayF3D.ToZyArrayF(f, 1).Data);
        // At y 2 each row is one x with its two planes: (8, 20), (9, 21), and so on.
        Assert.Equal(new[] { 8f, 20, 9, 21, 10, 22, 11, 23 }, ArrayF3D.ToZxArrayF(f, 2).Data);
        // Averaging each pixel over both planes gives v + 6, so 6 to 17.
        Assert.Equal(Ramp(12, 6), ArrayF3D.ToXyAverageArrayF(f).Data);
        // Averaging plane 1 alone returns that plane, 12 to 23.
        Assert.Equal(Ramp(12, 12), ArrayF3D.ToXyAverageArrayF(f, 1, 1).Data);
        // Averaging each column over y 0, 4 and 8 gives the middle row, 4 to 7 and 16 to 19.
        Assert.Equal(new[] { 4f, 5, 6, 7, 16, 17, 18, 19 }, ArrayF3D.ToXzAverageArrayF(f).Data);
        // Averaging rows 1 and 2 gives (4 + 8) / 2 = 6 at x 0, z 0.
        Assert.Equal(new[] { 6f, 7, 8, 9, 18, 19, 20, 21 }, ArrayF3D.ToXzAverageArrayF(f, 1, 2).Data);
        // Each pixel holds v and v + 12: sample sd sqrt(72); each column x, x+4, x+8: sd 4.
        Assert.All(ArrayF3D.ToXyStandardDeviationArrayF(f, ArrayF3D.ToXyAverageArrayF(f)).Data, v => Assert.Equal(Math.Sqrt(72), v, 4));
        Assert.All(ArrayF3D.ToXzStandardDeviationArrayF(f, ArrayF3D.ToXzAverageArrayF(f)).Data, v => Assert.Equal(4f, v));
        // 17 and 18 are the values at x 1 and 2, at y 1 and z 1.
        Assert.Equal(new[] { 17f, 18 }, ArrayF3D.GetSubArrayF3D(f, 1, 2, 1, 1, 1, 1).Data);
        // In plane 1 only 21, 22 and 23 exceed 20, so three pixels are set.
        Assert.Equal(3f, ArrayF3D.ToXyArrayF(f > 20f, 1).Sum());
        Assert.Equal(Ramp(24, 1), (f + 1f).Data);

        Assert.Equal(Ramp(12, 6), ArrayD.ToArrayF(ArrayD3D.ToXyAverageArrayD(d)).Data);
        Assert.Equal(new[] { 6f, 7, 8, 9, 18, 19, 20, 21 }, ArrayD.ToArrayF(ArrayD3D.ToXzAverageArrayD(d, 1, 2)).Data);
        Assert.Equal(new[] { 1f, 13, 5, 17, 9, 21 }, ArrayD.ToArrayF(ArrayD3D.ToZyArrayD(d, 1)).Data);
        Assert.All(ArrayD3D.ToXzStandardDeviationArrayD(d, ArrayD3D.ToXzAverageArrayD(d)).Data, v => Assert.Equal(4.0, v, 10));

        // Mask on (x0, z0) and (x3, z1): row y averages 4y and 15 + 4y.
        ArrayF mask = new ArrayF(4, 2);
        mask[0, 0] = 1; mask[3, 1] = 1;
        // Traced for y 0: (0 + 15) / 2 = 7.5, where 15 is x 3 in plane 1.
        Assert.Equal(new[] { 7.5, 11.5, 15.5 }, ArrayF3D.GetAverageYForMask(f, mask).Data);
        Assert.Equal(new[] { 7.5, 11.5, 15.5 }, ArrayD3D.GetAverageYForMask(d, mask).Data);

        // The double cube reports 8 bytes per value.
        Assert.Contains(RapidNiceUnits.GetNiceByteString(24 * 8L), d.ToString());
    }

    [Fact]
    public void PreviewBitmaps()
    {
        // Depth wide, width tall; red from row 0, blue from row 2, each slice scaled on its own.
        using (Bitmap bitmap = ArrayD3D.ToBitmap(CubeD(), 0, 1, 2))
        {
            Assert.Equal(new Size(2, 4), bitmap.Size);
            // Pixel (1, 3) is x 3 in plane 1, the largest value of each slice used, so it is
            // white; pixel (0, 0) is the smallest, so black.
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(1, 3).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
        }
        using (Bitmap bitmap = ArrayF3D.ToBitmap(CubeF(), 0, 1, 2))
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(1, 3).ToArgb());
        using (Bitmap bitmap = ArrayD3D.ToBitmapScaled(CubeD(), 0, 0, 2, 0f, 255f))
            Assert.Equal(Color.FromArgb(12, 12, 20).ToArgb(), bitmap.GetPixel(1, 0).ToArgb());
    }

    [Fact]
    public void CalibrationSteps()
    {
        // Dark frame subtraction, then flat field division, on every plane.
        ArrayF3D f = CubeF();
        ArrayF3D.XySubArrayF(f, new ArrayF(4, 3, 1f));
        ArrayF3D.XyDivArrayF(f, new ArrayF(4, 3, 2f));
        // Each value becomes (v - 1) / 2, starting from -0.5.
        Assert.Equal(Array.ConvertAll(Ramp(24, -1), v => v / 2), f.Data);
        ArrayF3D.XyMultArrayF(f, new ArrayF(4, 3, 2f));
        // An x-by-z image applied to every row y: add 1, then scale plane 1 by 10.
        ArrayF3D.XzAddArrayF(f, new ArrayF(4, 2, 1f));
        ArrayF xz = new ArrayF(4, 2, 1f);
        for (int x = 0; x < 4; x++) xz[x, 1] = 10f;
        ArrayF3D.XzMultArrayF(f, xz);
        // Multiplying by 2 undoes the division and adding 1 restores v, so f[1, 1, 0] = 1 + 4 = 5
        // and f[1, 1, 1] = 17 * 10 = 170.
        Assert.Equal(5f, f[1, 1, 0]);
        Assert.Equal(170f, f[1, 1, 1]);
        ArrayF3D.XzDivArrayF(f, xz);
        Assert.Equal(CubeF().Data, f.Data);
        ArrayF3D.XzSubArrayF(f, new ArrayF(4, 2, 1f));
        // Dividing undoes the scaling exactly, and the final subtraction leaves v - 1 throughout.
        Assert.Equal(Ramp(24, -1), f.Data);

        ArrayD3D d = CubeD();
        ArrayD dark = new ArrayD(4, 2);
        dark.Data[1] = 5;
        ArrayD3D.XzSubArrayD(d, dark);
        // The dark value 5 sits at x 1, z 0 and is subtracted on every row of plane 0: 1 - 5 = -4
        // and 9 - 5 = 4, while x 0 keeps 0 and 8.
        Assert.Equal(new[] { 0.0, -4, 8, 4 }, new[] { d[0, 0, 0], d[1, 0, 0], d[0, 2, 0], d[1, 2, 0] });
    }

    [Fact]
    public void GpsCharacterSet()
    {
        byte[] gps = ByteArrayHelper.GetLookup(ByteArrayHelper.CharSets.Gps);
        // Every byte of the ASCII sentence, including the checksum star and CR LF, must be in the
        // GPS lookup; one byte of 0xF8 or a zero byte fails the check.
        Assert.True(ByteArrayHelper.DoesByteArrayContainOnly(System.Text.Encoding.ASCII.GetBytes("$GPGGA,123519,4807.038,N*47\r\n"), gps));
        Assert.False(ByteArrayHelper.DoesByteArrayContainOnly(new byte[] { 36, 0xF8, 71 }, gps));
        Assert.False(ByteArrayHelper.DoesByteArrayContainOnly(new byte[] { 0 }, gps));
    }
}
