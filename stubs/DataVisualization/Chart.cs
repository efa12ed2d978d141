// Stand-in for the chart control of System.Windows.Forms.DataVisualization (Mono ships it as an empty shell).
// Written from ChartHelpers, its only caller: only the types and members it calls. It holds areas,
// series, legends and titles as the helpers set them and draws nothing beyond a plain Control.
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart : Control
    {
        public Chart()
        {
            ChartAreas = new ChartAreaCollection(this);
        }

        public ChartAreaCollection ChartAreas { get; }
        public SeriesCollection Series { get; } = new SeriesCollection();
        public NamedElementCollection<Legend> Legends { get; } = new NamedElementCollection<Legend>();
        public NamedElementCollection<Title> Titles { get; } = new NamedElementCollection<Title>();

        /// <summary>
        /// Raised when the user zooms or scrolls an axis view.
        /// </summary>
        public event EventHandler<ViewEventArgs> AxisViewChanged;

        /// <summary>
        /// Raised before the chart is drawn.
        /// </summary>
        public event EventHandler Customize;

        protected override void OnPaint(PaintEventArgs e)
        {
            Customize?.Invoke(this, EventArgs.Empty);
            base.OnPaint(e);
        }
    }

    public class ViewEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Base of the chart's named parts, so that their collections can find them by name.
    /// </summary>
    public class ChartNamedElement
    {
        public string Name { get; set; }
    }

    public class NamedElementCollection<T> : Collection<T> where T : ChartNamedElement
    {
        /// <summary>
        /// The first element with this name, or null.
        /// </summary>
        public T FindByName(string aName)
        {
            foreach (T element in this)
                if (element.Name == aName)
                    return element;
            return null;
        }

        public T this[string aName]
        {
            get { return FindByName(aName); }
        }
    }

    public class SeriesCollection : NamedElementCollection<Series>
    {
        public Series Add(string aName)
        {
            Series series = new Series { Name = aName };
            Add(series);
            return series;
        }
    }

    /// <summary>
    /// Tells each added area its chart, whose series it scales its axes to.
    /// </summary>
    public class ChartAreaCollection : NamedElementCollection<ChartArea>
    {
        private readonly Chart _chart;

        internal ChartAreaCollection(Chart aChart)
        {
            _chart = aChart;
        }

        protected override void InsertItem(int index, ChartArea item)
        {
            item.Chart = _chart;
            base.InsertItem(index, item);
        }
    }

    public class Legend : ChartNamedElement
    {
        public ElementPosition Position { get; } = new ElementPosition();
        public bool IsDockedInsideChartArea { get; set; }
        public Docking Docking { get; set; }
        public string DockedToChartArea { get; set; }
    }

    public class ElementPosition
    {
        public bool Auto { get; set; }
    }

    public enum Docking
    {
        Right
    }

    public class Title : ChartNamedElement
    {
        public Font Font { get; set; }
        public string Text { get; set; }
    }
}
