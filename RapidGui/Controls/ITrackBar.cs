using System;
using System.Windows.Forms;

namespace RapidGui.Controls
{
    /// <summary>
    /// Minimal track bar: an integer value within Minimum..Maximum, its step sizes and tick spacing.
    /// Scroll is raised when the user moves the thumb, ValueChanged on any change of Value.
    /// </summary>
    public interface ITrackBar
    {
        int Value { get; set; }
        event EventHandler ValueChanged;
        event EventHandler Scroll;
        int Minimum { get; set; }
        int Maximum { get; set; }
        int SmallChange { get; set; }
        int LargeChange { get; set; }
        int TickFrequency { get; set; }
    }

    /// <summary>
    /// Carries a lower and upper bound; nothing here enforces lower not exceeding upper.
    /// </summary>
    public class ValueRangeEvent
    {
        public decimal ValueLower;

        public decimal ValueUpper;
    }

    public class ValueEvent : EvlaLin.RapidEventsArgsBase
    {
        public decimal Value;
    }
}
