using System.Windows.Forms;

namespace RapidGui.Controls
{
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
