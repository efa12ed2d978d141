// Stand-in for Windows Management Instrumentation (System.Management), which Mono only declares
// (its searchers and watchers throw NotImplementedException). It holds the types and members that
// EvlaLin's SerialPortsMonitor and ComPortInfo use, answered from the serial ports of this machine
// as SerialPort.GetPortNames lists them (/dev/ttyS*, /dev/ttyUSB*, /dev/ttyACM*):
// - the Win32_SerialPort and Win32_PnPEntity queries give one object per port, with DeviceID (the
//   port name), Description (what kind of port) and Caption ("Description (port name)"); the WHERE
//   part of a query is not evaluated, as on Windows it only picks the working serial ports out of
//   all devices, and this stand-in knows nothing but serial ports;
// - an event watcher looks at the ports every WithinInterval and raises EventArrived when a port
//   has appeared (__InstanceCreationEvent) or gone (__InstanceDeletionEvent); on Windows the
//   monitor asks for the USB device events that come with a port appearing or going.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Impersonate
    }

    public enum AuthenticationLevel
    {
        Default
    }

    /// <summary>
    /// How to connect to WMI; kept, as there is nothing to log on to here.
    /// </summary>
    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementPath
    {
        public ManagementPath(string aPath)
        {
            Path = aPath;
        }

        public string Path { get; set; }
    }

    /// <summary>
    /// The WMI namespace to query; always this machine's.
    /// </summary>
    public class ManagementScope
    {
        public ManagementScope()
        {
        }

        public ManagementScope(string aPath)
        {
            Path = new ManagementPath(aPath);
        }

        public ManagementPath Path { get; set; }
        public ConnectionOptions Options { get; set; } = new ConnectionOptions();

        /// <summary>
        /// Nothing to connect to: the ports are read from this machine when a query runs.
        /// </summary>
        public void Connect()
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string aQueryString)
        {
            QueryString = aQueryString;
        }

        public string QueryString { get; set; }
    }

    /// <summary>
    /// An event query; EventClassName says whether creations or deletions are watched.
    /// </summary>
    public class WqlEventQuery
    {
        public string EventClassName { get; set; }
        public TimeSpan WithinInterval { get; set; }
        public string Condition { get; set; }
    }

    /// <summary>
    /// A WMI object: its properties by name.
    /// </summary>
    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string aPropertyName] => Properties[aPropertyName];
    }

    public class ManagementObject : ManagementBaseObject
    {
        /// <summary>
        /// The object of the serial port aPortName; a port is described by its kind of device.
        /// </summary>
        internal static ManagementObject ForSerialPort(string aPortName)
        {
            string description = aPortName.StartsWith("/dev/ttyUSB") ? "USB Serial Port"
                : aPortName.StartsWith("/dev/ttyACM") ? "USB Serial Device"
                : "Communications Port";
            var port = new ManagementObject();
            port.Properties["DeviceID"] = aPortName;
            port.Properties["Description"] = description;
            port.Properties["Caption"] = description + " (" + aPortName + ")";
            return port;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> anObjects)
        {
            _objects = anObjects;
        }

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();
    }

    /// <summary>
    /// Runs a query for the serial ports (Win32_SerialPort or Win32_PnPEntity).
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string aQueryString)
            : this(new ManagementScope(), new ObjectQuery(aQueryString))
        {
        }

        /// <summary>
        /// The scope is always this machine and the query always stands for its serial ports.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope aScope, ObjectQuery aQuery)
        {
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(SerialPort.GetPortNames().Select(ManagementObject.ForSerialPort).ToList());
        }

        public void Dispose()
        {
        }
    }

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Watches the serial ports from Start to Stop on a background thread, and raises EventArrived
    /// on that thread when a port has appeared (__InstanceCreationEvent) or gone (any other class,
    /// i.e. __InstanceDeletionEvent) since the last look.
    /// </summary>
    public class ManagementEventWatcher : IDisposable
    {
        private readonly WqlEventQuery _query;
        private ManualResetEvent _stop;

        public ManagementEventWatcher(ManagementScope aScope, WqlEventQuery aQuery)
        {
            _query = aQuery;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            if (_stop != null)
                return;
            var stop = _stop = new ManualResetEvent(false);
            bool creations = _query.EventClassName == "__InstanceCreationEvent";
            var seen = new HashSet<string>(SerialPort.GetPortNames());
            new Thread(() =>
            {
                while (!stop.WaitOne(_query.WithinInterval))
                {
                    var now = new HashSet<string>(SerialPort.GetPortNames());
                    bool changed = creations ? !now.IsSubsetOf(seen) : !seen.IsSubsetOf(now);
                    seen = now;
                    if (!changed)
                        continue;
                    try
                    {
                        EventArrived?.Invoke(this, new EventArrivedEventArgs());
                    }
                    catch (Exception)
                    {
                        // As with WMI, whose events come in a callback from the WMI service, an
                        // exception of a handler goes back to the service and the watching goes on.
                    }
                }
            }) { IsBackground = true, Name = "ManagementEventWatcher " + _query.EventClassName }.Start();
        }

        /// <summary>
        /// Ends the watching; an event being raised at that moment still finishes.
        /// </summary>
        public void Stop()
        {
            _stop?.Set();
            _stop = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
