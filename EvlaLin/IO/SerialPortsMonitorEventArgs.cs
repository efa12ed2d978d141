namespace EvlaLin.IO
{
    /// <summary>
    /// Raised by SerialPortsMonitor when a serial port appears or goes away.
    /// </summary>
    public class SerialPortsMonitorEventArgs : RapidEventsArgsBase
    {
        public enum EventTypes
        {
            /// <summary>
            /// The port has appeared.
            /// </summary>
            ComPortAdded,

            /// <summary>
            /// The port has gone away.
            /// </summary>
            ComPortRemoved
        }

        /// <summary>
        /// The port that appeared or went away.
        /// </summary>
        public ComPortInfo TheComPortInfo;

        public SerialPortsMonitorEventArgs(EventTypes anEventType)
        {
            TheEventType = anEventType;
        }

        public EventTypes TheEventType { get; }

        public override string ToString()
        {
            return "[" + RapidMessenger.GetTimeStampString(_theMessageTime) + "]  [" + TheEventType + "]: " + TheComPortInfo;
        }
    }
}
