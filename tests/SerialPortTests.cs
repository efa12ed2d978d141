using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using EvlaLin.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The serial tests share the pseudo-terminals, /dev links and the port monitor, so they run on
    /// their own, after the tests that run in parallel. Opening a pseudo-terminal as a serial port
    /// needs the modem-line stand-in: LD_PRELOAD=stubs/ptyshim/libptyshim.so.
    /// </summary>
    [CollectionDefinition("Serial", DisableParallelization = true)]
    public class SerialCollection
    {
    }

    /// <summary>
    /// The serial device: the master side of a pseudo-terminal, whose slave (SlavePath) is the port.
    /// </summary>
    internal sealed class PtyDevice : IDisposable
    {
        /// <summary>The termios speed code of 38400 baud.</summary>
        public const uint B38400 = 15;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd { public int Fd; public short Events; public short REvents; }

        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int fcntl(int fd, int cmd, int arg);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern int poll(ref PollFd fds, uint count, int timeout);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern uint cfgetospeed(byte[] termios);
        [DllImport("libc")] private static extern int symlink(string target, string link);
        [DllImport("libc")] private static extern int unlink(string path);

        private readonly int _master;
        private string _link;

        public PtyDevice()
        {
            _master = posix_openpt(2 | 0x100);   // O_RDWR | O_NOCTTY
            grantpt(_master);
            unlockpt(_master);
            fcntl(_master, 4, 0x800);            // F_SETFL O_NONBLOCK: a full line never blocks the device
            SlavePath = Marshal.PtrToStringAnsi(ptsname(_master));
        }

        public string SlavePath { get; }

        /// <summary>The speed the port has set (read through the master).</summary>
        public uint Speed
        {
            get { var termios = new byte[64]; tcgetattr(_master, termios); return cfgetospeed(termios); }
        }

        /// <summary>Makes the port show up as aLink, e.g. /dev/ttyUSB97.</summary>
        public string LinkAs(string aLink)
        {
            unlink(aLink);
            Assert.Equal(0, symlink(SlavePath, aLink));
            return _link = aLink;
        }

        public void Unlink()
        {
            unlink(_link);
        }

        public void Send(string aText) => Send(Encoding.ASCII.GetBytes(aText));

        public void Send(byte[] aBytes) => write(_master, aBytes, (IntPtr)aBytes.Length);

        /// <summary>What the port sent, until aCount characters came or aTimeoutMs passed.</summary>
        public string Receive(int aCount, int aTimeoutMs = 3000)
        {
            var text = new StringBuilder();
            var buffer = new byte[256];
            var end = DateTime.UtcNow.AddMilliseconds(aTimeoutMs);
            while (text.Length < aCount && DateTime.UtcNow < end)
            {
                var fds = new PollFd { Fd = _master, Events = 1 };
                if (poll(ref fds, 1, 50) > 0)
                {
                    long n = (long)read(_master, buffer, (IntPtr)buffer.Length);
                    if (n > 0)
                        text.Append(Encoding.ASCII.GetString(buffer, 0, (int)n));
                }
            }
            return text.ToString();
        }

        public void Dispose()
        {
            if (_link != null)
                Unlink();
            close(_master);
        }
    }

    [Collection("Serial")]
    public class SerialPortTests
    {
        private static RapidSerialPort MakePort(PtyDevice aDevice, List<string> aLines)
        {
            var port = new RapidSerialPort();
            port.CurrentSerialSettings.PortName = aDevice.SlavePath;
            port.CurrentSerialSettings.BaudRate = 115200;
            port.SetProcessSerialStringDataDelegate(line => { lock (aLines) aLines.Add(line); return null; });
            return port;
        }

        private static bool WaitFor(Func<bool> aCondition) => SpinWait.SpinUntil(aCondition, 5000);

        [Fact]
        public void LinesFromDeviceArriveOneCallPerLineAndAreCounted()
        {
            var lines = new List<string>();
            var raised = new List<string>();
            using (var device = new PtyDevice())
            {
                var port = MakePort(device, lines);
                port.SerialStringLineReceived += (s, a) => { lock (raised) raised.Add(a.Data); };
                port.Connect();
                try
                {
                    Assert.True(port.IsOpen, "port not open (is LD_PRELOAD=stubs/ptyshim/libptyshim.so set?)");
                    device.Send("$GPGLL,1\n$GPGLL,22\n$GPGLL,333\n");
                    Assert.True(WaitFor(() => port.LinesRead == 3));
                    Assert.Equal(new[] { "$GPGLL,1", "$GPGLL,22", "$GPGLL,333" }, lines);
                    Assert.Equal(lines, raised);
                    Assert.Equal(8 + 9 + 10, port.BytesRead);
                }
                finally { port.Close(); }
            }
        }

        [Fact]
        public void WriteReachesDeviceWithSendPostFix()
        {
            using (var device = new PtyDevice())
            {
                var port = MakePort(device, new List<string>());
                port.SendPostFix = "\r\n";
                port.Connect();
                try
                {
                    port.Write("PING");
                    port.Write(new byte[] { (byte)'A', (byte)'B' });
                    Assert.Equal("PING\r\nAB", device.Receive(8));
                    Assert.Equal(6, port.BytesSend);
                }
                finally { port.Close(); }
            }
        }

        [Fact]
        public void RawRecordingWithTxPlaysBackTheSameLines()
        {
            string folder = Path.Combine(Path.GetTempPath(), "serialrec" + Guid.NewGuid().ToString("N"));
            var lines = new List<string>();
            using (var device = new PtyDevice())
            {
                var port = MakePort(device, lines);
                port.LogTx = true;
                port.Connect();
                try
                {
                    port.StartRecording(folder);
                    device.Send("L1\nL2\n");
                    Assert.True(WaitFor(() => port.LinesRead == 2));
                    port.Write("PING");
                    port.StopRecording();
                }
                finally { port.Close(); }
            }

            var played = new List<string>();
            var player = new RapidSerialPort { PlayBackFilePath = Path.Combine(folder, "Serial.raw") };
            player.SetProcessSerialStringDataDelegate(line => { lock (played) played.Add(line); return null; });
            player.OpenPort(RapidSerialPort.Modes.FilePlayBack);
            player.StartReading();
            Assert.True(WaitFor(() => !player.IsOpen));
            Assert.Equal(new[] { "L1", "L2", "TX: PING" }, played);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ReconnectAfterCloseWhileRecordingKeepsReading()
        {
            string folder = Path.Combine(Path.GetTempPath(), "serialrec" + Guid.NewGuid().ToString("N"));
            var lines = new List<string>();
            using (var device = new PtyDevice())
            {
                var port = MakePort(device, lines);
                port.StartRecording(folder);
                port.Connect();
                port.Close();
                Assert.False(port.LogDataNow);
                port.SetProcessSerialStringDataDelegate(line => { lock (lines) lines.Add(line); return null; });
                port.Connect();
                try
                {
                    device.Send("A\nB\n");
                    Assert.True(WaitFor(() => port.LinesRead == 2));
                    Assert.Equal(new[] { "A", "B" }, lines);
                }
                finally { port.Close(); }
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DetectValidBaudRateFindsTheRateWithOnlyGpsCharacters()
        {
            using (var device = new PtyDevice())
            {
                var port = new RapidSerialPort();
                port.CurrentSerialSettings.PortName = device.SlavePath;
                bool run = true;
                // At its own rate the device sends NMEA sentences; at any other rate the port sees noise.
                var sender = new Thread(() =>
                {
                    byte[] gps = Encoding.ASCII.GetBytes("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n");
                    byte[] noise = { 0x00, 0xFF, 0x80, 0x1B, 0xFE, 0x07 };
                    while (run)
                    {
                        device.Send(device.Speed == PtyDevice.B38400 ? gps : noise);
                        Thread.Sleep(2);
                    }
                }) { IsBackground = true };
                sender.Start();
                try
                {
                    Assert.Equal(38400, RapidSerialPort.DetectValidBaudRate(port));
                    Assert.False(port.IsOpen);
                }
                finally { run = false; sender.Join(); }
            }
        }

        [Fact]
        public void StatusEventsInOrderOnConnectAndClose()
        {
            var events = new List<string>();
            using (var device = new PtyDevice())
            {
                var port = MakePort(device, new List<string>());
                port.SerialEvents += (s, a) => events.Add(a.TheEventType.ToString());
                port.StatusChanged += (s, a) => events.Add(a.DeviceStatus.Status + " " + a.DeviceStatus.Description);
                port.Connect();
                port.Close();
                Assert.Equal(new[]
                {
                    "Connecting", "Amber Connecting", "Connected", "Green Connected",
                    "Disconnecting", "Amber Disconnecting", "Disconnected", "Red Disconnected"
                }, events);
                Assert.Equal(StatusIndicator.Red, port.LatestStatus.Status);
            }
        }
    }
}
