// Stand-in for the data series of System.Windows.Forms.DataVisualization (Mono ships it as an empty shell).
// Written from ChartHelpers, its only caller: only the types and members it calls. A series holds its
// points and settings as the helpers set them.
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Series : ChartNamedElement
    {
        public DataPointCollection Points { get; } = new DataPointCollection();
        public int BorderWidth { get; set; }
        public SeriesChartType ChartType { get; set; }
        public AxisType YAxisType { get; set; }
        public ChartValueType XValueType { get; set; }
    }

    public class DataPoint
    {
        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }

        public double XValue { get; }
        public double[] YValues { get; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        public void AddXY(double xValue, double yValue)
        {
            Add(new DataPoint(xValue, yValue));
        }

        /// <summary>
        /// The first point with the largest value, "X" for the X value and any other name for the
        /// first Y value; null for no points.
        /// </summary>
        public DataPoint FindMaxByValue(string aValueName)
        {
            return this.OrderByDescending(p => Value(p, aValueName)).FirstOrDefault();
        }

        /// <summary>
        /// As FindMaxByValue, for the smallest value.
        /// </summary>
        public DataPoint FindMinByValue(string aValueName)
        {
            return this.OrderBy(p => Value(p, aValueName)).FirstOrDefault();
        }

        private static double Value(DataPoint aPoint, string aValueName)
        {
            return aValueName == "X" ? aPoint.XValue : aPoint.YValues[0];
        }
    }

    public enum SeriesChartType
    {
        FastLine
    }

    public enum AxisType
    {
        Primary,
        Secondary
    }

    public enum ChartValueType
    {
        Auto,
        DateTime
    }
}
