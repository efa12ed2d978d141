using System;
using System.Collections.Generic;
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
            SerialPortsMonitor.Ctx = new SynchronizationContext();
            SerialPortsMonitor.SerialPortsMonitorEventHandler handler = (s, a) => { lock (events) events.Add(a); };
            SerialPortsMonitor.GetInstance().SerialPortsMonitorEvents += handler;
            using (var device = new PtyDevice())
            {
                try
                {
                    device.LinkAs(link);
                    Assert.True(SpinWait.SpinUntil(() => events.Any(a => a.TheComPortInfo.Name == link), 6000));
                    Assert.Equal(SerialPortsMonitorEventArgs.EventTypes.ComPortAdded, events.Single().TheEventType);
                    Assert.Contains(link, SerialPortsMonitor.PortNames);
                    Assert.Equal(link, SerialPortsMonitor.GetPortInfo(link.ToUpper()).Name);
                    Assert.Contains(SerialPortsMonitor.FindPortInfosStartsWith("USB Serial"), p => p.Name == link);
                    Assert.Contains(SerialPortsMonitor.FindPortInfosContains(new List<string> { "serial port" }), p => p.Name == link);

                    device.Unlink();
                    Assert.True(SpinWait.SpinUntil(() => events.Count == 2, 6000));
                    Assert.Equal(SerialPortsMonitorEventArgs.EventTypes.ComPortRemoved, events[1].TheEventType);
                    Assert.Equal(link, events[1].TheComPortInfo.Name);
                    Assert.DoesNotContain(link, SerialPortsMonitor.PortNames);
                    Assert.Null(SerialPortsMonitor.GetPortInfo(link));
                }
                finally { SerialPortsMonitor.GetInstance().SerialPortsMonitorEvents -= handler; }
            }
        }
    }

    [Collection("WinForms")]
    public class SerialControlTests
    {
        [Fact]
        public void ControlListsPortConnectsAndSendsTypedLine()
        {
            const string link = "/dev/ttyUSB98";
            using (var device = new PtyDevice())
            {
                device.LinkAs(link);
                SerialPortsMonitor.Close();
                using (var form = new Form())
                {
                    var control = new UserControlSerialPort();
                    form.Controls.Add(control);
                    form.Show();
                    Application.DoEvents();

                    var combo = (ComboBox)typeof(UserControlSerialPort).GetField("comboBoxSerialPorts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
                    Assert.Contains(combo.Items.Cast<ComPortInfo>(), p => p.Name == link);
                    control.SetSelectedPort(SerialPortsMonitor.GetPortInfo(link));
                    control.Connect();
                    Assert.True(control.TheSerialPort.IsOpen);

                    var box = (TextBox)typeof(UserControlSerialPort).GetField("textBoxStringToSend", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
                    box.Text = "HELLO";
                    typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyPressEventArgs('\r') });
                    Assert.Equal("HELLO", device.Receive(5));
                    Assert.Equal("", box.Text);
                }
            }
        }
    }
}
