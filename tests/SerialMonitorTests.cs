/*
 * Tests for the serial-port monitor and the serial-port user control, run against pseudo-terminals
 * opened by PtyDevice. A port appears to the monitor when a symbolic link with a /dev/ttyUSB name
 * is made to the pseudo-terminal, and disappears when the link is removed. The tests wait up to 6
 * s for each change. The tests share the monitor singleton, so they unlink their names and close
 * the monitor to leave it clean for the next test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvlaLin.IO;
using Xunit;

namespace Tests
{
    [Collection("Serial")]
    public class SerialMonitorTests
    {
        [Fact]
        public void PortThatComesAndGoesIsAddedRemovedAndFound()
        {
            const string link = "/dev/ttyUSB97";
            var events = new List<SerialPortsMonitorEventArgs>();
            // A plain SynchronizationContext has no message loop behind it. The handler locks the
            // list because it may run on another thread, and the test polls the list under the
            // same lock.
            SerialPortsMonitor.Ctx = new SynchronizationContext();
            SerialPortsMonitor.SerialPortsMonitorEventHandler handler = (s, a) => { lock (events) events.Add(a); };
            SerialPortsMonitor.GetInstance().SerialPortsMonitorEvents += handler;
            using (var device = new PtyDevice())
            {
                try
                {
                    Assert.Equal(0, PtyDevice.symlink(device.Port, link));
                    // Exactly one event must have arrived: the addition, named after the link and
                    // not after the pseudo-terminal it points to.
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count == 1; }, 6000));
                    Assert.Equal(SerialPortsMonitorEventArgs.EventTypes.ComPortAdded, events[0].TheEventType);
                    Assert.Equal(link, events[0].TheComPortInfo.Name);
                    Assert.Contains(link, SerialPortsMonitor.PortNames);
                    // Looking up the upper-cased name must still find the port.
                    Assert.Equal(link, SerialPortsMonitor.GetPortInfo(link.ToUpper()).Name);
                    // The searches by description prefix and by substring must both return the
                    // linked port.
                    Assert.Contains(SerialPortsMonitor.FindPortInfosStartsWith("USB Serial"), p => p.Name == link);
                    Assert.Contains(SerialPortsMonitor.FindPortInfosContains(new List<string> { "serial port" }), p => p.Name == link);

                    // Removing the link must raise a second event, a removal, after which the name
                    // is gone and a lookup returns null.
                    PtyDevice.unlink(link);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count == 2; }, 6000));
                    Assert.Equal(SerialPortsMonitorEventArgs.EventTypes.ComPortRemoved, events[1].TheEventType);
                    Assert.Equal(link, events[1].TheComPortInfo.Name);
                    Assert.DoesNotContain(link, SerialPortsMonitor.PortNames);
                    Assert.Null(SerialPortsMonitor.GetPortInfo(link));
                }
                finally
                {
                    // Unlinking again in finally only returns an error if the link is already
                    // gone, and it cleans up if an assertion failed earlier. Removing the handler
                    // stops later tests from adding to this list.
                    PtyDevice.unlink(link);
                    SerialPortsMonitor.GetInstance().SerialPortsMonitorEvents -= handler;
                }
            }
        }

        [Fact]
        public void MonitorMadeOnAThreadWithoutContextListsAPortThatComes()
        {
            const string link = "/dev/ttyUSB97";
            // Closing first makes GetInstance build a new monitor. Building it on a new thread
            // means it is created where SynchronizationContext.Current is null.
            SerialPortsMonitor.Close();
            var maker = new Thread(() => SerialPortsMonitor.GetInstance());
            maker.Start();
            maker.Join();
            using (var device = new PtyDevice())
            {
                try
                {
                    Assert.Equal(0, PtyDevice.symlink(device.Port, link));
                    Assert.True(SpinWait.SpinUntil(() => SerialPortsMonitor.PortNames.Contains(link), 6000));
                }
                finally
                {
                    PtyDevice.unlink(link);
                    // The next monitor starts without this name, so a test that links it again is told.
                    SerialPortsMonitor.Close();
                }
            }
        }
    }

    [Collection("WinForms")]
    public class SerialControlTests
    {
        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null, and the
        /// GetValue call then throws.
        /// </summary>
        private static T Field<T>(object anObject, string aName) =>
            (T)anObject.GetType().GetField(aName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(anObject);

        [Fact]
        public void ControlListsPortConnectsAndSendsTypedLine()
        {
            const string link = "/dev/ttyUSB98";
            using (var device = new PtyDevice())
            using (var form = new Form())
            {
                try
                {
                    Assert.Equal(0, PtyDevice.symlink(device.Port, link));
                    // The link exists before the monitor is closed and the control is created, so
                    // the port must be listed from the start and not through a later event.
                    SerialPortsMonitor.Close();
                    var control = new UserControlSerialPort();
                    form.Controls.Add(control);
                    form.Show();
                    // DoEvents runs the pending messages before the combo box items are read.
                    Application.DoEvents();
                    Assert.Contains(Field<ComboBox>(control, "comboBoxSerialPorts").Items.Cast<ComPortInfo>(), p => p.Name == link);

                    control.SetSelectedPort(SerialPortsMonitor.GetPortInfo(link));
                    SerialPortTests.ConnectAndWaitForReading(control.TheSerialPort, control.Connect);
                    var box = Field<TextBox>(control, "textBoxStringToSend");
                    box.Text = "HELLO";
                    // OnKeyPress is protected, so reflection is used to send a carriage return to
                    // the box. The typed text must reach the device and the box must be cleared.
                    typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyPressEventArgs('\r') });
                    Assert.Equal("HELLO", device.Receive(5));
                    Assert.Equal("", box.Text);
                }
                finally { PtyDevice.unlink(link); }
            }
        }

        [Fact]
        public void SendFileSendsAFileThatIsOpenElsewhere()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "FILE");
            using (var device = new PtyDevice())
            using (var control = new UserControlSerialPort())
            using (new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.Read))
            {
                // The port name points straight at the pseudo-terminal, with no link and no
                // monitor involved.
                control.TheSerialPort.CurrentSerialSettings.PortName = device.Port;
                SerialPortTests.ConnectAndWaitForReading(control.TheSerialPort);
                string sent;
                try { control.SendFileToSerial(path); sent = device.Receive(4); }
                finally { control.TheSerialPort.Close(); }
                Assert.Equal("FILE", sent);
            }
            // The file is deleted only after the writing stream has been disposed at the end of
            // the using block.
            File.Delete(path);
        }
    }
}
