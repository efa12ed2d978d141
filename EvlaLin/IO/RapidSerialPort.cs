/*
 * Wraps a serial port, or a file replayed as if it were one, behind a device interface. OpenPort
 * builds the port object for the chosen mode, and StartReading, which only starts when the port is
 * open, runs a background thread that reads either text lines or whole byte chunks. Each result
 * goes to a caller-set delegate, and non-blank lines are also raised as SerialStringLineReceived.
 * Connection changes pass through InvokeSerialEvent, which notifies SerialEvents subscribers and
 * refreshes LatestStatus for StatusChanged. Traffic can be copied to a raw or hex-text log while
 * LogDataNow is on. A one-second timer reopens the port when AutoReconnect is on, and
 * DetectValidBaudRate probes a list of baud rates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Timers;
using EvlaLin;
using EvlaLin.Interfaces;
using EvlaLin.Logger;
using Timer = System.Timers.Timer;

namespace EvlaLin.IO
{
    public class RapidSerialPort : ILogger, IDevice
    {
        /// <summary>
        /// Selects the port object Init builds: a real COM port for SerialPort, or a file read port
        /// for FilePlayBack.
        /// </summary>
        public enum Modes
        {
            SerialPort,
            FilePlayBack
        }

        /// <summary>
        /// Selects the read loop CreateThread starts: ContinuouslyReadLine for StringLines,
        /// ContinuouslyRead for Bytes.
        /// </summary>
        public enum ReadingModes
        {
            StringLines,
            Bytes
        }

        public delegate void ProcessSerialData(byte[] serialData);

        public delegate void SerialEventHandler(object sender, SerialEventArgs args);

        public delegate object ProcessSerialStringData(string serialData);

        /// <summary>
        /// Playing and Paused are the only states TogglePauseResume moves between; OpenPort sets
        /// Playing or Closed, and ClosePort sets Closed.
        /// </summary>
        public enum Status
        {
            Closed,
            Playing,
            Paused,
        }

        private ReadingModes _readingMode = ReadingModes.StringLines;
        private long _linesRead = 0;
        private long _bytesRead = 0;
        private long _bytesSent = 0;
        /// <summary>
        /// Counts non-timeout read failures since the current read loop started; above 1000 the
        /// loop is told to stop.
        /// </summary>
        private int _continousReadingExceptionsCount = 0;
        /// <summary>
        /// Shared stop flag between the read thread and callers: the loops run while it is true,
        /// and StopReading, end of file, a closed port or too many exceptions set it false.
        /// </summary>
        private bool _continueReading = false;
        /// <summary>
        /// Signaled means the read loop may run; TogglePauseResume resets it to make the loop block
        /// at WaitOne before its next read.
        /// </summary>
        private ManualResetEvent _pauseResetEvent;
        private string _playBackFilePath;
        private ProcessSerialData _processSerialDataDelegate = null;
        private ProcessSerialStringData _processSerialStringDataDelegate = null;
        private Thread _readThread;
        /// <summary>
        /// Milliseconds used as both read and write timeout on a COM port; StopReading also sleeps
        /// this plus 100 ms so a blocked read can time out.
        /// </summary>
        private readonly int _serialReadTimeOut = 500;
        /// <summary>
        /// The active port object; it is replaced on every Init, so other members always act on the
        /// port from the latest OpenPort.
        /// </summary>
        protected IRapidPort _theSerialPort = null;
        public const string DeviceSettingsBaudRate = "BaudRate";
        public const string DeviceSettingsPort = "Port";
        private string _name = "Serial";
        private string _displayName = "Serial Port";
        private SerialEventHandler _serialEvents;

        private bool _logData = false;
        private RapidLogger _theDataLogger = null;
        private RapidFileLogger _theRawDataLogger = null;
        private DateTime _logFileDateTime = DateTime.MinValue;

        private Modes _theMode = Modes.SerialPort;
        private Status _theStatus = Status.Closed;
        private bool _showLogSerialErrorReceived = true;

        public event EventHandler<DeviceStatusEventArgs> StatusChanged;

        //Triggered when a string is received at the port
        public event EventHandler<SerialStringArrivedArgs> SerialStringLineReceived;

        protected string _typeName;
        protected DeviceStatus _currentDeviceStatus = null;

        public string TypeName
        {
            get { return _typeName; }
        }

        public ComPortSetting CurrentSerialSettings { get; } = new ComPortSetting();
        private string _newLine = "\n";
        private string _recordingFolder = String.Empty;

        /// <summary>
        /// Fires every 1000 ms while enabled, on a pool thread, and tries to reconnect a closed
        /// port.
        /// </summary>
        private readonly System.Timers.Timer _timerAutoConnect = new Timer(1000);
        private bool _autoReconnect = false;
        /// <summary>
        /// Set while an Elapsed handler is working, so a tick that overlaps a slow connect attempt
        /// returns at once.
        /// </summary>
        private volatile bool _timerConnectTry = false;
        private long _reconnectCount = 0;
        /// <summary>
        /// Set when auto-reconnect is switched off, so an Elapsed call already queued on another
        /// thread does nothing.
        /// </summary>
        private volatile bool _stoppingAutoReconnect = false;

        /// <summary>
        /// Serialises ReadLine against the buffer-discard calls, so a discard does not run in the
        /// middle of a line read.
        /// </summary>
        private readonly object _lockSerialRead = new object();

        /// <summary>
        /// The reading mode chosen here decides which loop the read thread runs. Port name lists
        /// are captured once at construction, and the status starts as red and Disconnected before
        /// any port exists.
        /// </summary>
        public RapidSerialPort(ReadingModes aReadingMode = ReadingModes.StringLines)
        {
            _typeName = GetType().Name;
            _readingMode = aReadingMode;
            _pauseResetEvent = new ManualResetEvent(true);
            CurrentSerialSettings.PortNameCollection = SerialPortsMonitor.GetPortNames();
            CurrentSerialSettings.PortNameInfoCollection = ComPortInfo.GetComPortsInfo();
            CurrentSerialSettings.PropertyChanged += CurrentSerialSettingsPropertyChanged;
            _currentDeviceStatus = new DeviceStatus()
            {
                Status = StatusIndicator.Red,
                Description = SerialEventArgs.EventTypesSerial.Disconnected.ToString(),
                Name = DisplayName,
                DeviceType = TypeName,
            };
        }

        /// <summary>
        /// The getter reads the live port, so it returns null until Init has built one; the setter
        /// also keeps the value in _newLine, so Init applies it to every port built later.
        /// </summary>
        public string NewLine
        {
            get
            {
                return _theSerialPort?.NewLine;
            }
            set
            {
                _newLine = value;
                if (_theSerialPort != null)
                {
                    _theSerialPort.NewLine = value;
                }
            }
        }

        public string PlayBackFilePath
        {
            get { return _playBackFilePath; }
            set { _playBackFilePath = value; }
        }

        public int BaudRate
        {
            get { return CurrentSerialSettings.BaudRate; }
            // For an open COM port, reading is stopped, the rate changed and the input buffer
            // emptied of bytes received at the old rate, then reading starts again. StartReading
            // runs this way even if nothing was reading before, provided the port is open. For
            // other port types only the stored setting changes.
            set
            {
                CurrentSerialSettings.BaudRate = value;

                if (_theSerialPort is RapidComPort port)
                {
                    StopReading();
                    port.BaudRate = CurrentSerialSettings.BaudRate;
                    port.DiscardInBuffer();
                    StartReading();
                }
            }
        }

        public bool IsOpen
        {
            get
            {
                if (_theSerialPort != null)
                    return _theSerialPort.IsOpen;

                return false;
            }
        }

        public bool LogDataInRawFormat { get; set; } = true;

        public ReadingModes ReadingMode
        {
            get => _readingMode;
            set => _readingMode = value;
        }

        public long LinesRead
        {
            get => _linesRead;
        }

        public long BytesRead
        {
            get => _bytesRead;
        }

        public long BytesSend
        {
            get => _bytesSent;
        }

        public Modes TheMode
        {
            get => _theMode;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public bool ShowLogSerialErrorReceived
        {
            get => _showLogSerialErrorReceived;
            set => _showLogSerialErrorReceived = value;
        }

        /// <summary>
        /// A Closed device is left as it is; pausing takes effect at the read loop's next pass, not
        /// in the middle of a read.
        /// </summary>
        public void TogglePauseResume()
        {
            if (_theStatus == Status.Playing)
            {
                _pauseResetEvent.Reset();
                _theStatus = Status.Paused;
            }
            else if (_theStatus == Status.Paused)
            {
                _pauseResetEvent.Set();
                _theStatus = Status.Playing;
            }
        }

        /// <summary>
        /// The pause event is set first, so a freshly opened port starts unpaused. The thread is
        /// created before the port, and its name includes the configured port name. Only an
        /// ArgumentException from building the port is caught; it is reported, not thrown.
        /// </summary>
        private void Init()
        {
            _pauseResetEvent.Set();

            CreateThread();

            try
            {
                if (_theMode == Modes.SerialPort)
                {
                    // Timeouts and NewLine are applied at construction, so a NewLine set before
                    // OpenPort reaches the port.
                    _theSerialPort = new RapidComPort(this,
                        CurrentSerialSettings.PortName,
                        CurrentSerialSettings.BaudRate,
                        CurrentSerialSettings.Parity,
                        CurrentSerialSettings.DataBits,
                        CurrentSerialSettings.StopBits)
                    {
                        ReadTimeout = _serialReadTimeOut,
                        WriteTimeout = _serialReadTimeOut,
                        NewLine = _newLine,
                    };
                    ((RapidComPort)_theSerialPort).ErrorReceived += ComPortErrorReceived;
                }
                else if (_theMode == Modes.FilePlayBack)
                {
                    _theSerialPort = new RapidFileReadPort(this, _playBackFilePath);
                }
            }
            catch (ArgumentException ex)
            {
                RapidMessenger.Instance.ExceptionOccured("Problems opening serial port (" + ToString() + ")", ex);
            }
        }

        /// <summary>
        /// A Thread cannot be started twice, so StartReading calls this again to get a fresh thread
        /// whenever the current one has already run. An unknown reading mode throws.
        /// </summary>
        private void CreateThread()
        {
            switch (_readingMode)
            {
                case ReadingModes.StringLines:
                    _readThread = new Thread(ContinuouslyReadLine) { Name = "SerialReadStringLine " + CurrentSerialSettings.PortName };
                    break;
                case ReadingModes.Bytes:
                    _readThread = new Thread(ContinuouslyRead) { Name = "SerialReadBytes " + CurrentSerialSettings.PortName };
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only builds and raises the warning while ShowLogSerialErrorReceived is true; the text
        /// joins the port description and the error type.
        /// </summary>
        private void ComPortErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            if (_showLogSerialErrorReceived)
            {
                string[] msg = {"Serial port: ", ToString(), " problem: ", e.EventType.ToString(), " ",e?.ToString()};
                RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Warning, string.Concat(msg));
            }
        }

        private void CurrentSerialSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("PortName"))
            {
            }
        }

        //should only be called when no port is open.
        private void UpdateBaudRateCollection()
        {
            // This assignment replaces _theSerialPort with a temporary port, which is why the
            // method must not run while another port is open.
            _theSerialPort = new RapidComPort(this, CurrentSerialSettings.PortName);
            _theSerialPort.Open();
            // Reads, through reflection on non-public members of the port's base stream, a field
            // holding the settable baud rates, then hands that integer unchanged to the settings
            // object after the temporary port is closed.
            object commProp = ((RapidComPort)_theSerialPort).BaseStream.GetType()
                .GetField("commProp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(((RapidComPort)_theSerialPort).BaseStream);
            int settableBaud = (int)commProp.GetType()
                .GetField("dwSettableBaud",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
                .GetValue(commProp);

            _theSerialPort.Close();
            CurrentSerialSettings.UpdateBaudRateCollection(settableBaud);
        }

        public void SetProcessSerialStringDataDelegate(ProcessSerialStringData aProcessSerialStringDataDelegate)
        {
            _processSerialStringDataDelegate = aProcessSerialStringDataDelegate;
        }

        public void SetProcessSerialDataDelegate(ProcessSerialData aProcessSerialDataDelegate)
        {
            _processSerialDataDelegate = aProcessSerialDataDelegate;
        }


        public ProcessSerialData ProcessSerialDataDelegate
        {
            get => _processSerialDataDelegate;
        }

        public ProcessSerialStringData ProcessSerialStringDataDelegate
        {
            get => _processSerialStringDataDelegate;
        }


        /// <summary>
        /// With no byte delegate set, the chunk is dropped; ClosePort clears both delegates, so
        /// they must be set again after each close.
        /// </summary>
        private void RecievedData(byte[] theData)
        {
            _processSerialDataDelegate?.Invoke(theData);
        }

        /// <summary>
        /// Empty strings, which ReadLine returns on a timeout, are never passed to the string
        /// delegate.
        /// </summary>
        private void RecievedData(string theData)
        {
            if (_processSerialStringDataDelegate != null && !string.IsNullOrEmpty(theData))
                _processSerialStringDataDelegate(theData);
        }


        //Used to read string lines from for instance a GPS or a range finder.
        private void ContinuouslyReadLine()
        {
            // Both fields are reset each time the loop starts, so an earlier stop or failure count
            // does not carry over.
            _continousReadingExceptionsCount = 0;
            _continueReading = true;
            try
            {
                while (_continueReading)
                {
                    //if paused
                    _pauseResetEvent.WaitOne();

                    // ReadLine returns an empty string on timeout, so the loop keeps polling until
                    // data arrives or a stop is requested.
                    string data = ReadLine();
                    RecievedData(data);
                    // The event is raised only for lines with visible characters, while the
                    // delegate above also receives whitespace-only lines.
                    if (!string.IsNullOrWhiteSpace(data))
                        OnSerialStringArrived(new SerialStringArrivedArgs() { Data = data });

                    // In playback, reaching an empty input closes the port after the last line is
                    // delivered, ending the loop.
                    if (_theMode == Modes.FilePlayBack)
                    {
                        if (_theSerialPort.BytesToRead <= 0)
                        {
                            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, "Finished file: " + _theSerialPort);
                            _continueReading = false;
                            ClosePort();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RapidMessenger.Exception(nameof(ContinuouslyReadLine), e);
            }

            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, "ContiouslyReadLine() stopped, there were " + _continousReadingExceptionsCount + " exceptions.");
            _continueReading = false;

            // When the loop ends while auto-reconnect is on, the timer is restarted so it can
            // reopen the port.
            if (_autoReconnect)
                _timerAutoConnect.Enabled = true;

            // Disconnected is only raised when the port is no longer open.
            if (!_theSerialPort.IsOpen)
                InvokeSerialEvent(new SerialEventArgs() { TheEventType = SerialEventArgs.EventTypesSerial.Disconnected });
        }

        /// <summary>
        /// Reads whatever bytes are waiting in each pass and sleeps 1 ms between passes. Unlike the
        /// line loop, it neither restarts the auto-connect timer nor raises Disconnected when it
        /// ends.
        /// </summary>
        private void ContinuouslyRead()
        {
            _continousReadingExceptionsCount = 0;
            _continueReading = true;
            while (_continueReading)
            {
                //if paused
                _pauseResetEvent.WaitOne();

                byte[] data = Read();
                // Read returns null when nothing is waiting or on an exception, so only real
                // chunks reach the delegate.
                if (data != null && data.Length > 0)
                {
                    RecievedData(data);

                    if (_theMode == Modes.FilePlayBack)
                    {
                        if (_theSerialPort.BytesToRead <= 0)
                        {
                            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, "Finished file: " + _theSerialPort);
                            _continueReading = false;
                            ClosePort();
                        }
                    }
                }

                Thread.Sleep(1);    // Allow other threads to run.
            }

            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, "ContiouslyRead() stopped, there were " + _continousReadingExceptionsCount + " exceptions.");
            _continueReading = false;
        }

        /// <summary>
        /// Does nothing if a loop is already running. On a closed port no thread is started, yet
        /// the debug message is still raised.
        /// </summary>
        public void StartReading()
        {
            if (_continueReading)
                return;

            if (IsOpen)
            {
                try
                {
                    // A thread that has run to its end cannot be restarted, so any thread not
                    // still Unstarted is replaced by a new one built from the current reading
                    // mode.
                    if (_readThread.ThreadState != ThreadState.Unstarted)
                        CreateThread();

                    _readThread.Start();
                }
                catch (Exception ex)
                {
                    RapidMessenger.Exception("RapidSerialPort.StartReading: " + this,ex);
                }
            }
            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, "Started continuous reading on: " + ToString());
        }

        public void StopReading()
        {
            // The read timeout drops to 10 ms so a ReadLine blocked on a silent port returns
            // quickly and the loop can see the cleared flag.
            _continueReading = false;
            if (_theSerialPort != null && _theSerialPort is RapidComPort portToStop)
            {
                portToStop.ReadTimeout = 10;
            }
            // A paused read loop is released, so it can see the stop request and end.
            _pauseResetEvent.Set();

            Thread.Sleep(_serialReadTimeOut + 100);
            // Join is only called when the thread reports Running; a loop that has already ended
            // is not waited on.
            if (_readThread != null && _readThread.ThreadState == ThreadState.Running)
            {
                _readThread.Join();
            }

            if (_theSerialPort != null && _theSerialPort is RapidComPort port)
            {
                // Restores the normal timeout for the next read loop.
                port.ReadTimeout = _serialReadTimeOut;
            }
            // A pause holds again for the read loop that StartReading starts next.
            if (_theStatus == Status.Paused)
                _pauseResetEvent.Reset();
            RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, "Stopped continuous reading on: " + ToString());
        }

        /// <summary>
        /// The port is opened with the normal timeout. Open failures are reported, not thrown, and
        /// the final IsOpen check decides the status and whether Connected or Disconnected is
        /// raised. The read loop is not started here; Connect or the caller must call StartReading.
        /// </summary>
        public void OpenPort(Modes aMode)
        {
            _theMode = aMode;

            InvokeSerialEvent(new SerialEventArgs() { TheEventType = SerialEventArgs.EventTypesSerial.Connecting });

            Init();

            if (_theSerialPort != null)
            {
                try
                {

                    if (_theSerialPort is RapidComPort serPort)
                    {
                        serPort.ReadTimeout = _serialReadTimeOut;
                    }

                    _theSerialPort.Open();
                    RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, "Opened serial port: " + ToString());
                }
                catch (Exception ex)
                {
                    RapidMessenger.Instance.ExceptionOccured("Problems opening serial port (" + ToString() + "): ", ex);
                }
            }

            if (IsOpen)
            {
                _theStatus = Status.Playing;
                InvokeSerialEvent(new SerialEventArgs() { TheEventType = SerialEventArgs.EventTypesSerial.Connected });
            }
            else
            {
                _theStatus = Status.Closed;
                InvokeSerialEvent(new SerialEventArgs() { TheEventType = SerialEventArgs.EventTypesSerial.Disconnected });
            }
        }

        public virtual DeviceStatus LatestStatus => _currentDeviceStatus;

        public string DisplayName
        {
            get => _displayName;
            set => _displayName = value;
        }

        /// <summary>
        /// Opening before StartReading matters, because StartReading does nothing on a closed port.
        /// </summary>
        public virtual void Connect()
        {
            OpenPort(Modes.SerialPort);

            StartReading();
        }

        /// <summary>
        /// Auto-reconnect is switched off first, so the timer cannot reopen the port while it is
        /// being closed.
        /// </summary>
        public virtual void Close()
        {
            SetAutoConnect(false);
            StopReading();
            ClosePort();
        }


        /// <summary>
        /// The file is named after Name with a .raw or .log extension matching LogDataInRawFormat,
        /// for example "Serial.raw" in the given folder; setting LogDataNow opens the logger on
        /// that path.
        /// </summary>
        public virtual void StartRecording(string aFolder)
        {
            _recordingFolder = aFolder;
            string fName = LogDataInRawFormat ? _name + ".raw" : _name + ".log";
            LogFilePath = Path.Combine(_recordingFolder, fName);
            LogDataNow = true;
        }

        public virtual void StopRecording()
        {
            // Turning logging off also clears LogFilePath, so a later LogDataNow = true without a
            // new path falls back to a timestamped name.
            LogDataNow = false;
            _recordingFolder = String.Empty;
        }

        /// <summary>
        /// Only "Port" and "BaudRate" settings are used and other names are skipped. The values are
        /// cast directly, so a setting of the wrong type throws InvalidCastException. Only the
        /// stored settings change; an already open port keeps its rate until reopened.
        /// </summary>
        public virtual void Configure(Devices.DeviceSetting[] aSettings)
        {
            foreach (Devices.DeviceSetting aSetting in aSettings)
            {
                switch (aSetting.Name)
                {
                    case DeviceSettingsPort:
                        CurrentSerialSettings.PortName = (String)aSetting.Value;
                        break;
                    case DeviceSettingsBaudRate:
                        CurrentSerialSettings.BaudRate = (int)aSetting.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the handler first, so a subscriber removed on another thread between the check
        /// and the call does not cause a null call.
        /// </summary>
        protected void OnStatusChanged(DeviceStatusEventArgs args)
        {
            var statusChanged = StatusChanged;
            if (statusChanged == null) return;
            statusChanged(this, args);
        }

        /// <summary>
        /// Both data delegates are cleared here, so a caller that closes and reopens must set them
        /// again. Logging is also switched off. The status ends as Closed with Disconnected raised
        /// even when closing threw.
        /// </summary>
        public void ClosePort()
        {
            InvokeSerialEvent(new SerialEventArgs() { TheEventType = SerialEventArgs.EventTypesSerial.Disconnecting });
            try
            {
                SetProcessSerialStringDataDelegate(null);
                SetProcessSerialDataDelegate(null);
                Thread.Sleep(10); //Wait, so that both threads that read, can return. Otherwise the port handle can become invalid when closed.

                if (_theSerialPort != null)
                {
                    _theSerialPort.Close();
                    RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, "Closed serial port: " + ToString());
                }
                LogDataNow = false;
            }
            catch (Exception ex)
            {
                RapidMessenger.Instance.ExceptionOccured("Problems closing serial port (" + ToString() + "): ", ex);
            }

            _theStatus = Status.Closed;
            InvokeSerialEvent(new SerialEventArgs() { TheEventType = SerialEventArgs.EventTypesSerial.Disconnected });
        }

        /// <summary>
        /// Returns the first monitored port whose name matches the configured port name, or null
        /// when none is listed.
        /// </summary>
        public ComPortInfo GetComPortInfo()
        {
            ComPortInfo portInfo = null;
            foreach (ComPortInfo info in SerialPortsMonitor.PortInfos)
            {
                if (info.Name == CurrentSerialSettings.PortName)
                {
                    portInfo = info;
                    break;
                }
            }
            return portInfo;
        }

        public bool AutoReconnect
        {
            get => _autoReconnect;
            // Repeated assignments of the same value are ignored, so timer and subscription are
            // not touched again.
            set
            {
                if (value == _autoReconnect) return;
                _autoReconnect = value;
                SetAutoConnect(_autoReconnect);
            }
        }

        public long ReconnectCount
        {
            get => _reconnectCount;
        }

        /// <summary>
        /// Handlers are removed before being added, so repeated calls keep exactly one subscription
        /// each. When switching on, the timer runs only if the port is currently closed.
        /// </summary>
        private void SetAutoConnect(bool anAutoReconnect)
        {
            if (anAutoReconnect)
            {
                _stoppingAutoReconnect = false;
                SerialPortsMonitor.GetInstance().SerialPortsMonitorEvents -= RapidSerialPort_SerialPortsMonitorEvents;
                SerialPortsMonitor.GetInstance().SerialPortsMonitorEvents += RapidSerialPort_SerialPortsMonitorEvents;

                _timerAutoConnect.Elapsed -= _timerAutoConnect_Elapsed;
                _timerAutoConnect.Elapsed += _timerAutoConnect_Elapsed;
                _timerAutoConnect.Enabled = !IsOpen;
            }
            else
            {
                _stoppingAutoReconnect = true;
                SerialPortsMonitor.GetInstance().SerialPortsMonitorEvents -= RapidSerialPort_SerialPortsMonitorEvents;
                _timerAutoConnect.Elapsed -= _timerAutoConnect_Elapsed;
                _timerAutoConnect.Enabled = false;
            }
        }

        private void _timerAutoConnect_Elapsed(object sender, ElapsedEventArgs e)
        {

            // Skips the tick when an earlier tick is still connecting or auto-reconnect is being
            // switched off.
            if (!_timerConnectTry && !_stoppingAutoReconnect)
            {
                _timerConnectTry = true;
                if (!IsOpen)
                {
                    // Closes any stale port object before looking for the device again.
                    _theSerialPort?.Close();
                    ComPortInfo portInfo = SerialPortsMonitor.GetPortInfo(CurrentSerialSettings.PortName);
                    RapidMessenger.Debug($"RapidSerialPort: timerAutoConnect_Elapsed: GetPortInfo: {portInfo}");
                    RapidMessenger.Debug($"RapidSerialPort: timerAutoConnect_Elapsed: Ports: {SerialPort.GetPortNames().ToStringListNewLine()}");
                    // Connect is attempted only when the monitor currently lists the configured
                    // port name; otherwise a warning is raised and the next tick tries again.
                    if (portInfo != null)
                        Connect();
                    else
                    {
                        RapidMessenger.Warning(
                            $"RapidSerialPort: timerAutoConnect_Elapsed: GetPortInfo: returned null for {CurrentSerialSettings}");
                    }
                    // Counts only attempts that left the port open.
                    if (IsOpen)
                        _reconnectCount++;
                }

                // Once the port is open the timer stops; the read loop's end or a port-added
                // notice restarts it.
                if (IsOpen)
                {
                    RapidMessenger.Debug($"RapidSerialPort: timerAutoConnect_Elapsed: Port Open disabling timer: {this} reconnectCount: {_reconnectCount}");
                    _timerAutoConnect.Enabled = false;
                }
                _timerConnectTry = false;
            }
        }

        private void RapidSerialPort_SerialPortsMonitorEvents(object sender, SerialPortsMonitorEventArgs args)
        {
            // Only notices for this device's configured port name are acted on, and only an added
            // port while auto-reconnect is on enables the timer.
            if (args.TheComPortInfo.Name == CurrentSerialSettings?.PortName)
            {
                if (args.TheEventType == SerialPortsMonitorEventArgs.EventTypes.ComPortAdded)
                {
                    if (_autoReconnect)
                    {
                        _timerAutoConnect.Enabled = true;
                        RapidMessenger.Debug("RapidSerialPort: Enabled timer AutoConnect: " + this);
                    }
                }
            }
        }

        /// <summary>
        /// Used in the log and error messages: the settings text followed by " Open" or " Closed".
        /// </summary>
        public override string ToString()
        {
            string str = CurrentSerialSettings.ToString();

            str += IsOpen ? " Open" : " Closed";
            return str;
        }

        /// <summary>
        /// Writes two uppercase hex characters per byte with no separators. Each nibble 0 to 9 maps
        /// to '0' (48) plus the value and 10 to 15 to 'A' (65) plus value minus 10. Example: bytes
        /// 0xAB, 0x07 give high nibble 10 to 'A', 11 to 'B', then 0 to '0', 7 to '7', so "AB07". A
        /// count of 0 gives an empty string.
        /// </summary>
        public static string ToHex(byte[] bytes, int offset, int count)
        {
            char[] chars = new char[count * 2];
            byte b;
            int k = offset;

            for (int i = 0; i < chars.Length; ++k, i += 2)
            {
                b = (byte)(bytes[k] >> 4);
                chars[i] = (char)(b > 9 ? b - 10 + 65 : b + 48);
                b = (byte)(bytes[k] & 15);
                chars[i + 1] = (char)(b > 9 ? b - 10 + 65 : b + 48);
            }
            return new string(chars);
        }

        /// <summary>
        /// Logging and the byte counter use the number of bytes actually read, not the requested
        /// count, so a short read logs and counts only what arrived.
        /// </summary>
        public int Read(byte[] data, int offset, int count)
        {
            int bytesRead = _theSerialPort.Read(data, offset, count);
            if (_logData)
            {
                if (LogDataInRawFormat)
                    _theRawDataLogger.Write(data, offset, bytesRead);
                else
                    _theDataLogger.LogMessage(ToHex(data, offset, bytesRead));
            }
            _bytesRead += bytesRead;
            return bytesRead;
        }

        /// <summary>
        /// Sizes the buffer from the bytes waiting at this moment and returns null when none are
        /// waiting. A timeout returns null silently. Other exceptions are counted, stop the loop
        /// when the port has closed or after more than 1000 failures, and also return null.
        /// </summary>
        private byte[] Read()
        {
            byte[] dataRead = null;
            try
            {
                int bytesToRead = _theSerialPort.BytesToRead;
                if (bytesToRead > 0)
                {
                    dataRead = new byte[bytesToRead];
                    int bytesRead = Read(dataRead, 0, dataRead.Length);
                }
            }
            catch (TimeoutException)
            {
            }
            catch (Exception ex)
            {
                _continousReadingExceptionsCount++;
                RapidMessenger.Instance.ExceptionOccured("RapidSerialPort.Read()", ex);
                if (!_theSerialPort.IsOpen)
                {
                    RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Warning, "RapidSerialPort.Read(), the port has closed. Stopping reading.");
                    _continueReading = false;
                }

                if (_continousReadingExceptionsCount > 1000)
                {
                    RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Warning, "To many exceptions (>1000), stopping continuous reading.");
                    _continueReading = false;
                }
            }
            return dataRead;
        }


        /// <summary>
        /// Returns an empty string on timeout or error, never null from its own code. The byte
        /// counter adds the line's character count without the newline, and the line counter adds
        /// one for each line read.
        /// </summary>
        public string ReadLine()
        {
            var dataRead = String.Empty;
            try
            {
                lock (_lockSerialRead)
                {
                    dataRead = _theSerialPort.ReadLine();
                }

                if (_logData)
                {
                    if (LogDataInRawFormat)
                        _theRawDataLogger.Write(dataRead + _theSerialPort.NewLine);
                    else
                        _theDataLogger.LogMessage(dataRead);
                }

                _bytesRead += dataRead.Length;
                _linesRead++;
            }
            catch (TimeoutException)
            {
            }
            catch (Exception ex)
            {
                _continousReadingExceptionsCount++;
                RapidMessenger.Instance.ExceptionOccured("RapidSerialPort.ReadLine()", ex);
                if (!_theSerialPort.IsOpen)
                {
                    RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Warning, "RapidSerialPort.ReadLine(), the port has closed. Stopping reading.");
                    _continueReading = false;
                }

                if (_continousReadingExceptionsCount > 1000)
                {
                    RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Warning, "To many exceptions (>1000), stopping continuous reading.");
                    _continueReading = false;
                    // A port that only fails is closed, so the read loop's end raises Disconnected
                    // and auto-reconnect can open it again.
                    _theSerialPort.Close();
                }
            }

            return dataRead;
        }

        /// <summary>
        /// Uses the read lock, so a discard waits for any ReadLine in progress to finish.
        /// </summary>
        public void DiscardInBuffer()
        {
            if (_theSerialPort != null)
            {
                lock (_lockSerialRead)
                {
                    _theSerialPort.DiscardInBuffer();
                }
            }
        }

        /// <summary>
        /// The cast requires a COM port; with a file playback port it throws InvalidCastException.
        /// The ReadExisting result is discarded only to empty the port's own buffer.
        /// </summary>
        public void ClearInAndOutBuffer()
        {
            lock (_lockSerialRead)
            {
                _theSerialPort.DiscardInBuffer();
            }
            _theSerialPort.DiscardOutBuffer();
            string readExisting = ((RapidComPort)_theSerialPort).ReadExisting();   //Clear the RapidComPort buffer
        }

        /// <summary>
        /// The sent counter adds the requested length as written, without checking what the port
        /// accepted.
        /// </summary>
        public void Write(byte[] data, int bufferIndex, int length)
        {
            _theSerialPort.Write(data, bufferIndex, length);
            _bytesSent += length;
        }

        public void Write(byte[] data)
        {
            _theSerialPort.Write(data, 0, data.Length);
            _bytesSent += data.Length;
        }

        private string _sendPostFix = "";

        public string SendPostFix
        {
            get => _sendPostFix;
            set => _sendPostFix = value;
        }

        /// <summary>
        /// The postfix goes to the port but is not counted, so sending "AB" with postfix "\r\n"
        /// adds 2 to BytesSend. Sent text is logged with a "TX: " prefix only when both logging and
        /// LogTx are on.
        /// </summary>
        public void Write(string strData)
        {
            _theSerialPort.Write(strData + _sendPostFix);
            _bytesSent += strData.Length;
            if (_logData && LogTx)
            {
                if (LogDataInRawFormat)
                    _theRawDataLogger.Write("TX: " + strData + _theSerialPort.NewLine);
                else
                    _theDataLogger.LogMessage("TX: " + strData);
            }
        }

        private readonly object _eventLock = new object();

        /// <summary>
        /// The add accessor removes before adding, so subscribing the same handler twice still
        /// yields one call per event.
        /// </summary>
        public event SerialEventHandler SerialEvents
        {
            add
            {
                lock (_eventLock)
                {
                    _serialEvents -= value;
                    _serialEvents += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _serialEvents -= value;
                }
            }
        }

        /// <summary>
        /// Subscribers are notified first, then LatestStatus is rebuilt from the event type and
        /// StatusChanged is raised with it.
        /// </summary>
        internal void InvokeSerialEvent(SerialEventArgs args)
        {
            SerialEventHandler se = _serialEvents;
            se?.Invoke(this, args);

            _currentDeviceStatus = new DeviceStatus()
            {
                Status = GetSerialPortStatus(args.TheEventType),
                Name = DisplayName,
                Description = args.TheEventType.ToString(),
                DeviceType = TypeName,
            };

            OnStatusChanged(new DeviceStatusEventArgs() { DeviceStatus = _currentDeviceStatus });
        }

        /// <summary>
        /// Connected maps to green, Connecting and Disconnecting to amber, and Disconnected,
        /// Unknown or any other value to red.
        /// </summary>
        private StatusIndicator GetSerialPortStatus(SerialEventArgs.EventTypesSerial eventType)
        {
            StatusIndicator status = StatusIndicator.Red;
            switch (eventType)
            {
                case SerialEventArgs.EventTypesSerial.Connected:
                    status = StatusIndicator.Green;
                    break;
                case SerialEventArgs.EventTypesSerial.Disconnected:
                    status = StatusIndicator.Red;
                    break;
                case SerialEventArgs.EventTypesSerial.Connecting:
                    status = StatusIndicator.Amber;
                    break;
                case SerialEventArgs.EventTypesSerial.Disconnecting:
                    status = StatusIndicator.Amber;
                    break;
                case SerialEventArgs.EventTypesSerial.Unknown:
                    status = StatusIndicator.Red;
                    break;
            }

            return status;
        }

        private void OnSerialStringArrived(SerialStringArrivedArgs args)
        {
            var handler = SerialStringLineReceived;
            if (handler == null) return;
            handler(this, args);
        }

        private void LogDataToFile(string data)
        {
            _theDataLogger.LogMessage(data);
        }

        /// <summary>
        /// On enable the logger is opened before the flag is set, and on disable the flag is
        /// cleared before closing, so the read thread never sees logging on while its logger is
        /// missing.
        /// </summary>
        public bool LogDataNow
        {
            get { return _logData; }
            set
            {
                if (value)
                {
                    LoggerOpen();
                    _logData = true;
                }
                else
                {
                    _logData = false;
                    LoggerClose();
                }
            }
        }

        public bool LogTx { get; set; } = false;

        public DateTime LogFileDateTime
        {
            get { return _logFileDateTime; }
            set { _logFileDateTime = value; }
        }

        public void SetSubFolder(string aSubFolder)
            => _subFolder = aSubFolder;

        public string LogPath
        {
            get { return _logPath; }
            set { _logPath = value; }
        }

        public string LogFilePath
        {
            get => _logFilePath;
            set => _logFilePath = value;
        }

        private string _subFolder = String.Empty;
        private string _logPath = @"Data\";
        private string _logFilePath = String.Empty;

        /// <summary>
        /// Resets LogFileDateTime and LogFilePath, so the next open uses a fresh timestamped name
        /// unless a path is set again.
        /// </summary>
        private void LoggerClose()
        {
            if (_theDataLogger != null && _theDataLogger.IsOpen())
            {
                RapidMessenger.Debug("SerialRawLogger close: " + _name + ": " + _theDataLogger.LogFilePath);
                _theDataLogger.Close();
                _theDataLogger = null;
            }
            if (_theRawDataLogger != null && _theRawDataLogger.IsOpen())
            {
                RapidMessenger.Debug("SerialRawLogger close: " + _name + ": " + _theRawDataLogger.LogFilePath);
                _theRawDataLogger.Close();
                _theRawDataLogger = null;
            }

            _logFileDateTime = DateTime.MinValue;
            _logFilePath = String.Empty;
        }

        /// <summary>
        /// Without an explicit LogFilePath, the name is the timestamp as
        /// year_month_day_hour_minute_second, then "_", Name and ".raw", placed under the
        /// executable directory, LogPath and the optional subfolder. A preset LogFileDateTime is
        /// used once, then cleared. The ".raw" extension is kept in text mode too.
        /// </summary>
        private void LoggerOpen()
        {
            if (String.IsNullOrWhiteSpace(_logFilePath))
            {
                DateTime dt = _logFileDateTime == DateTime.MinValue ? DateTime.Now : _logFileDateTime;
                _logFileDateTime = DateTime.MinValue;
                string filename = dt.ToString("yyyy_MM_dd_HH_mm_ss") + "_" + _name + ".raw";
                string exepath = RunAtStartUp.GetExecutableDirectory();
                string path = String.IsNullOrEmpty(_subFolder) ? _logPath : Path.Combine(_logPath, _subFolder);
                path = Path.Combine(exepath, path);
                string fullpath = Path.Combine(path, filename);
                RapidMessenger.Debug("SerialRawLogger: " + _name + ": " + fullpath);
                if (LogDataInRawFormat)
                {
                    _theRawDataLogger = new RapidFileLogger(path) { Name = "RapidSerialPort" };
                    _theRawDataLogger.Open(filename);
                }
                else
                    _theDataLogger = new RapidLogger(fullpath, "SerialRawLogger");
            }
            else
            {
                RapidMessenger.Debug("SerialRawLogger: " + _name + ": " + _logFilePath);
                if (LogDataInRawFormat)
                {
                    // The raw logger takes a folder and a file name separately, so the explicit
                    // path is split into both.
                    string dir = Path.GetDirectoryName(_logFilePath);
                    string filename = Path.GetFileName(_logFilePath);
                    _theRawDataLogger = new RapidFileLogger(dir) { Name = "RapidSerialPort" };
                    _theRawDataLogger.Open(filename);
                }
                else
                    _theDataLogger = new RapidLogger(_logFilePath, "SerialRawLogger");
            }
        }

        /// <summary>
        /// Tries each rate for up to one second and accepts a rate when more than 20 bytes arrive
        /// with no byte outside the character set; when several rates pass, the last one in the
        /// list is returned. For example, with only 9600 and 115200 passing, 115200 comes back. The
        /// result is -1 if none passes. The port's open state, reading mode and delegates are saved
        /// and restored afterwards.
        /// </summary>
        public static int DetectValidBaudRate(RapidSerialPort aPort, List<int> aBaudRates = null, ByteArrayHelper.CharSets aCharSets = ByteArrayHelper.CharSets.Gps)
        {
            RapidMessenger.Debug($"{nameof(DetectValidBaudRate)}: STARTED");

            if (aBaudRates == null)
                aBaudRates = new List<int> { 9600, 38400, 57600, 115200, 230400, 460800 };

            RapidMessenger.Debug("Checking baudRates: " + aBaudRates.ToStringList());

            // The original state is captured before anything is changed, so it can be put back at
            // the end.
            bool wasOpen = aPort.IsOpen;
            ReadingModes readingMode = aPort.ReadingMode;
            ProcessSerialData f = aPort._processSerialDataDelegate;
            ProcessSerialStringData d = aPort._processSerialStringDataDelegate;

            long bytesCnt = 0;
            byte[] lookUpChars = ByteArrayHelper.GetLookup(aCharSets);
            bool foundNonChars = false;
            bool portReset = false;
            // Every path installs this handler, which checks the incoming bytes against the
            // character set.
            ProcessSerialData detectionDataArrived = (byte[] data) =>
            {
                // Data is ignored until the rate has been switched and the buffer emptied, so
                // bytes from the previous rate do not count. Each chunk sets the flag from its own
                // content, so it reflects the latest chunk.
                if (portReset)
                {
                    bytesCnt += data.Length;
                    foundNonChars = !ByteArrayHelper.DoesByteArrayContainOnly(data, lookUpChars);
                }
            };

            // Detection needs byte chunks. An open port already in Bytes mode just gets the
            // detection delegate. A line-reading port is closed and reopened in Bytes mode,
            // because the reading mode only takes effect when the read thread is built.
            if (aPort.IsOpen)
            {
                if (aPort.ReadingMode == ReadingModes.Bytes)
                {
                    aPort.SetProcessSerialDataDelegate(detectionDataArrived);
                }
                else
                {
                    aPort.StopReading();
                    aPort.ClosePort();
                    aPort.ReadingMode = ReadingModes.Bytes;
                    aPort.SetProcessSerialDataDelegate(detectionDataArrived);
                    aPort.OpenPort(Modes.SerialPort);
                }
            }
            else
            {
                aPort.ReadingMode = ReadingModes.Bytes;
                aPort.SetProcessSerialDataDelegate(detectionDataArrived);
                aPort.OpenPort(Modes.SerialPort);
            }

            long tikStart;
            // One second in ticks: 10,000,000 ticks of 100 ns each.
            long detectionTimeOut = TimeSpan.TicksPerSecond;
            List<long> detectedBytes = new List<long>();
            int detectedBaudRate = -1;
            // The port is taken as a SerialPort so the rate can be changed directly, without the
            // stop and restart done by the BaudRate property and without touching the stored
            // setting.
            SerialPort port = (SerialPort)aPort._theSerialPort;
            aPort.StartReading();
            foreach (int dataRate in aBaudRates)
            {
                RapidMessenger.Debug("Testing: " + dataRate);

                tikStart = DateTime.UtcNow.Ticks;
                foundNonChars = false;
                port.BaudRate = dataRate;
                aPort.DiscardInBuffer();
                Thread.Sleep(10);
                portReset = true;
                // Progress is measured as the growth of the byte counter that Read updates on the
                // read thread.
                long bytesReadStart = aPort._bytesRead;

                // Polls every 10 ms and stops early on a byte outside the set, or once more than
                // 100 bytes have arrived, which is plenty to judge the rate.
                while (DateTime.UtcNow.Ticks - tikStart < detectionTimeOut)
                {
                    Thread.Sleep(10);

                    long bytesReadDelta = aPort._bytesRead - bytesReadStart;

                    if (foundNonChars)
                    {
                        RapidMessenger.Debug("foundNonChars");
                        break;
                    }

                    if (bytesReadDelta > 100)
                    {
                        RapidMessenger.Debug("Received bytes: " + bytesReadDelta);
                        break;
                    }
                }

                portReset = false;
                detectedBytes.Add(aPort._bytesRead - bytesReadStart);

                // A rate passes only with no foreign bytes and more than 20 new bytes; for example
                // 15 clean bytes in the full second is too few.
                if (!foundNonChars && aPort._bytesRead - bytesReadStart > 20)
                {
                    detectedBaudRate = dataRate;
                }
            }

            aPort.StopReading();

            // If the caller had the port closed, it is closed again. If it was open, it reads
            // again in the caller's reading mode and at the caller's baud rate, without the bytes
            // received at the last tested rate.
            if (!wasOpen)
                aPort.ClosePort();

            // The delegates must be set again here because ClosePort cleared them. When the port
            // was open, StartReading builds a new thread from the restored reading mode, so a
            // line-reading caller gets line reading back.
            aPort.ReadingMode = readingMode;
            aPort.SetProcessSerialDataDelegate(f);
            aPort.SetProcessSerialStringDataDelegate(d);
            if (wasOpen)
            {
                // Puts back the rate kept in the settings, which the probing loop never changed.
                port.BaudRate = aPort.BaudRate;
                aPort.DiscardInBuffer();
                aPort.StartReading();
            }

            RapidMessenger.Debug("bytesRead: " + detectedBytes.ToStringList());
            RapidMessenger.Debug("bytesCnt: " + bytesCnt);
            RapidMessenger.Debug("detectedBaudRate: " + detectedBaudRate);
            RapidMessenger.Debug("DetectValidBaudRate: FINISHED");

            return detectedBaudRate;
        }
    }
}
