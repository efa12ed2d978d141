// Stand-in for the chart areas and axes of System.Windows.Forms.DataVisualization (Mono ships it as an empty shell).
// Written from ChartHelpers, its only caller: only the types and members it calls. An axis holds its
// settings and, after RecalculateAxesScale, the range of the data it shows.
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class ChartArea : ChartNamedElement
    {
        public Cursor CursorX { get; } = new Cursor();
        public Cursor CursorY { get; } = new Cursor();
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Axis AxisY2 { get; } = new Axis();

        /// <summary>
        /// The chart this area was added to.
        /// </summary>
        internal Chart Chart { get; set; }

        /// <summary>
        /// Fits the automatic range of each axis to the data: the X values of every series of the
        /// chart for AxisX, and the Y values of the series on the primary or secondary Y axis for
        /// AxisY and AxisY2.
        /// </summary>
        public void RecalculateAxesScale()
        {
            IEnumerable<Series> series = Chart.Series;
            AxisX.Fit(series.SelectMany(s => s.Points).Select(p => p.XValue));
            AxisY.Fit(series.Where(s => s.YAxisType == AxisType.Primary).SelectMany(s => s.Points).Select(p => p.YValues[0]));
            AxisY2.Fit(series.Where(s => s.YAxisType == AxisType.Secondary).SelectMany(s => s.Points).Select(p => p.YValues[0]));
        }
    }

    public class Cursor
    {
        public double Interval { get; set; }
        public bool IsUserEnabled { get; set; }
        public bool IsUserSelectionEnabled { get; set; }
    }

    public class Axis
    {
        private bool _roundAxisValues;
        private double _autoMinimum = double.NaN;
        private double _autoMaximum = double.NaN;

        public Axis()
        {
            ScaleView = new AxisScaleView(this);
        }

        public string Title { get; set; }
        public bool IsStartedFromZero { get; set; }
        public AxisEnabled Enabled { get; set; }
        public bool IsMarginVisible { get; set; }
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public AxisScaleView ScaleView { get; }

        /// <summary>
        /// A fixed lower end of the axis; NaN leaves it to RecalculateAxesScale.
        /// </summary>
        public double Minimum { get; set; } = double.NaN;

        /// <summary>
        /// A fixed upper end of the axis; NaN leaves it to RecalculateAxesScale.
        /// </summary>
        public double Maximum { get; set; } = double.NaN;

        /// <summary>
        /// From now on the automatic range is widened to whole numbers.
        /// </summary>
        public void RoundAxisValues()
        {
            _roundAxisValues = true;
        }

        /// <summary>
        /// The shown range: the fixed ends where set, else the automatic range of the last fit.
        /// </summary>
        internal double ShownMinimum => double.IsNaN(Minimum) ? _autoMinimum : Minimum;
        internal double ShownMaximum => double.IsNaN(Maximum) ? _autoMaximum : Maximum;

        /// <summary>
        /// Sets the automatic range to span the values (NaN for none), taking in zero when the axis
        /// starts from zero.
        /// </summary>
        internal void Fit(IEnumerable<double> someValues)
        {
            List<double> values = someValues.ToList();
            _autoMinimum = values.Count == 0 ? double.NaN : values.Min();
            _autoMaximum = values.Count == 0 ? double.NaN : values.Max();
            if (IsStartedFromZero)
            {
                _autoMinimum = Math.Min(0, _autoMinimum);
                _autoMaximum = Math.Max(0, _autoMaximum);
            }
            if (_roundAxisValues)
            {
                _autoMinimum = Math.Floor(_autoMinimum);
                _autoMaximum = Math.Ceiling(_autoMaximum);
            }
        }
    }

    /// <summary>
    /// The visible part of an axis. Nothing zooms here, so the view is the axis's shown range.
    /// </summary>
    public class AxisScaleView
    {
        private readonly Axis _axis;

        internal AxisScaleView(Axis anAxis)
        {
            _axis = anAxis;
        }

        public double ViewMinimum => _axis.ShownMinimum;
        public double ViewMaximum => _axis.ShownMaximum;
    }

    public class LabelStyle
    {
        public string Format { get; set; }
    }

    public enum AxisEnabled
    {
        Auto,
        True
    }
}
