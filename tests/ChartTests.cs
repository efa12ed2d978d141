/*
 * xUnit tests of ChartHelpers that build charts, add data through each AddDataToChart overload and
 * check the resulting points, the Y axis each series uses, the X-axis ends after
 * RecalculateAxesScale and the time-axis label format. XY reads back one point as [x, y] and F
 * builds a VectorF from floats. The shared "WinForms" collection keeps xUnit from running these
 * tests in parallel with the others in that collection.
 */
using System;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;
using EvlaLin.Charts;
using EvlaLin.MathAndStats;
using OpenTK;
using Xunit;

[Collection("WinForms")]
public class ChartTests
{
    static double[] XY(Chart aChart, string aSeries, int anIndex)
    {
        DataPoint p = aChart.Series[aSeries].Points[anIndex];
        return new[] { p.XValue, p.YValues[0] };
    }

    static VectorF F(params float[] someValues)
    {
        var v = new VectorF(someValues.Length);
        someValues.CopyTo(v.Data, 0);
        return v;
    }

    [Fact]
    public void EachOverloadAddsXYToTheNamedSeries()
    {
        Chart chart = ChartHelpers.CreateChart("t");
        Assert.Equal("ChartArea", chart.ChartAreas.Single().Name);
        ChartHelpers.AddDataToChart(chart, new[] { new Vector2(1, 2) }, "v2");
        ChartHelpers.AddDataToChart(chart, new[] { new Vector2(3, 4) }, "v2");
        ChartHelpers.AddDataToChart(chart, new[] { new Vector2d(1, 2) }, "v2d");
        ChartHelpers.AddDataToChart(chart, new double[] { 1 }, new ushort[] { 2 }, "us");
        ChartHelpers.AddDataToChart(chart, new double[] { 1 }, F(2), "dF");
        ChartHelpers.AddDataToChart(chart, new[] { 1 }, F(2), "iF");
        ChartHelpers.AddDataToChart(chart, F(1), F(2), "FF");
        // For a single vector, point 1 being (1, 2) shows that the X value is the element's index
        // and the Y value its content; the same holds for d, whose element 1 is 2.
        ChartHelpers.AddDataToChart(chart, F(9, 2), "F");
        var d = new VectorD(2);
        d[1] = 2;
        ChartHelpers.AddDataToChart(chart, d, "D");
        ChartHelpers.AddTimeDataToChart(chart, new double[] { 1, 5 }, new double[] { 2 }, "t");
        // Nine names are used, so the second "v2" call appends to the existing series instead of
        // adding one, which gives "v2" its two points.
        Assert.Equal(9, chart.Series.Count);
        Assert.Equal(2, chart.Series["v2"].Points.Count);
        Assert.Equal(new double[] { 3, 4 }, XY(chart, "v2", 1));
        foreach (string name in new[] { "v2", "v2d", "us", "dF", "iF", "FF", "t" })
            Assert.Equal(new double[] { 1, 2 }, XY(chart, name, 0));
        Assert.Equal(new double[] { 1, 2 }, XY(chart, "F", 1));
        Assert.Equal(new double[] { 1, 2 }, XY(chart, "D", 1));
        // Two X values with one Y value give one point, so an X without a matching Y is not
        // plotted.
        Assert.Single(chart.Series["t"].Points);
    }

    [Fact]
    public void SecondAxisFlag()
    {
        Chart chart = ChartHelpers.CreateChart("t");
        Series first = ChartHelpers.AddDataToChart(chart, F(1), "first");
        Series second = ChartHelpers.AddDataToChart(chart, F(1), "second", onSecondaryYaxis: true);
        Assert.Equal(AxisType.Primary, first.YAxisType);
        Assert.Equal(AxisType.Secondary, second.YAxisType);
        // Putting a series on the secondary axis also turns on AxisY2.
        Assert.Equal(AxisEnabled.True, chart.ChartAreas[0].AxisY2.Enabled);
    }

    [Fact]
    public void RecalculateAxesScaleFitsTheData()
    {
        Chart chart = ChartHelpers.CreateChart("t");
        ChartHelpers.AddDataToChart(chart, new[] { new Vector2d(2, 5), new Vector2d(4, 1) }, "a");
        ChartHelpers.AddDataToChart(chart, new[] { new Vector2d(-1, 3), new Vector2d(3, 9) }, "b");
        ChartHelpers.RecalculateAxesScale(chart);
        Axis x = chart.ChartAreas[0].AxisX, y = chart.ChartAreas[0].AxisY;
        // The X ends are fixed to -1 and 4, the span of both series' X values (2, 4, -1, 3), while
        // the Y axis stays NaN and so automatic; passing false clears the X ends back to NaN.
        Assert.Equal(new double[] { -1, 4 }, new[] { x.Minimum, x.Maximum });
        Assert.True(double.IsNaN(y.Minimum));
        ChartHelpers.RecalculateAxesScale(chart, false);
        Assert.True(double.IsNaN(x.Minimum) && double.IsNaN(x.Maximum));
    }

    [Fact]
    public void RecalculateAxesScaleWithNoPointsOrAnEmptySeries()
    {
        Chart chart = ChartHelpers.CreateChart("t");
        // With no points the X ends stay NaN and nothing throws; later an empty series does not
        // change the 2 to 4 span of "a".
        ChartHelpers.RecalculateAxesScale(chart);
        Assert.True(double.IsNaN(chart.ChartAreas[0].AxisX.Minimum));
        ChartHelpers.AddDataToChart(chart, new[] { new Vector2d(2, 5), new Vector2d(4, 1) }, "a");
        chart.Series.Add("empty");
        ChartHelpers.RecalculateAxesScale(chart);
        Assert.Equal(new double[] { 2, 4 }, new[] { chart.ChartAreas[0].AxisX.Minimum, chart.ChartAreas[0].AxisX.Maximum });
    }

    [Fact]
    public void TimeAxisFormatFollowsTheSpan()
    {
        DateTime start = new DateTime(2024, 1, 1, 12, 0, 0);
        // Builds a chart with two times aSpan apart, fits the axes, lets the time scale adjust and
        // returns the X label format.
        string Format(TimeSpan aSpan)
        {
            Chart chart = ChartHelpers.CreateChart("t");
            double[] times = ChartHelpers.TicksToChartTimes(new[] { start.Ticks, (start + aSpan).Ticks });
            ChartHelpers.AddTimeDataToChartTime(chart, times, new double[] { 1, 2 });
            ChartHelpers.RecalculateAxesScale(chart);
            ChartHelpers.AutoChangeTimeAxisScale(chart);
            return chart.ChartAreas[0].AxisX.LabelStyle.Format;
        }
        // Chart times are OLE Automation dates, as ToOADate gives them.
        Assert.Equal(start.ToOADate(), ChartHelpers.TicksToChartTimes(new[] { start.Ticks })[0]);
        Assert.Equal("HH:mm:ss", Format(TimeSpan.FromMinutes(2)));
        Assert.Equal("HH:mm", Format(TimeSpan.FromHours(5)));
        Assert.Equal("dd/MM/yyyy", Format(TimeSpan.FromDays(30)));
    }
}
