using System;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using OpenTK;
using EvlaLin.MathAndStats;

namespace EvlaLin.Charts
{
    /// <summary>
    /// Static class containing functions, to make manipulation and creation of charts easier.
    /// </summary>
    public static class ChartHelpers
    {
        /// <summary>
        /// Create a new chart, for displaying data.
        /// </summary>
        /// <param name="aChartTitle">Title of the Chart</param>
        /// <param name="dockLegendInsideChart">Determines if the chart legend should be display within the chart or outputted outside.</param>
        /// <param name="anAxisYIsStartedFromZero">Determines if the y-Axis scale must always intersect with the x-Axis at zero. If false the range of axis will be the maximum and minimum of data contained within the chart.</param>
        /// <returns>A chart new chart with the specified parameters.</returns>
        public static Chart CreateChart(string aChartTitle, bool dockLegendInsideChart = false, bool anAxisYIsStartedFromZero = true)
        {
            Chart chart = new Chart
            {
                Dock = System.Windows.Forms.DockStyle.Fill
            };

            ChartArea chartArea1 = new ChartArea
            {
                CursorX = { Interval = 0, IsUserEnabled = true, IsUserSelectionEnabled = true },
                CursorY = { Interval = 0, IsUserEnabled = true, IsUserSelectionEnabled = true },
                Name = @"ChartArea"
            };

            // This holds only until one of the AddDataToChart overloads runs, because they set
            // this back to false.
            chartArea1.AxisY.IsStartedFromZero = anAxisYIsStartedFromZero;
            chart.ChartAreas.Add(chartArea1);
            // Dock Fill makes the Location and Size set below ineffective once the chart is placed
            // in a parent control.
            chart.Dock = System.Windows.Forms.DockStyle.Fill;

            // legend

            Legend legend1 = new Legend
            {
                Name = "Legend",
            };

            if (dockLegendInsideChart)
            {
                // These settings are the same as the ones in DockLegendInside, so both ways put
                // the legend inside the area on the right.
                legend1.Position.Auto = true;
                legend1.IsDockedInsideChartArea = true;
                legend1.Docking = Docking.Right;
                // This name must match the chart area name given above, or the legend is not
                // docked to it.
                legend1.DockedToChartArea = "ChartArea";
                legend1.IsDockedInsideChartArea = true;
            }
            chart.Legends.Add(legend1);

            chart.Location = new Point(383, 3);
            chart.Name = "linePlot";
            chart.Size = new Size(460, 291);
            chart.TabIndex = 1;
            chart.Text = @"graph ";

            // title

            Title title1 = new Title
            {
                Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0))),
                Name = "Title",
                Text = aChartTitle
            };
            chart.Titles.Add(title1);

            return chart;
        }

        /// <summary>
        /// Set the axis titles for a chart.
        /// Pass null as an axis title for it not to be changed.
        /// </summary>
        /// <param name="aChart">The chart to change</param>
        /// <param name="xAxisTitle">New x-Axis title for the chart, (Null to not update).</param>
        /// <param name="yAxisTitle">New y-Axis title for the chart, (Null to not update).</param>
        /// <param name="y2AxisTitle">New secondary y-Axis title for the chart.</param>
        public static void AxisTitles(Chart aChart, string xAxisTitle = null, string yAxisTitle = null, string y2AxisTitle = null)
        {
            if (xAxisTitle != null)
            {
                // Titles apply only to the first chart area. A null argument leaves that axis
                // title as it is.
                aChart.ChartAreas[0].AxisX.Title = xAxisTitle;
            }

            if (yAxisTitle != null)
            {
                aChart.ChartAreas[0].AxisY.Title = yAxisTitle;
            }

            if (y2AxisTitle != null)
            {
                aChart.ChartAreas[0].AxisY2.Title = y2AxisTitle;
            }
        }

        /// <summary>
        /// Convert an array of utc ticks, into and array of times valid for displaying in a chart.
        /// </summary>
        /// <param name="theUtcTicks">Ticks to convert to time.</param>
        /// <returns></returns>
        public static double[] TicksUtcToChartTimes(long[] theUtcTicks)
        {
            // An empty input array gives an empty output array. Each output element matches the
            // input at the same index.
            double[] times = new double[theUtcTicks.Length];

            DateTime time;
            for (int i = 0; i < theUtcTicks.Length; i++)
            {   // turn ticks into datetime objects
                // Ticks are read as UTC and then moved to the local time zone, so the chart shows
                // wall-clock time. ToOADate then returns days as a double, where the fraction is
                // the time of day; for example, local noon gives a fraction of .5.
                time = new DateTime(theUtcTicks[i], DateTimeKind.Utc);
                time = time.ToLocalTime(); // conver to local time
                times[i] = time.ToOADate();
            }
            return times;
        }

        /// <summary>
        /// Convert an array of ticks into an array of times, valid for display in a chart. NOT Utc Ticks!
        /// </summary>
        /// <param name="theTicks">Ticks to convert into times.</param>
        /// <returns></returns>
        public static double[] TicksToChartTimes(long[] theTicks)
        {
            double[] times = new double[theTicks.Length];

            for (int i = 0; i < theTicks.Length; i++)
            {   // turn ticks into datetime objects
                // No time zone shift happens here, because the ticks keep an unspecified kind.
                // Passing UTC ticks would show them offset from local time.
                times[i] = new DateTime(theTicks[i]).ToOADate();
            }
            return times;
        }

        /// <summary>
        ///  Add a new line series of data to the chart.
        ///  Some default style and formatting is applied.
        /// </summary>
        /// <param name="aChart">Chart to ad the data to.</param>
        /// <param name="dataPoints">Data points to add.</param>
        /// <param name="aSeriesName">Name of the data series (or label).</param>
        /// <param name="aSeriesType">Line, Bar, Area
        ///     etc see  SeriesChartType
        /// </param>
        /// <param name="aLineTickness">Thickness of the line to use.</param>
        public static void AddDataToChart(Chart aChart, Vector2[] dataPoints, string aSeriesName = "Series1", SeriesChartType aSeriesType = SeriesChartType.FastLine, int aLineTickness = 1)
        {   // see if the series exists in the chart
            // The series is looked up by name, so a second call with the same name appends points
            // to it and overwrites its width and chart type.
            if (aChart.Series.FindByName(aSeriesName) == null)
                aChart.Series.Add(aSeriesName);

            aChart.ChartAreas[0].AxisX.RoundAxisValues();
            // Each add turns off zero-based axes, which overrides the anAxisYIsStartedFromZero
            // choice made in CreateChart.
            aChart.ChartAreas[0].AxisY.IsStartedFromZero = false;
            aChart.ChartAreas[0].AxisX.IsStartedFromZero = false;

            Series ser = aChart.Series[aSeriesName];
            ser.BorderWidth = aLineTickness;
            ser.ChartType = aSeriesType;
            
            // Each point is added in order, and an empty array leaves the series without new
            // points.
            foreach (var data in dataPoints)
                ser.Points.AddXY(data.X, data.Y);
        }

        /// <summary>
        ///  Add a new line series of data to the chart.
        ///  Some default style and formatting is applied.
        /// </summary>
        /// <param name="aChart">Chart to ad the data to.</param>
        /// <param name="aXs">Values for the X Axis</param>
        /// <param name="aYs">Values for the Y Axis</param>
        /// <param name="aSeriesName">Name of the data series (or label).</param>
        /// <param name="aSeriesType">Line, Bar, Area
        ///     etc see  SeriesChartType
        /// </param>
        /// <param name="aLineTickness">Thickness of the line to use.</param>
        /// <returns>The newley created series</returns>
        public static Series AddDataToChart(
            Chart aChart,
            double[] aXs,
            ushort[] aYs,
            string aSeriesName = "Series1",
            SeriesChartType aSeriesType = SeriesChartType.FastLine,
            int aLineTickness = 1)
        {
            // see if the series exists in the chart
            if (aChart.Series.FindByName(aSeriesName) == null)
                aChart.Series.Add(aSeriesName);

            aChart.ChartAreas[0].AxisX.RoundAxisValues();
            aChart.ChartAreas[0].AxisY.IsStartedFromZero = false;
            aChart.ChartAreas[0].AxisX.IsStartedFromZero = false;

            // add the line series
            Series ser = aChart.Series[aSeriesName];
            ser.BorderWidth = aLineTickness;
            ser.ChartType = aSeriesType;

            // then add the data to it
            for (int i = 0; i < aXs.Length; i++)            
                ser.Points.AddXY(aXs[i], aYs[i]);

            return ser;
        }

        /// <summary>
        ///  Add a new line series of data to the chart.
        ///  Some default style and formatting is applied.
        /// </summary>
        /// <param name="aChart">Chart to ad the data to.</param>
        /// <param name="aXs">Values for the X Axis</param>
        /// <param name="aYs">Values for the Y Axis</param>
        /// <param name="aSeriesName">Name of the data series (or label).</param>
        /// <param name="aSeriesType">Line, Bar, Area
        ///     etc see  SeriesChartType
        /// </param>
        /// <param name="aLineTickness">Thickness of the line to use.</param>
        /// <returns>The newly created series</returns>
        public static Series AddDataToChart(
            Chart aChart,
            double[] aXs,
            VectorF aYs,
            string aSeriesName = "Series1",
            SeriesChartType aSeriesType = SeriesChartType.FastLine,
            int aLineTickness = 1)
        {
            // see if the series exists in the chart
            if (aChart.Series.FindByName(aSeriesName) == null)
                aChart.Series.Add(aSeriesName);

            aChart.ChartAreas[0].AxisX.RoundAxisValues();
            aChart.ChartAreas[0].AxisY.IsStartedFromZero = false;
            aChart.ChartAreas[0].AxisX.IsStartedFromZero = false;

            // add the line series
            Series ser = aChart.Series[aSeriesName];
            ser.BorderWidth = aLineTickness;
            ser.ChartType = aSeriesType;

            // then add the data to it
            for (int i = 0; i < aXs.Length; i++)
                ser.Points.AddXY(aXs[i], aYs[i]);

            return ser;
        }

        /// <summary>
        ///  Add a new line series of data to the chart.
        ///  Some default style and formatting is applied.
        /// </summary>
        /// <param name="aChart">Chart to ad the data to.</param>
        /// <param name="dataPoints">Data points to add.</param>
        /// <param name="aSeriesName">Name of the data series (or label).</param>
        /// <param name="aSeriesType">Line, Bar, Area
        ///     etc see  SeriesChartType
        /// </param>
        /// <param name="aLineTickness">Thickness of the line to use.</param>
        public static void AddDataToChart(Chart aChart, Vector2d[] dataPoints, string aSeriesName = "Series1", SeriesChartType aSeriesType = SeriesChartType.FastLine, int aLineTickness = 1)
        {   // see if the series exists in the chart
            if (aChart.Series.FindByName(aSeriesName) == null)
                aChart.Series.Add(aSeriesName);

            aChart.ChartAreas[0].AxisX.RoundAxisValues();
            aChart.ChartAreas[0].AxisY.IsStartedFromZero = false;
            aChart.ChartAreas[0].AxisX.IsStartedFromZero = false;

            Series ser = aChart.Series[aSeriesName];
            ser.BorderWidth = aLineTickness;
            ser.ChartType = aSeriesType;

            foreach (var data in dataPoints)
                ser.Points.AddXY(data.X, data.Y);
        }

        /// <summary>
        /// Add a new Series of data to a Chart.
        /// Some default style and formatting is applied.
        /// </summary>
        /// <param name="aChart">Chart to ad the data to.</param>
        /// <param name="xValues">Data that will appear on the x axis.</param>
        /// <param name="yValues">Data that will appear on the y axis</param>
        /// <param name="aSeriesName">Name of the data series (or label).</param>
        /// <param name="aSeriesType">Line, Bar, Area
        ///     etc see  SeriesChartType
        /// </param>
        /// <param name="aLineTickness">Thickness of the line to use.</param>
        /// <param name="aFormatterX">Format to display the x values in see docs</param>
        /// <returns>The newly created series</returns>
        public static Series AddTimeDataToChart(
            Chart aChart,
            double[] xValues,
            double[] yValues,
            string aSeriesName = "Series1",
            SeriesChartType aSeriesType = SeriesChartType.FastLine,
            int aLineTickness = 1,
            string aFormatterX = ""
            )
        {
            // see if the series exists in the chart
            if (aChart.Series.FindByName(aSeriesName) == null)
                aChart.Series.Add(aSeriesName);

            // add the line series
            Series ser = aChart.Series[aSeriesName];

            if (!string.IsNullOrEmpty(aFormatterX))
            {
                // The label format belongs to the axis rather than the series, so the latest
                // non-empty formatter applies to all series in the area.
                aChart.ChartAreas[0].AxisX.LabelStyle.Format = aFormatterX;
            }

            aChart.ChartAreas[0].AxisY.IsStartedFromZero = false;

            ser.BorderWidth = aLineTickness;
            ser.ChartType = aSeriesType;

            // use the length of the shorter data set
            int lengthToUse = Math.Min(yValues.Length, xValues.Length);
            for (int i = 0; i < lengthToUse; i++)
                ser.Points.AddXY(xValues[i], yValues[i]);

            return ser;
        }

        /// <summary>
        ///  Add a line series of data to the chart. The X axis will be capable of being bound to a datetime 
        ///  Format to displaye can specify if needed.
        /// </summary>
        /// <param name="aChart">Chart to add the data to.</param>
        /// <param name="timePoints">Time points to show on the x axis. double representaion of global.ToOADate()</param>
        /// <param name="dataPoints">Data points to add, in the same order as the time points.</param>
        /// <param name="aSeriesName">Name of the data series (or label).</param>
        /// <param name="aSeriesType">Line, Bar, Area
        ///     etc see  SeriesChartType
        /// </param>
        /// <param name="aLineTickness">Thickness of the line to use.</param>
        /// <param name="aFormatTime">Format string to use for the time</param>
        /// <returns></returns>
        public static Series AddTimeDataToChartTime(Chart aChart,
            double[] timePoints,
            double[] dataPoints,
            string aSeriesName = "Series1",
            SeriesChartType aSeriesType = SeriesChartType.FastLine,
            int aLineTickness = 1,
            string aFormatTime = "mm:ss.fff")
        {
            // see if the series exists in the chart
            if (aChart.Series.FindByName(aSeriesName) == null)
                aChart.Series.Add(aSeriesName);

            // add the line series
            Series ser = aChart.Series[aSeriesName];

            // X values are treated as OLE automation dates, such as those from
            // TicksUtcToChartTimes or TicksToChartTimes.
            ser.XValueType = ChartValueType.DateTime;
            if (!string.IsNullOrEmpty(aFormatTime))
            {
                // The format is set on the shared X axis, so it applies to every series in the
                // first chart area.
                aChart.ChartAreas[0].AxisX.LabelStyle.Format = aFormatTime;
            }

            aChart.ChartAreas[0].AxisY.IsStartedFromZero = false;

            ser.BorderWidth = aLineTickness;
            ser.ChartType = aSeriesType;

            // use the length of the shorter array
            int lengthToUse = Math.Min(dataPoints.Length, timePoints.Length);
            for (int i = 0; i < lengthToUse; i++)
                ser.Points.AddXY(timePoints[i], dataPoints[i]);

            return ser;
        }

        /// <summary>
        ///   Add a new Series of data to the chart.
        ///   Some default style and formatting is applied
        /// </summary>
        /// <param name="aChart">Chart to ad the data to.</param>
        /// <param name="dataPointsY">Data points to add.</param>
        /// <param name="aSeriesName">Name of the data series (or label)</param>
        /// <param name="aSeriesType">Line, Bar, Area
        ///     etc see  SeriesChartType
        /// </param>
        /// <param name="onSecondaryYaxis">If set to True, the series will use the secondary Y Axis</param>
        /// <param name="aLineTickness">Thickness of the line to use.</param>
        /// <returns>The newly created series.</returns>
        public static Series AddDataToChart(Chart aChart, VectorD dataPointsY, string aSeriesName = "Series1", SeriesChartType aSeriesType = SeriesChartType.FastLine, bool onSecondaryYaxis = false, int aLineTickness = 1)
        {
            // The X values are built from VectorD.GetLinearVector with the Y length, so both
            // vectors passed on have the same length.
            VectorD dataPointsX = VectorD.GetLinearVector(dataPointsY.Length, 0);
            return AddDataToChart(aChart, dataPointsX, dataPointsY, aSeriesName, aSeriesType, onSecondaryYaxis, aLineTickness);
        }

        /// <summary>
        ///   Add a new Series of data to the chart.
        ///   Some default style and formatting is applied
        /// </summary>
        /// <param name="aChart">Chart to ad the data to.</param>
        /// <param name="dataPointsY">Data points to add.</param>
        /// <param name="aSeriesName">Name of the data series (or label)</param>
        /// <param name="aSeriesType">Line, Bar, Area
        ///     etc see  SeriesChartType
        /// </param>
        /// <param name="onSecondaryYaxis">If set to True, the series will use the secondary Y Axis</param>
        /// <param name="aLineTickness">Thickness of the line to use.</param>
        /// <returns>The newly created series</returns>
        public static Series AddDataToChart(Chart aChart, VectorF dataPointsY, string aSeriesName = "Series1", SeriesChartType aSeriesType = SeriesChartType.FastLine, bool onSecondaryYaxis = false, int aLineTickness = 1)
        {
            // The X values are built from VectorF.GetLinearVector with the Y length, so both
            // vectors passed on have the same length.
            VectorF dataPointsX = VectorF.GetLinearVector(dataPointsY.Length, 0);
            return AddDataToChart(aChart, dataPointsX, dataPointsY, aSeriesName, aSeriesType, onSecondaryYaxis, aLineTickness);
        }


        /// <summary>
        /// Add a new Series of data to a Chart.
        /// Some default style and formatting is applied.
        /// </summary>
        /// <param name="aChart">Chart to ad the data to.</param>
        /// <param name="dataPointsX">Data points for the x axis.</param>
        /// <param name="dataPointsY">Data points for the Y axis.</param>
        /// <param name="aSeriesName">Name of the data series (or label).</param>
        /// <param name="aSeriesType">Line, Bar, Area
        ///     etc see  SeriesChartType
        /// </param>
        /// <param name="onSecondaryYaxis">If set to True, the series will use the secondary Y Axis</param>
        /// <param name="aLineTickness">Thickness of the line to use.</param>
        /// <returns>The newly created series</returns>
        public static Series AddDataToChart(Chart aChart, VectorD dataPointsX, VectorD dataPointsY, string aSeriesName = "Series1", SeriesChartType aSeriesType = SeriesChartType.FastLine, bool onSecondaryYaxis = false, int aLineTickness = 1)
        {   // see if the series exists in the chart
            if (aChart.Series.FindByName(aSeriesName) == null)
                aChart.Series.Add(aSeriesName);

            aChart.ChartAreas[0].AxisX.RoundAxisValues();
            aChart.ChartAreas[0].AxisY.IsStartedFromZero = false;
            aChart.ChartAreas[0].AxisX.IsStartedFromZero = false;

            Series ser = aChart.Series[aSeriesName];
            ser.BorderWidth = aLineTickness;

            if (onSecondaryYaxis)
            {
                // Enabling the secondary axis is never undone here. Once any series uses it, it
                // stays shown for the chart area.
                aChart.ChartAreas[0].AxisY2.Enabled = AxisEnabled.True;
                ser.YAxisType = AxisType.Secondary;
            }

            ser.ChartType = aSeriesType;

            // The loop runs over the X data, so dataPointsY must hold at least as many elements.
            for (int i = 0; i < dataPointsX.Data.Length; i++)
            {
                ser.Points.AddXY(dataPointsX[i], dataPointsY[i]);
            }

            return ser;
        }

        /// <summary>
        /// Add a new Series of data to a Chart.
        /// Some default style and formatting is applied.
        /// </summary>
        /// <param name="aChart">Chart to ad the data to.</param>
        /// <param name="dataPointsX">Data points for the x axis.</param>
        /// <param name="dataPointsY">Data points for the Y axis.</param>
        /// <param name="aSeriesName">Name of the data series (or label).</param>
        /// <param name="aSeriesType">Line, Bar, Area
        ///     etc see  SeriesChartType
        /// </param>
        /// <param name="onSecondaryYaxis">If set to True, the series will use the secondary Y Axis</param>
        /// <param name="aLineTickness">Thickness of the line to use.</param>
        /// <returns>The newly created series</returns>
        public static Series AddDataToChart(Chart aChart, VectorF dataPointsX, VectorF dataPointsY, string aSeriesName = "Series1", SeriesChartType aSeriesType = SeriesChartType.FastLine, bool onSecondaryYaxis = false, int aLineTickness = 1)
        {   // see if the series exists in the chart
            if (aChart.Series.FindByName(aSeriesName) == null)
                aChart.Series.Add(aSeriesName);

            aChart.ChartAreas[0].AxisX.RoundAxisValues();
            aChart.ChartAreas[0].AxisY.IsStartedFromZero = false;
            aChart.ChartAreas[0].AxisX.IsStartedFromZero = false;

            Series ser = aChart.Series[aSeriesName];
            ser.BorderWidth = aLineTickness;

            if (onSecondaryYaxis)
            {
                aChart.ChartAreas[0].AxisY2.Enabled = AxisEnabled.True;
                ser.YAxisType = AxisType.Secondary;
            }

            ser.ChartType = aSeriesType;

            // The loop runs over the X data, so dataPointsY must hold at least as many elements.
            for (int i = 0; i < dataPointsX.Data.Length; i++)
            {
                ser.Points.AddXY(dataPointsX[i], dataPointsY[i]);
            }

            return ser;
        }

        /// <summary>
        /// Add a new Series of data to a Chart.
        /// Some default style and formatting is applied.
        /// </summary>
        /// <param name="aChart">Chart to ad the data to.</param>
        /// <param name="dataPointsX">Data points for the x axis.</param>
        /// <param name="dataPointsY">Data points for the Y axis.</param>
        /// <param name="aSeriesName">Name of the data series (or label).</param>
        /// <param name="aSeriesType">Line, Bar, Area
        ///     etc see  SeriesChartType
        /// </param>
        /// <param name="onSecondaryYaxis">If set to True, the series will use the secondary Y Axis</param>
        /// <param name="aLineTickness">Thickness of the line to use.</param>
        /// <returns>The newly created series</returns>
        public static Series AddDataToChart(Chart aChart, int[] dataPointsX, VectorF dataPointsY, string aSeriesName = "Series1", SeriesChartType aSeriesType = SeriesChartType.FastLine, bool onSecondaryYaxis = false, int aLineTickness = 1)
        {   // see if the series exists in the chart
            if (aChart.Series.FindByName(aSeriesName) == null)
                aChart.Series.Add(aSeriesName);

            aChart.ChartAreas[0].AxisX.RoundAxisValues();
            aChart.ChartAreas[0].AxisY.IsStartedFromZero = false;
            aChart.ChartAreas[0].AxisX.IsStartedFromZero = false;

            Series ser = aChart.Series[aSeriesName];
            ser.BorderWidth = aLineTickness;

            if (onSecondaryYaxis)
            {
                aChart.ChartAreas[0].AxisY2.Enabled = AxisEnabled.True;
                ser.YAxisType = AxisType.Secondary;
            }

            ser.ChartType = aSeriesType;

            // The loop runs over the int array, so dataPointsY must hold at least as many
            // elements.
            for (int i = 0; i < dataPointsX.Length; i++)
            {
                ser.Points.AddXY(dataPointsX[i], dataPointsY[i]);
            }

            return ser;
        }

        /// <summary>
        ///  Change the thickness of the lines on a chart.
        /// </summary>
        /// <param name="aChart">Chart to change.</param>
        /// <param name="aLineTickness">New Line thickness to use.</param>
        public static void ChangeLineThickness(Chart aChart, int aLineTickness)
        {
            // The thickness applies to every series already present, but series added later get
            // their own width.
            foreach (var ser in aChart.Series)
            {
                ser.BorderWidth = aLineTickness;
            }
        }

        /// <summary>
        ///  Resize the axes of a chart, so that all data can be seen.
        ///  Called to recalculate the axis scale eg scale axes to fit data points
        /// </summary>
        /// <param name="aChart">Chart to recalculate scales for.</param>
        /// <param name="xAxisTight">Determines if the xaxis should be resized so that it is just big enough to display all the data. Otherwise the x and y scale will dynamically resized</param>
        public static void RecalculateAxesScale(Chart aChart, bool xAxisTight = true)
        {
            if (xAxisTight == true)
            {
                // look for the max and min data points so that the axes fit to the data
                DataPoint maxPoint = null;
                DataPoint minPoint = null;
                // The axis limits span the smallest and largest X value across all series in the
                // chart.
                foreach (var series in aChart.Series)
                {
                    var maxp = series.Points.FindMaxByValue("X");
                    var minp = series.Points.FindMinByValue("X");
                    // A series without points has no max or min and adds nothing to the limits.
                    if (maxp == null)
                        continue;

                    if (maxPoint == null)
                        maxPoint = maxp;
                    else if (maxp.XValue > maxPoint.XValue)
                        maxPoint = maxp;

                    if (minPoint == null)
                        minPoint = minp;
                    else if (minp.XValue < minPoint.XValue)
                        minPoint = minp;
                }

                foreach (var chartArea in aChart.ChartAreas)
                {
                    // The same X limits are applied to every chart area, even though they were
                    // found across all series.
                    // With no points at all the X limits go back to automatic scaling (NaN).
                    chartArea.AxisX.Minimum = minPoint == null ? Double.NaN : minPoint.XValue;
                    chartArea.AxisX.Maximum = maxPoint == null ? Double.NaN : maxPoint.XValue;
                    // NaN returns the Y limits to automatic scaling, so Y fits whatever X range is
                    // shown.
                    chartArea.AxisY.Minimum = Double.NaN;
                    chartArea.AxisY.Maximum = Double.NaN;
                    // Turning off the margin makes the data touch both ends of the X axis with no
                    // padding.
                    chartArea.AxisX.IsMarginVisible = false;

                    chartArea.RecalculateAxesScale();
                }
            }
            else
            {
                foreach (var chartArea in aChart.ChartAreas)
                {
                    // NaN clears any fixed X and Y limits, so both axes scale automatically to the
                    // data.
                    chartArea.AxisX.Minimum = Double.NaN;
                    chartArea.AxisX.Maximum = Double.NaN;
                    chartArea.AxisY.Minimum = Double.NaN;
                    chartArea.AxisY.Maximum = Double.NaN;
                    chartArea.AxisX.IsMarginVisible = false;
                    chartArea.RecalculateAxesScale();
                }
            }
        }

        /// <summary>
        /// Specific some propetuies of the chart legends to position the chart outside the legend. Ie display the legend on the right of the chart
        /// </summary>
        /// <param name="aChart">The chart to modify</param>
        public static void DockLegendInside(Chart aChart)
        {// this function sets the chart legend to appear inside the chartarea on the right
            foreach (var legend in aChart.Legends)
            {
                legend.Position.Auto = true;
                legend.IsDockedInsideChartArea = true;
                legend.Docking = Docking.Right;
                // Docking only works on charts whose area is named "ChartArea", which is the name
                // CreateChart uses.
                legend.DockedToChartArea = "ChartArea";
                legend.IsDockedInsideChartArea = true;
            }
        }

        /// <summary>
        /// Auto change the axis scale for any data using a datetime as datavalues and that are bound to the x axis
        /// </summary>
        /// <param name="aChart">Chart to change the axis scaling for</param>
        public static void FixTimeAxisScale(Chart aChart)
        {
            // subscribe to our event handlers
            aChart.AxisViewChanged += chart_AxisViewChanged;
            // Customize is raised before the chart is drawn, so the format is refreshed even when
            // the view has not changed. The handlers are static, so calling this twice on one
            // chart runs each update twice.
            aChart.Customize += chart_Customize;
        }

        /// <summary>
        /// The sender must be a Chart. This holds because FixTimeAxisScale only subscribes charts.
        /// </summary>
        private static void chart_AxisViewChanged(object sender, ViewEventArgs e)
        {
            AutoChangeTimeAxisScale((Chart)sender);
        }

        private static void chart_Customize(object sender, EventArgs e)
        {
            AutoChangeTimeAxisScale((Chart)sender);
        }

        /// <summary>
        /// /// Auto change the axis scale for any data using a datetime as datavalues and that are bound to the x axis
        /// </summary>
        /// <param name="chart">Chart to change the axis scaling for</param>
        public static void AutoChangeTimeAxisScale(Chart chart)
        {
            DateTime min;
	        DateTime max;
            // Only the first chart area's X view is used to pick the label format.
            double dMax = chart.ChartAreas[0].AxisX.ScaleView.ViewMaximum;
            double dMin = chart.ChartAreas[0].AxisX.ScaleView.ViewMinimum;
	        // A view limit that is NaN falls back to OA date zero, so the span is measured against
	        // that day.
	        if (Double.IsNaN(dMax))
	        {
                max = DateTime.FromOADate(0);
	        }
	        else
	        {
                max = DateTime.FromOADate(dMax);
	        }
	        if (Double.IsNaN(dMin))
	        {
                min = DateTime.FromOADate(0);
	        }
	        else
	        {
                min = DateTime.FromOADate(dMin);
	        }

            // The span between the view limits picks the label format. The first matching band
            // wins, so the bands must stay in ascending order. For example, a view that is 0.5
            // days wide is 12 hours, which is over 300 seconds but under 23 hours, so it uses
            // "HH:mm".
            TimeSpan diff = max - min;
            if (diff.TotalMilliseconds < 1000)
            {
                chart.ChartAreas[0].AxisX.LabelStyle.Format = "HH:mm:ss.fff";
            }
            else if (diff.TotalSeconds < 300)
            {
                chart.ChartAreas[0].AxisX.LabelStyle.Format = "HH:mm:ss";
            }
            else if (diff.TotalHours < 23)
            {
                chart.ChartAreas[0].AxisX.LabelStyle.Format = "HH:mm";
            }
            else if (diff.TotalDays < 8)
            {
                chart.ChartAreas[0].AxisX.LabelStyle.Format = "dd/MM/yyyy HH";
            }
            else
            {
                chart.ChartAreas[0].AxisX.LabelStyle.Format = "dd/MM/yyyy";
            }
        }
    }
}
