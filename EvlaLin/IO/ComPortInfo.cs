using System.Collections.Generic;
using System.Management;

namespace EvlaLin.IO
{
    /// <summary>
    /// Name and description of one serial port, as Windows Management Instrumentation lists it.
    /// Also compares two of them by name, so it serves as its own IEqualityComparer.
    /// </summary>
    public class ComPortInfo : IEqualityComparer<ComPortInfo>
    {
        /// <summary>
        /// Name to open the port by, e.g. "COM3".
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// What the port is, e.g. "USB Serial Port".
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A fixed entry stays in the monitor's list when the port goes away.
        /// </summary>
        public bool Fixed { get; set; }

        /// <summary>
        /// The serial ports present, from the Win32_SerialPort class.
        /// </summary>
        public static List<ComPortInfo> GetComPortsInfo()
        {
            var result = new List<ComPortInfo>();
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort"))
            {
                foreach (ManagementObject port in searcher.Get())
                    result.Add(new ComPortInfo { Name = port["DeviceID"].ToString(), Description = port["Description"].ToString() });
            }
            return result;
        }

        public bool Equals(ComPortInfo x, ComPortInfo y)
        {
            return x?.Name == y?.Name;
        }

        public int GetHashCode(ComPortInfo obj)
        {
            return obj.Name?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Name + " - " + Description;
        }
    }
}
