using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;

namespace EvlaLin.IO
{
/// <summary>
/// Monitor serial ports for insertion and removal and update the
///   available ports list
/// </summary>
public class SerialPortsMonitor
{
    /// <summary>
    /// Event for notifying of changes to serial ports readiness
    /// </summary>
    /// <param name="sender">The SerialPortsMonitor</param>
    /// <param name="args">Arguments defining the change</param>
    public delegate void SerialPortsMonitorEventHandler(object sender, SerialPortsMonitorEventArgs args);

    /// <summary>
    /// Serialises changes to the event delegate so concurrent subscribe and unsubscribe calls do
    /// not lose handlers.
    /// </summary>
    private readonly object eventLock = new object();

    private readonly ManagementEventWatcher addWatcher;
    private readonly BindingList<ComPortInfo> portInfos;

    /// <summary>
    /// List containing the names of all ports
    /// </summary>
    private readonly BindingList<string> portNames;
    private readonly ManagementEventWatcher removeWatcher;

    /// <summary>
    /// Context that watcher callbacks are marshalled onto; captured from the thread that first
    /// touches the monitor, or the default context, which runs them on the watcher's thread.
    /// </summary>
    private SynchronizationContext ctx;
    private SerialPortsMonitorEventHandler serialPortsMonitorEvents;

    /// <summary>
    /// Created lazily by any static accessor, and cleared again by Close so the next access builds
    /// a fresh monitor.
    /// </summary>
    private static SerialPortsMonitor instance;

    private SerialPortsMonitor()
    {
        // On a thread with no context the default one is taken, so WMI events are handled on the
        // watcher's thread unless Ctx is set.
        ctx = SynchronizationContext.Current ?? new SynchronizationContext();

        // Subscribed before the initial fill so the ComPortAdded events raised below are logged.
        SerialPortsMonitorEvents += SerialPortsMonitor_SerialPortsMonitorEvents;

        portNames = new BindingList<string>();
        foreach (var name in GetPortNames())
        {
            if (!portNames.Contains(name))
                portNames.Add(name);
        }

        portInfos = new BindingList<ComPortInfo>();

        // Fill the ports info list
        foreach (var portInfo in ComPortInfo.GetComPortsInfo())
        {
            if (!portInfos.Contains(portInfo))
                portInfos.Add(portInfo);

            // No external subscriber can be attached yet inside the constructor, so these startup
            // events reach only the debug logger.
            InvokeSerialPortsMonitorEvent(
                new SerialPortsMonitorEventArgs(SerialPortsMonitorEventArgs.EventTypes.ComPortAdded)
                {
                    TheComPortInfo = portInfo
                });
        }


        var insertionScope = new ManagementScope(@"root\CIMV2");
        insertionScope.Options.EnablePrivileges = true;

        var insertionQuery = new WqlEventQuery();
        insertionQuery.EventClassName = "__InstanceCreationEvent";
        // WMI polls every two seconds, so a plug or unplug can be reported up to two seconds late.
        insertionQuery.WithinInterval = new TimeSpan(0, 0, 2);
        // Watches USB controller device links rather than serial ports, so any USB change triggers
        // a rescan and the rescan decides what changed.
        insertionQuery.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";

        addWatcher = new ManagementEventWatcher(insertionScope, insertionQuery);

        var removalScope = new ManagementScope(@"root\CIMV2");
        removalScope.Options.EnablePrivileges = true;

        var removalQuery = new WqlEventQuery();
        removalQuery.EventClassName = "__InstanceDeletionEvent";
        removalQuery.WithinInterval = new TimeSpan(0, 0, 2);
        removalQuery.Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'";

        removeWatcher = new ManagementEventWatcher(removalScope, removalQuery);

        addWatcher.EventArrived += AddWatcherOnEventArrived;
        removeWatcher.EventArrived += RemoveWatcherOnEventArrived;

        addWatcher.Start();
        removeWatcher.Start();
    }

    /// <summary>
    ///   Set or get the SyncroniztionContext used for threadsafe operation
    /// </summary>
    public static SynchronizationContext Ctx
    {
        // Reading or setting Ctx creates the monitor if needed, so setting it before any other
        // access is how to choose the context that captures events.
        get
        {
            if (instance == null)
                instance = new SerialPortsMonitor();
            return instance.ctx;
        }
        set
        {
            if (instance == null)
                instance = new SerialPortsMonitor();
            instance.ctx = value;
        }
    }

    /// <summary>
    ///   List available ports as names
    /// </summary>
    public static BindingList<string> PortNames
    {
        get
        {
            if (instance == null)
                instance = new SerialPortsMonitor();
            return instance.portNames;
        }
    }

    /// <summary>
    ///   List available ports info
    /// </summary>
    public static BindingList<ComPortInfo> PortInfos
    {
        get
        {
            if (instance == null)
                instance = new SerialPortsMonitor();
            return instance.portInfos;
        }
    }
        
    /// <summary>
    /// Treats any failure to open the port as in use, so a nonexistent name or missing permission
    /// also returns true.
    /// </summary>
    public static bool IsPortAlreadyInUse(string aPortName)
    {
        var result = false;
        using (var port = new SerialPort(aPortName))
        {
            try
            {
                port.Open();
                // Pauses after open and after close give the driver time to settle; the close
                // pause lets a following real open succeed.
                Thread.Sleep(100);
                port.Close();
                Thread.Sleep(100); // Sometimes needed
            }
            catch (Exception ex)
            {
                result = true;
                // In use
                RapidMessenger.Exception("IsPortAlreadyInUse(" + aPortName + ")", ex);
            }
        }

        return result;
    }

    private void SerialPortsMonitor_SerialPortsMonitorEvents(object sender, SerialPortsMonitorEventArgs args)
    {
        RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug,
            "[SerialPortsMonitorEvent]: " + args?.ToString());
    }

    /// <summary>
    ///   Release all monitoring resources
    /// </summary>
    public static void Close()
    {
        // Calling Close with no monitor does nothing, so it may be called repeatedly.
        if (instance != null)
        {
            instance.addWatcher.Stop();
            instance.removeWatcher.Stop();
            instance.addWatcher.Dispose();
            instance.removeWatcher.Dispose();

            // Subscribers attached to the old instance are dropped with it and must subscribe
            // again to the next one.
            instance = null;

        }
    }

    private void RemoveWatcherOnEventArrived(object sender, EventArrivedEventArgs eventArrivedEventArgs)
    {
        // Send blocks the WMI thread until the update has run on the context thread, so list
        // changes bound to the interface happen there.
        ctx.Send(a => { RemovePorts(); }, null);
    }

    private void AddWatcherOnEventArrived(object sender, EventArrivedEventArgs eventArrivedEventArgs)
    {
        ctx.Send(a => { AddPorts(); }, null);
    }

    /// <summary>
    ///   Update port names and add port info for the new port(s)
    /// </summary>
    private void AddPorts()
    {
        var currentNames = GetPortNames();

        // Only new names drive a refresh; a USB event that adds no COM name leaves both lists
        // untouched.
        var addedNames = new List<string>(currentNames.Except(portNames));
        if (addedNames.Count() > 0)
        {
            foreach (var name in addedNames)
            {
                // Add the new names 
                if (!portNames.Contains(name))
                    portNames.Add(name);
            }

            // Compared with ComPortInfo's own comparer, so only entries not already listed raise
            // ComPortAdded.
            var addedPortsInfos = ComPortInfo.GetComPortsInfo().Except(portInfos, new ComPortInfo());
            foreach (var portInfo in addedPortsInfos)
            {
                if (!portInfos.Contains(portInfo))
                    portInfos.Add(portInfo);

                InvokeSerialPortsMonitorEvent(
                    new SerialPortsMonitorEventArgs(SerialPortsMonitorEventArgs.EventTypes.ComPortAdded)
                    {
                        TheComPortInfo = portInfo
                    });
            }
        }
    }

    /// <summary>
        ///    Get a single, platform specific instance of the port monitor
        /// </summary>
        /// <returns></returns>
        public static SerialPortsMonitor GetInstance()
        {
            // Same lazy creation as the static properties; not guarded by a lock, so first access
            // from two threads at once can build two monitors.
            return instance ?? (instance = new SerialPortsMonitor());
        }

    /// <summary>
    ///   Remove names and port info of missing ports
    /// </summary>
    private void RemovePorts()
    {
        var currentNames = GetPortNames();
        var removedNames = new List<string>(portNames.Except(currentNames));
        if (removedNames.Count() > 0)
        {
            foreach (var name in removedNames.ToArray())
            {
                // Loops so that duplicate entries of a name are all removed.
                while (portNames.Contains(name))
                    portNames.Remove(name);
            }

            // Entries marked Fixed are never removed here, even when the device is gone.
            var affectedPortInfos = from item in portInfos
                where !item.Fixed
                select item;
            var removedPortsInfos = affectedPortInfos.Except(ComPortInfo.GetComPortsInfo(), new ComPortInfo());
            // Materialised first because removing from portInfos while the lazy query still reads
            // it would break the enumeration.
            foreach (var portInfo in removedPortsInfos.ToArray())
            {
                while (portInfos.Contains(portInfo))
                    portInfos.Remove(portInfo);

                InvokeSerialPortsMonitorEvent(
                    new SerialPortsMonitorEventArgs(SerialPortsMonitorEventArgs.EventTypes.ComPortRemoved)
                    {
                        TheComPortInfo = portInfo
                    });
            }
        }
    }

    /// <summary>
    /// Case-insensitive exact name match after trimming; null or blank input returns null, as does
    /// no match.
    /// </summary>
    public static ComPortInfo GetPortInfo(string aPortName)
    {
        ComPortInfo result = null;
        if (!string.IsNullOrWhiteSpace(aPortName))
        {
            aPortName = aPortName.ToLower().Trim();
            if (PortInfos.Count > 0)
            {
                foreach (var portInfo in PortInfos)
                {
      
                    if (portInfo.Name.ToLower() == aPortName)
                    {
                        result = portInfo;
                        break;
                    }
                }
            }
        }
        return result;
    }


    /// <summary>
    /// Prefix match on the description, ignoring case; a null argument throws.
    /// </summary>
    public static List<ComPortInfo> FindPortInfosStartsWith(string aStartsWith)
    {
        var result = new List<ComPortInfo>();
        aStartsWith = aStartsWith.ToLower();
        if (PortInfos.Count > 0)
        {
            foreach (var portInfo in PortInfos)
            {
                if (portInfo.Description.ToLower().StartsWith(aStartsWith))
                    result.Add(portInfo);
            }
        }
        return result;
    }

    /// <summary>
    /// Only the description is lowered, so search terms must already be lower case to match. A port
    /// matching several terms is added once per term.
    /// </summary>
    public static List<ComPortInfo> FindPortInfosContains(List<string> aContains)
    {
        var result = new List<ComPortInfo>();
        if (PortInfos.Count > 0)
        {
            foreach (var portInfo in PortInfos)
            {
                foreach (var lstr in aContains)
                {
                    if (portInfo.Description.ToLower().Contains(lstr))
                        result.Add(portInfo);
                }
            }
        }
        return result;
    }

    /// <summary>
    ///   Get the names of serial ports via the WMI Win32_SerialPort class
    /// </summary>    
    public static string[] GetPortNames2()
    {
        var ports = new List<string>();

        // Win32 device search string 
        var deviceQuery = "select * from Win32_SerialPort";

        // Use the string with the searcher class 
        using (var searcher = new ManagementObjectSearcher(deviceQuery))
        {
            // Obtain the search results 
            var devices = searcher.Get();

            // Cycle through the search results for the 
            // local machine to find all present devices of 
            // device class Serial Port. 
            foreach (ManagementObject device in devices)
            {
                ports.Add(device["DeviceID"].ToString());
            }
        }

        return ports.ToArray();
    }

    public static string[] GetPortNames3()
    {
        using (var searcher = new ManagementObjectSearcher(
            "SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0"))
        {
            // Only successful matches are kept, so devices without a COM or /dev caption are
            // left out.
            return searcher.Get()
                .OfType<ManagementBaseObject>()
                .Select(port => Regex.Match(port["Caption"].ToString(), @"\((COM\d*|/dev/[^)]*)\)"))
                .Where(match => match.Success)
                .Select(match => match.Groups[1].Value).ToArray();
        }
    }

    private static ConnectionOptions PrepareOptions()
    {
        return new ConnectionOptions
        {
            Impersonation = ImpersonationLevel.Impersonate,
            Authentication = AuthenticationLevel.Default,
            EnablePrivileges = true
        };
    }

    private static ManagementScope PrepareScope(string machineName,
        ConnectionOptions options,
        string path)
    {
        var theScope = new ManagementScope();
        // Builds a path such as \\MACHINE\root\CIMV2 from the machine name and the namespace path,
        // which must start with a backslash.
        theScope.Path = new ManagementPath(@"\\" + machineName + path);
        theScope.Options = options;
        // Connects now so a connection failure throws here rather than during the query.
        theScope.Connect();
        return theScope;
    }

    /// <summary>
    ///  Try to limit the damage by limiting the use of the management file system to this 
    /// short methos only
    /// </summary>
    /// <returns></returns>
    public static string[] GetPortNames()
    {
        var theList = new List<string>();
            
        var connection = PrepareOptions();
        var scope = PrepareScope(Environment.MachineName, connection, @"\root\CIMV2");
        // The LIKE filter narrows the search to devices whose name holds "(COM" and a digit, which
        // avoids scanning every PnP device.
        var query = new ObjectQuery(@"SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM[0-9]%'");

        var searcher = new ManagementObjectSearcher(scope, query);

        var count = 0;
        using (searcher)
        {

            foreach (ManagementObject queryObj in searcher.Get())
            {
                count++;
                var obj = queryObj?["Caption"];
                if (obj != null)
                {
                    var caption = obj.ToString();
                    if (caption.Contains(@"("))
                    {
                        // Takes the last "(" group and strips brackets; for caption "USB Serial
                        // Port (COM7)" this yields "COM7", for "USB Serial Port (/dev/ttyUSB0)"
                        // "/dev/ttyUSB0".
                        var port = caption.Substring(caption.LastIndexOf(@"(")).Replace("(", string.Empty).Replace(")", string.Empty);
                        theList.Add(port);
                    }
                }
                
            }
        }
        RapidMessenger.Debug("GetPortNames searched " + count + " objects");
        return theList.ToArray();
    }


    /// <summary>
    ///   Event triggered when this class deects a serial port event
    ///   For this event to be thread safe, make sure that this thread i seither
    ///   the Windows GUI thread _or_ that the GUI syncronization context
    ///   is set in the ctx variable
    /// </summary>
    public event SerialPortsMonitorEventHandler SerialPortsMonitorEvents
    {
        add
        {
            lock (eventLock)
            {
                // Removing first means a handler added twice is still called only once per event.
                serialPortsMonitorEvents -= value;
                serialPortsMonitorEvents += value;
            }
        }
        remove
        {
            lock (eventLock)
            {
                serialPortsMonitorEvents -= value;
            }
        }
    }

    private void InvokeSerialPortsMonitorEvent(SerialPortsMonitorEventArgs args)
    {
        // Runs on the caller's thread; handlers are thread safe for the interface only when
        // reached through ctx.Send.
        serialPortsMonitorEvents?.Invoke(this, args);
    }
}
}
