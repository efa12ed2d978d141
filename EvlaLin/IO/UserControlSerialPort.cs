/*
 * A Windows Forms control that lets a user pick a serial port and baud rate, open and close a
 * RapidSerialPort that reads string lines, type commands to send, stream a file to the port, and
 * watch live counters. The constructor builds the designer controls, then the context menus, then
 * starts the status timer, and last calls SetupSerial, which creates the port and wires the
 * handlers. Port state events go through CodeToast.Async.UI to the Connecting, Connected,
 * Disconnecting and Disconnected methods, which set which controls are enabled and the button
 * caption. Each received line passes through StringDataArrived, which hands the raw text to an
 * optional outside delegate and logs a trimmed copy. A 100 ms timer polls the port's counters
 * while at least one of the three display flags is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace EvlaLin.IO
{
    public class UserControlSerialPort : UserControl
    {
        private readonly ToolTip _toolTip1 = new ToolTip();
        /// <summary>
        /// When true, SetupSerial adds a fixed "File" entry to the shared port list after binding
        /// the combo box to it.
        /// </summary>
        private bool _addFilePort = false;
        /// <summary>
        /// Set by Connected and cleared by Disconnecting and Disconnected.
        /// </summary>
        private bool _firstTimeConnected;
        private bool _showLineRxCount;
        private bool _showRxTxTraffic;
        /// <summary>
        /// Defaults to true, so the constructor starts the status timer even though the other two
        /// display flags start false.
        /// </summary>
        private bool _showReconnects = true;
        private bool _autoReconnect;
        /// <summary>
        /// When true, StringDataArrived writes every received line as a debug message.
        /// </summary>
        public bool ShowRxInConsole = true;
        public delegate void TextBoxSendCallback(string aText);
        /// <summary>
        /// Called with the typed text after Enter sends it, whether or not the port was open.
        /// </summary>
        public TextBoxSendCallback BoxSendCallback = null;
        /// <summary>
        /// Outside handler that receives each line untrimmed, before it is logged; it may be null.
        /// </summary>
        private RapidSerialPort.ProcessSerialStringData _processSerialStringDataDelegate;

        private RapidSerialPort _theSerialPort;

        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread; StartTimer creates it on first
        /// use.
        /// </summary>
        private Timer _statusTimer;
        /// <summary>
        /// Initial folder for the Send File dialog; it is ignored while empty.
        /// </summary>
        private string _sendStartUpFolder = String.Empty;

        private ContextMenuStrip _menuStrip;

        private ToolStripMenuItem _toolStripMenuItemShowLines;
        private ToolStripMenuItem _toolStripMenuItemShowTraffic;
        private ToolStripMenuItem _toolStripMenuItemToggleAutoReconnect;
        private ToolStripMenuItem _toolStripMenuItemToggleShowRxInConsole;
        private ToolStripMenuItem _toolStripMenuItemToggleShowReconnects;

        private IContainer components = null;
        private GroupBox groupBoxSerial;
        private TableLayoutPanel tableLayoutPanel1;
        private ComboBox comboBoxSerialPorts;
        private Label labelBaud;
        private Label labelSend;
        private ComboBox comboBoxBaudRates;
        private TextBox textBoxStringToSend;
        private Button buttonConnect;
        private CheckBox checkBoxLogToFile;
        private Label labelTag1;
        private Label labelLinesRx;
        private Label labelTrafic;
        private Label labelReconnects;

        public UserControlSerialPort()
        {
            // Must run first, because the menu setup and the visibility lines below use the
            // designer controls.
            InitializeComponent();
            SetupContextMenu();

            // Each label's visibility follows its flag before the timer is started or stopped.
            labelLinesRx.Visible = _showLineRxCount;
            labelTrafic.Visible = _showRxTxTraffic;
            labelReconnects.Visible = _showReconnects;
            StatusTimerStartStop();

            _toolTip1.SetToolTip(labelLinesRx, "String lines read");
            _toolTip1.SetToolTip(labelTrafic, "Traffic in bytes");
            _toolTip1.SetToolTip(labelReconnects, "Number of times the port was automatically reconnected");

            // Runs last, after the menus and timer exist, because it binds the combo boxes and
            // creates the port that the handlers use.
            SetupSerial();
        }
        public Label LabelTag1 => labelTag1;

        /// <summary>
        /// Each display setter shows or hides its label and then rechecks whether the timer still
        /// has something to refresh.
        /// </summary>
        public bool ShowLineRxCount
        {
            get { return _showLineRxCount; }
            set
            {
                _showLineRxCount = value;
                labelLinesRx.Visible = _showLineRxCount;
                StatusTimerStartStop();
            }
        }
        public bool ShowRxTxTraffic
        {
            get { return _showRxTxTraffic; }
            set
            {
                _showRxTxTraffic = value;
                labelTrafic.Visible = _showRxTxTraffic;
                StatusTimerStartStop();
            }
        }
        public bool ShowReconnects
        {
            get { return _showReconnects; }
            set
            {
                _showReconnects = value;
                labelReconnects.Visible = _showReconnects;
                StatusTimerStartStop();
            }
        }
        /// <summary>
        /// The value is kept here as well because the port does not exist until SetupSerial runs,
        /// and SetupSerial copies it across.
        /// </summary>
        public bool AutoReconnect
        {
            get { return _autoReconnect; }
            set { _autoReconnect = value; if (_theSerialPort != null) _theSerialPort.AutoReconnect = _autoReconnect; }
        }
        public RapidSerialPort TheSerialPort => _theSerialPort;

        /// <summary>
        /// The items are boxed ints from ComPortSetting, so the getter needs a selected item to
        /// unbox.
        /// </summary>
        public int BaudRate
        {
            get { return (int)comboBoxBaudRates.SelectedItem; }
            set { comboBoxBaudRates.SelectedItem = value; }
        }

        /// <summary>
        /// The control's Text maps to the group box caption, e.g. setting "Serial A" relabels the
        /// frame.
        /// </summary>
        public override string Text
        {
            get { return groupBoxSerial.Text; }
            set { groupBoxSerial.Text = value; }
        }

        #region setup
        /// <summary>
        /// Null is ignored, and the comparison is by reference, so a different ComPortInfo instance
        /// with the same content is still assigned.
        /// </summary>
        public void SetSelectedPort(ComPortInfo aComPortInfo)
        {
            if (aComPortInfo != null && (comboBoxSerialPorts.SelectedItem != aComPortInfo))
                comboBoxSerialPorts.SelectedItem = aComPortInfo;
        }

        public void Connect()
        {
            PortConnect();
        }

        private void SetupSerial()
        {
            // The port is created once and reused for every connect and disconnect; the line
            // handler is set here and set again in PortConnect.
            _theSerialPort = new RapidSerialPort(RapidSerialPort.ReadingModes.StringLines);
            _theSerialPort.AutoReconnect = _autoReconnect;
            _theSerialPort.SerialEvents += TheSerialPort_SerialEvents;
            _theSerialPort.SetProcessSerialStringDataDelegate(StringDataArrived);


            buttonConnect.Click += buttonConnect_Click;
            textBoxStringToSend.KeyPress += TextBoxStringToSendKeyPress;
            checkBoxLogToFile.CheckedChanged += checkBoxLogToFile_CheckedChanged;

            //copy serial info
            comboBoxSerialPorts.DataSource = SerialPortsMonitor.PortInfos;
            // The entry is appended to SerialPortsMonitor.PortInfos itself, the list the combo box
            // is bound to.
            if (_addFilePort)
            {
                var newport = new ComPortInfo { Name = "File", Fixed = true };
                SerialPortsMonitor.PortInfos.Add(newport);
            }

            comboBoxBaudRates.Items.AddRange(ComPortSetting.GetPossibleBaudRates().ToArray());
            // Defaults to 115200; the combo box matches the boxed int by value against the items
            // added above.
            comboBoxBaudRates.SelectedItem = 115200;
        }
        /// <summary>
        /// Closing on handle destruction stops reading and releases the port when the control
        /// leaves the screen.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            Close();
            base.OnHandleDestroyed(e);
        }
        /// <summary>
        /// Reading is stopped before the port is closed, the same order PortDisconnect uses; the
        /// port monitor is closed afterwards.
        /// </summary>
        private void Close()
        {
            if (_theSerialPort != null)
            {
                _theSerialPort.StopReading();
                _theSerialPort.ClosePort();
            }
            SerialPortsMonitor.Close();
        }

        /// <summary>
        /// The timer runs while at least one counter label is shown and is stopped once all three
        /// flags are false.
        /// </summary>
        private void StatusTimerStartStop()
        {
            if (_showRxTxTraffic || _showLineRxCount || _showReconnects)
                StartTimer();
            else
                StopTimer();
        }
        private void StartTimer()
        {
            if (_statusTimer == null)
            {
                // At 100 ms the labels refresh up to ten times a second.
                _statusTimer = new Timer { Interval = 100 };
                _statusTimer.Tick += _statusTimer_Tick;
            }
            _statusTimer.Start();
        }
        private void StopTimer()
        {
            _statusTimer?.Stop();
        }

        /// <summary>
        /// Only the labels whose flags are set get new text; hidden ones keep their last value.
        /// </summary>
        private void _statusTimer_Tick(object sender, EventArgs e)
        {
            if (_theSerialPort != null)
            {
                if (_showLineRxCount)
                    labelLinesRx.Text = @"Lines Rx: " + _theSerialPort?.LinesRead;
                if (_showRxTxTraffic)
                {
                    labelTrafic.Text = @"Rx: " + _theSerialPort?.BytesRead + @" Tx: " + _theSerialPort?.BytesSend;
                }
                if (_showReconnects)
                    labelReconnects.Text = @"Reconnects: " + _theSerialPort?.ReconnectCount;

            }
        }
        #endregion

        /// <summary>
        /// Five toggle items go on the control's own menu, and a separate Send File menu goes only
        /// on the "Send:" label.
        /// </summary>
        private void SetupContextMenu()
        {
            _menuStrip = new ContextMenuStrip();
            // Each item flips its property through the setter, so label visibility, the timer and
            // the port's AutoReconnect stay in step.
            _toolStripMenuItemShowLines = new ToolStripMenuItem("Toggle Show Lines Rx", null, (s, args) => ShowLineRxCount = !ShowLineRxCount)
            {
                Checked = ShowLineRxCount
            };
            _toolStripMenuItemShowTraffic = new ToolStripMenuItem("Toggle Traffic In Bytes", null, (s, args) => ShowRxTxTraffic = !ShowRxTxTraffic)
            {
                Checked = ShowRxTxTraffic
            };
            _toolStripMenuItemToggleShowReconnects = new ToolStripMenuItem("Toggle Show Reconnects", null, (s, args) => ShowReconnects = !ShowReconnects)
            {
                Checked = ShowReconnects
            };
            _toolStripMenuItemToggleShowRxInConsole = new ToolStripMenuItem("Toggle Show RX in console", null, (s, args) => ShowRxInConsole = !ShowRxInConsole)
            {
                Checked = ShowRxInConsole
            };
            _toolStripMenuItemToggleAutoReconnect = new ToolStripMenuItem("Toggle AutoReconnect", null, (s, args) => AutoReconnect = !AutoReconnect)
            {
                Checked = AutoReconnect
            };

            _menuStrip.Items.Clear();
            _menuStrip.Items.Add(_toolStripMenuItemShowLines);
            _menuStrip.Items.Add(_toolStripMenuItemShowTraffic);
            _menuStrip.Items.Add(_toolStripMenuItemToggleShowReconnects);
            _menuStrip.Items.Add(_toolStripMenuItemToggleShowRxInConsole);
            _menuStrip.Items.Add(_toolStripMenuItemToggleAutoReconnect);
            _menuStrip.Opening += MenuStrip_Opening;
            ContextMenuStrip = _menuStrip;


            var menuItemSendFile = new ToolStripMenuItem("Send File", null, MenuItemSendFile_Click);
            var labelcontextmenustrip = new ContextMenuStrip();
            labelcontextmenustrip.Items.Clear();
            labelcontextmenustrip.Items.Add(menuItemSendFile);
            labelSend.ContextMenuStrip = labelcontextmenustrip;
        }
        /// <summary>
        /// The check marks are refreshed every time the menu opens, because the properties can also
        /// be changed from code.
        /// </summary>
        private void MenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _toolStripMenuItemShowLines.Checked = ShowLineRxCount;
            _toolStripMenuItemShowTraffic.Checked = ShowRxTxTraffic;
            _toolStripMenuItemToggleAutoReconnect.Checked = AutoReconnect;
            _toolStripMenuItemToggleShowReconnects.Checked = ShowReconnects;
            _toolStripMenuItemToggleShowRxInConsole.Checked = ShowRxInConsole;
            e.Cancel = false;
        }
        
        /// <summary>
        /// Works only while the port is open; the file is chosen on the UI thread and then sent
        /// through CodeToast.Async.Do.
        /// </summary>
        private void MenuItemSendFile_Click(object sender, EventArgs e)
        {
            if (_theSerialPort != null && _theSerialPort.IsOpen)
            {
                OpenFileDialog OpenFileDialog1 = new OpenFileDialog();
                if (!string.IsNullOrEmpty(_sendStartUpFolder))
                    OpenFileDialog1.InitialDirectory = _sendStartUpFolder;
                DialogResult result = OpenFileDialog1.ShowDialog();
                if (result == DialogResult.OK)
                {
                    CodeToast.Async.Do(() =>
                    {
                        SendFileToSerial(OpenFileDialog1.FileName);
                    });
                }
            }
        }

        /// <summary>
        /// Each pass reads one byte, writes it, and then waits until about 1 ms after the write
        /// before the next byte, so a 10,000 byte file takes at least about 10 seconds. Progress is
        /// logged in 5% steps. For example, with 1000 bytes, after byte 51 perc is 0.051, which is
        /// above 0.05, so it is logged and the next threshold becomes 0.10.
        /// </summary>
        public void SendFileToSerial(string fileName)
        {
            using (var binaryReader = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // Read asks for one byte at a time, so only buf[0] is filled on each pass.
                int bufsize = 10;
                byte[] buf = new byte[bufsize];
                int timeout = 1;
                float perc = 0;
                float nextperc = 0.05f;
                // Used only to work out the progress ratio; for an empty file it is 0, so perc
                // becomes NaN, no step is logged and the final line prints NaN.
                int total = (int)binaryReader.BaseStream.Length;

                RapidMessenger.Debug("Sending File: " + fileName);
                RapidMessenger.Debug("Size: " + total + "bytes");
                int bytesread;
                do
                {
                    // Returns 0 at the end of the file. The last pass writes nothing but still
                    // waits and updates progress before the loop ends.
                    bytesread = binaryReader.Read(buf, 0, 1);
                    if (bytesread > 0)
                        _theSerialPort.Write(buf, 0, bytesread);

                    // The deadline is taken after the write, so the time spent writing adds to the
                    // 1 ms gap instead of being counted in it.
                    DateTime timedone = DateTime.Now.AddMilliseconds(timeout);
                    perc = (float)binaryReader.BaseStream.Position / total;
                    if (perc > nextperc)
                    {
                        RapidMessenger.Debug("percent: " + perc.ToString("P") + " done");
                        nextperc += 0.05f;
                    }
                    // Sleeps in 1 ms steps until the deadline passes.
                    while (DateTime.Now.Ticks < timedone.Ticks)
                        Thread.Sleep(1);
                }
                while (bytesread > 0);
                //at the end of the file

                RapidMessenger.Debug("percent: " + perc.ToString("P") + " done");
                // Once the loop has ended, the stream position equals the file length, so this is
                // the number of bytes written.
                RapidMessenger.Debug("bytes send: " + binaryReader.BaseStream.Position.ToString());
            }
        }

        public string SendStartUpFolder
        {
            get { return _sendStartUpFolder; }
            set { _sendStartUpFolder = value; }
        }

        /// <summary>
        /// Each state change is passed to CodeToast.Async.UI together with this control; Unknown
        /// events change nothing.
        /// </summary>
        private void TheSerialPort_SerialEvents(object sender, SerialEventArgs args)
        {
            switch (args.TheEventType)
            {
                case SerialEventArgs.EventTypesSerial.Connecting:
                    CodeToast.Async.UI(() => { Connecting(); }, this);
                    break;
                case SerialEventArgs.EventTypesSerial.Connected:
                    CodeToast.Async.UI(() => { Connected(); }, this);
                    break;
                case SerialEventArgs.EventTypesSerial.Disconnecting:
                    CodeToast.Async.UI(() => { Disconnecting(); }, this);
                    break;
                case SerialEventArgs.EventTypesSerial.Disconnected:
                    CodeToast.Async.UI(() => { Disconnected(); }, this);
                    break;
                case SerialEventArgs.EventTypesSerial.Unknown:
                    break;
            }
        }

        /// <summary>
        /// Disabling the group box also disables the connect button and its other children until
        /// Connected or Disconnected enables it again.
        /// </summary>
        private void Connecting()
        {
            comboBoxSerialPorts.Enabled = false;
            comboBoxBaudRates.Enabled = false;
            textBoxStringToSend.Enabled = false;
            groupBoxSerial.Enabled = false;

            // Shows the port the connection is actually using in the combo box, which can differ
            // from the user's choice, for example after an automatic reconnect.
            SetSelectedPort(_theSerialPort?.GetComPortInfo());
            buttonConnect.Text = "Connecting...";
        }
        private void Connected()
        {
            comboBoxSerialPorts.Enabled = false;
            comboBoxBaudRates.Enabled = false;
            textBoxStringToSend.Enabled = true;
            groupBoxSerial.Enabled = true;
            SetSelectedPort(_theSerialPort?.GetComPortInfo());

            buttonConnect.Text = "Disconnect";
            _firstTimeConnected = true;
            // Logging is turned on again on every connect if the Log box is checked, so it
            // continues after a reconnect.
            if (checkBoxLogToFile.Checked && !_theSerialPort.LogDataNow)
                _theSerialPort.LogDataNow = true;
        }
        /// <summary>
        /// Restores the port and baud pickers but keeps the send box disabled until the next
        /// Connected.
        /// </summary>
        private void Disconnected()
        {
            comboBoxSerialPorts.Enabled = true;
            comboBoxBaudRates.Enabled = true;
            textBoxStringToSend.Enabled = false;
            groupBoxSerial.Enabled = true;
            buttonConnect.Text = "Connect";

            _firstTimeConnected = false;
        }
        private void Disconnecting()
        {
            comboBoxSerialPorts.Enabled = false;
            comboBoxBaudRates.Enabled = false;
            textBoxStringToSend.Enabled = false;
            groupBoxSerial.Enabled = false;
            buttonConnect.Text = "Disconnecting";

            _firstTimeConnected = false;
        }

        /// <summary>
        /// Copies the selected port name and baud into the port settings before OpenPort, then
        /// starts reading only after the port is open.
        /// </summary>
        private void PortConnect()
        {
            if (comboBoxSerialPorts.SelectedItem == null)
            {
                RapidMessenger.Warning("UserControlSerialPort.PortConnect: Nothing selected");
                return;
            }

            // Items come from SerialPortsMonitor.PortInfos, so each one is a ComPortInfo.
            _theSerialPort.CurrentSerialSettings.PortName = ((ComPortInfo)comboBoxSerialPorts.SelectedItem).Name;
            _theSerialPort.CurrentSerialSettings.BaudRate = (int)comboBoxBaudRates.SelectedItem;

            _theSerialPort.SetProcessSerialStringDataDelegate(StringDataArrived);
            _theSerialPort.OpenPort(RapidSerialPort.Modes.SerialPort);
            _theSerialPort.StartReading();
        }

        /// <summary>
        /// The same stop-then-close order as Close, but the port monitor is left running.
        /// </summary>
        private void PortDisconnect()
        {
            _theSerialPort.StopReading();
            _theSerialPort.ClosePort();
        }

        /// <summary>
        /// Takes effect on the next received line; passing null turns off forwarding.
        /// </summary>
        public void SetProcessSerialStringDataDelegate(RapidSerialPort.ProcessSerialStringData aProcessSerialStringDataDelegate)
        {
            _processSerialStringDataDelegate = aProcessSerialStringDataDelegate;
        }

        /// <summary>
        /// For an input of " OK\r", the outside delegate gets " OK\r", the console shows "Serial:
        /// RX: OK", and "OK" is returned to the port.
        /// </summary>
        private object StringDataArrived(string serialdata)
        {
            string line = serialdata.Trim();
            _processSerialStringDataDelegate?.Invoke(serialdata);

            if (ShowRxInConsole)
                RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, "Serial: RX: " + line);
            return line;
        }

        /// <summary>
        /// When the port is missing or closed, nothing is written and the command is logged as a
        /// warning instead of a debug message.
        /// </summary>
        public void WriteCommand(string tempCommand)
        {
            if (_theSerialPort != null && _theSerialPort.IsOpen)
            {
                RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Debug, "Serial: TX: " + tempCommand);
                _theSerialPort.Write(tempCommand);
            }
            else
            {
                RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.Warning, "Serial: TX: " + tempCommand);
            }
        }

        /// <summary>
        /// Only Enter (char 13) sends; every other key passes through to the text box unchanged.
        /// </summary>
        private void TextBoxStringToSendKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != 13)
                return;

            textBoxStringToSend.Enabled = false;
            // Marking the key handled stops the text box from processing the Enter itself.
            e.Handled = true;

            string temptxt = textBoxStringToSend.Text;
            WriteCommand(temptxt);


            textBoxStringToSend.Text = "";
            textBoxStringToSend.Enabled = true;
            textBoxStringToSend.Focus();

            // Called last, after the box has been cleared and refocused, with the text captured
            // before clearing.
            BoxSendCallback?.Invoke(temptxt);
        }

        /// <summary>
        /// The button toggles on the port's IsOpen state, not on its caption.
        /// </summary>
        private void buttonConnect_Click(object sender, EventArgs e)
        {
            if (_theSerialPort != null && _theSerialPort.IsOpen)
                PortDisconnect();
            else
                PortConnect();
        }

        /// <summary>
        /// Switches logging at once if the port exists; Connected applies the box again on each
        /// later connect.
        /// </summary>
        private void checkBoxLogToFile_CheckedChanged(object sender, EventArgs e)
        {
            if (_theSerialPort != null)
                _theSerialPort.LogDataNow = checkBoxLogToFile.Checked;
        }

        /// <summary>
        /// The status timer is created in code and never added to components, so it is disposed
        /// separately here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
                _statusTimer?.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Lays out a 10-row grid of 30 px rows, with a 50 px label column and a second column that
        /// takes the remaining width.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBoxSerial = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.comboBoxSerialPorts = new System.Windows.Forms.ComboBox();
            this.labelBaud = new System.Windows.Forms.Label();
            this.labelSend = new System.Windows.Forms.Label();
            this.comboBoxBaudRates = new System.Windows.Forms.ComboBox();
            this.textBoxStringToSend = new System.Windows.Forms.TextBox();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.checkBoxLogToFile = new System.Windows.Forms.CheckBox();
            this.labelTag1 = new System.Windows.Forms.Label();
            this.labelLinesRx = new System.Windows.Forms.Label();
            this.labelTrafic = new System.Windows.Forms.Label();
            this.labelReconnects = new System.Windows.Forms.Label();
            this.groupBoxSerial.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxSerial
            // 
            this.groupBoxSerial.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBoxSerial.Controls.Add(this.tableLayoutPanel1);
            this.groupBoxSerial.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxSerial.Location = new System.Drawing.Point(0, 0);
            this.groupBoxSerial.Name = "groupBoxSerial";
            this.groupBoxSerial.Size = new System.Drawing.Size(222, 312);
            this.groupBoxSerial.TabIndex = 4;
            this.groupBoxSerial.TabStop = false;
            this.groupBoxSerial.Text = "Serial";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.comboBoxSerialPorts, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelBaud, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelSend, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.comboBoxBaudRates, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.textBoxStringToSend, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.buttonConnect, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.checkBoxLogToFile, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.labelTag1, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.labelLinesRx, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.labelTrafic, 0, 7);
            this.tableLayoutPanel1.Controls.Add(this.labelReconnects, 0, 8);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 10;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(216, 293);
            this.tableLayoutPanel1.TabIndex = 7;
            // 
            // comboBoxSerialPorts
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.comboBoxSerialPorts, 2);
            this.comboBoxSerialPorts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxSerialPorts.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSerialPorts.FormattingEnabled = true;
            this.comboBoxSerialPorts.Location = new System.Drawing.Point(3, 3);
            this.comboBoxSerialPorts.Name = "comboBoxSerialPorts";
            this.comboBoxSerialPorts.Size = new System.Drawing.Size(210, 21);
            this.comboBoxSerialPorts.TabIndex = 0;
            // 
            // labelBaud
            // 
            this.labelBaud.AutoSize = true;
            this.labelBaud.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelBaud.Location = new System.Drawing.Point(3, 30);
            this.labelBaud.Name = "labelBaud";
            this.labelBaud.Size = new System.Drawing.Size(44, 30);
            this.labelBaud.TabIndex = 5;
            this.labelBaud.Text = "Baud:";
            this.labelBaud.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelSend
            // 
            this.labelSend.AutoSize = true;
            this.labelSend.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelSend.Location = new System.Drawing.Point(3, 90);
            this.labelSend.Name = "labelSend";
            this.labelSend.Size = new System.Drawing.Size(44, 30);
            this.labelSend.TabIndex = 3;
            this.labelSend.Text = "Send:";
            this.labelSend.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // comboBoxBaudRates
            // 
            this.comboBoxBaudRates.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxBaudRates.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxBaudRates.FormattingEnabled = true;
            this.comboBoxBaudRates.Location = new System.Drawing.Point(53, 33);
            this.comboBoxBaudRates.Name = "comboBoxBaudRates";
            this.comboBoxBaudRates.Size = new System.Drawing.Size(160, 21);
            this.comboBoxBaudRates.TabIndex = 4;
            // 
            // textBoxStringToSend
            // 
            this.textBoxStringToSend.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxStringToSend.Location = new System.Drawing.Point(53, 93);
            this.textBoxStringToSend.Name = "textBoxStringToSend";
            this.textBoxStringToSend.Size = new System.Drawing.Size(160, 20);
            this.textBoxStringToSend.TabIndex = 2;
            // 
            // buttonConnect
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.buttonConnect, 2);
            this.buttonConnect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonConnect.Location = new System.Drawing.Point(3, 63);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(210, 24);
            this.buttonConnect.TabIndex = 1;
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.UseVisualStyleBackColor = true;
            // 
            // checkBoxLogToFile
            // 
            this.checkBoxLogToFile.AutoSize = true;
            this.checkBoxLogToFile.Location = new System.Drawing.Point(3, 123);
            this.checkBoxLogToFile.Name = "checkBoxLogToFile";
            this.checkBoxLogToFile.Size = new System.Drawing.Size(44, 17);
            this.checkBoxLogToFile.TabIndex = 6;
            this.checkBoxLogToFile.Text = "Log";
            this.checkBoxLogToFile.UseVisualStyleBackColor = true;
            // 
            // labelTag1
            // 
            this.labelTag1.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.labelTag1, 2);
            this.labelTag1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTag1.Location = new System.Drawing.Point(3, 150);
            this.labelTag1.Name = "labelTag1";
            this.labelTag1.Size = new System.Drawing.Size(210, 30);
            this.labelTag1.TabIndex = 7;
            // 
            // labelLinesRx
            // 
            this.labelLinesRx.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.labelLinesRx, 2);
            this.labelLinesRx.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelLinesRx.Location = new System.Drawing.Point(3, 180);
            this.labelLinesRx.Name = "labelLinesRx";
            this.labelLinesRx.Size = new System.Drawing.Size(210, 30);
            this.labelLinesRx.TabIndex = 8;
            this.labelLinesRx.Text = "Lines Rx:  --";
            this.labelLinesRx.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelTrafic
            // 
            this.labelTrafic.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.labelTrafic, 2);
            this.labelTrafic.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTrafic.Location = new System.Drawing.Point(3, 210);
            this.labelTrafic.Name = "labelTrafic";
            this.labelTrafic.Size = new System.Drawing.Size(210, 30);
            this.labelTrafic.TabIndex = 9;
            this.labelTrafic.Text = "Rx: -- Tx: --";
            this.labelTrafic.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelReconnects
            // 
            this.labelReconnects.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.labelReconnects, 2);
            this.labelReconnects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelReconnects.Location = new System.Drawing.Point(3, 240);
            this.labelReconnects.Name = "labelReconnects";
            this.labelReconnects.Size = new System.Drawing.Size(210, 30);
            this.labelReconnects.TabIndex = 10;
            this.labelReconnects.Text = "Reconnects: --";
            this.labelReconnects.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UserControlSerialPort
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxSerial);
            this.Name = "UserControlSerialPort";
            this.Size = new System.Drawing.Size(222, 312);
            this.groupBoxSerial.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
