/*
 * Drives RapidSerialPort against PtyDevice, a pseudo-terminal whose master side the test reads and
 * writes while the port opens the slave side. The tests cover line splitting and byte counts,
 * writes with a postfix, raw recording and playback, and reconnecting after a close or after the
 * device is removed. They also cover stopping a paused reader, detecting the baud rate and the
 * order of status events. ConnectAndWaitForReading is the common entry point: it connects, asserts
 * that the port opened, and polls the private _continueReading flag until the read loop runs.
 * Every test class in the Serial collection runs alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using EvlaLin.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The serial tests share pseudo-terminals, /dev links and the port monitor, so they run alone.
    /// Opening a pseudo-terminal as a serial port needs LD_PRELOAD=stubs/ptyshim/libptyshim.so.
    /// </summary>
    [CollectionDefinition("Serial", DisableParallelization = true)]
    public class SerialCollection
    {
    }

    /// <summary>The serial device: the master side of a pseudo-terminal whose slave, Port, is opened.</summary>
    internal sealed class PtyDevice : IDisposable
    {
        /// <summary>
        /// Plain libc calls: file descriptors are ints, and the byte counts of write and read are
        /// passed and returned as IntPtr, matching the width of size_t and ssize_t.
        /// </summary>
        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int fcntl(int fd, int cmd, int arg);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern uint cfgetospeed(byte[] termios);
        [DllImport("libc")] public static extern int symlink(string target, string link);
        [DllImport("libc")] public static extern int unlink(string path);

        /// <summary>
        /// The field initializer runs before the constructor, which then grants and unlocks the
        /// slave and reads its name; the slave can only be opened after these steps.
        /// </summary>
        private readonly int _master = posix_openpt(2 | 0x100);   // O_RDWR | O_NOCTTY

        public PtyDevice()
        {
            grantpt(_master);
            unlockpt(_master);
            fcntl(_master, 4, 0x800);   // F_SETFL O_NONBLOCK: the device never blocks
            // ptsname returns a pointer into a static libc buffer, so the name is copied into a
            // managed string at once.
            Port = Marshal.PtrToStringAnsi(ptsname(_master));
        }

        public string Port { get; }

        /// <summary>The speed set on the port (15 is B38400).</summary>
        public uint Speed { get { var t = new byte[64]; tcgetattr(_master, t); return cfgetospeed(t); } }

        public void Send(string aText) => Send(Encoding.ASCII.GetBytes(aText));

        public void Send(byte[] aBytes) => write(_master, aBytes, (IntPtr)aBytes.Length);

        /// <summary>What the port sent: aCount characters, or what came within 3 s.</summary>
        public string Receive(int aCount)
        {
            var text = new StringBuilder();
            var buffer = new byte[256];
            // 300 rounds with a 10 ms sleep after each empty read give the 3 s limit. Because the
            // master does not block, read returns -1 when nothing is waiting, and that is treated
            // like 0.
            for (int i = 0; i < 300 && text.Length < aCount; i++)
            {
                long n = (long)read(_master, buffer, (IntPtr)buffer.Length);
                if (n > 0) text.Append(Encoding.ASCII.GetString(buffer, 0, (int)n)); else Thread.Sleep(10);
            }
            return text.ToString();
        }

        public void Dispose() => close(_master);
    }

    [Collection("Serial")]
    public class SerialPortTests
    {
        /// <summary>
        /// Sets 115200 baud and a line delegate that appends each line under a lock, since the
        /// delegate may run on another thread. The delegate returns null.
        /// </summary>
        private static RapidSerialPort MakePort(PtyDevice aDevice, List<string> aLines)
        {
            var port = new RapidSerialPort();
            port.CurrentSerialSettings.PortName = aDevice.Port;
            port.CurrentSerialSettings.BaudRate = 115200;
            port.SetProcessSerialStringDataDelegate(line => { lock (aLines) aLines.Add(line); return null; });
            return port;
        }

        /// <summary>
        /// Polls the condition for up to 5 s and returns false if it never becomes true.
        /// </summary>
        private static bool WaitFor(Func<bool> aCondition) => SpinWait.SpinUntil(aCondition, 5000);

        /// <summary>
        /// Connects and waits until the read loop runs (a stop before the loop starts is lost).
        /// </summary>
        internal static void ConnectAndWaitForReading(RapidSerialPort aPort, Action aConnect = null)
        {
            // The field is looked up once and then polled through WaitFor, so a later StopReading
            // or Close finds the loop already running.
            var running = typeof(RapidSerialPort).GetField("_continueReading", BindingFlags.NonPublic | BindingFlags.Instance);
            (aConnect ?? aPort.Connect)();
            Assert.True(aPort.IsOpen, "port not open (is LD_PRELOAD=stubs/ptyshim/libptyshim.so set?)");
            Assert.True(WaitFor(() => (bool)running.GetValue(aPort)));
        }

        [Fact]
        public void LinesFromDeviceArriveOneCallPerLineAndAreCounted()
        {
            var lines = new List<string>();
            var raised = new List<string>();
            using (var device = new PtyDevice())
            {
                var port = MakePort(device, lines);
                port.SerialStringLineReceived += (s, a) => { lock (raised) raised.Add(a.Data); };
                ConnectAndWaitForReading(port);
                device.Send("$GPGLL,1\n$GPGLL,22\n$GPGLL,333\n");
                Assert.True(WaitFor(() => port.LinesRead == 3));
                port.Close();
                Assert.Equal(new[] { "$GPGLL,1", "$GPGLL,22", "$GPGLL,333" }, lines);
                Assert.Equal(lines, raised);
                // 8, 9 and 10 are the lengths of the three lines without their newlines, 27 in
                // all, although 30 bytes were sent.
                Assert.Equal(8 + 9 + 10, port.BytesRead);
            }
        }

        [Fact]
        public void WriteReachesDeviceWithSendPostFix()
        {
            using (var device = new PtyDevice())
            {
                var port = MakePort(device, new List<string>());
                port.SendPostFix = "\r\n";
                ConnectAndWaitForReading(port);
                port.Write("PING");
                port.Write(new byte[] { (byte)'A', (byte)'B' });
                // PING gets the \r\n postfix, but the byte write AB does not, which gives 8
                // characters in all.
                Assert.Equal("PING\r\nAB", device.Receive(8));
                port.Close();
                // BytesSend is 6, the four characters of PING plus the two bytes, so the postfix
                // is not counted.
                Assert.Equal(6, port.BytesSend);
            }
        }

        [Fact]
        public void RawRecordingWithTxPlaysBackTheSameLines()
        {
            string folder = Path.Combine(Path.GetTempPath(), "serialrec" + Guid.NewGuid().ToString("N"));
            using (var device = new PtyDevice())
            {
                var port = MakePort(device, new List<string>());
                // LogTx puts writes into the recording as well; playback then delivers them as
                // lines prefixed "TX: ".
                port.LogTx = true;
                ConnectAndWaitForReading(port);
                port.StartRecording(folder);
                device.Send("L1\nL2\n");
                Assert.True(WaitFor(() => port.LinesRead == 2));
                port.Write("PING");
                port.StopRecording();
                port.Close();
            }

            var played = new List<string>();
            // Serial.raw is the file inside the recording folder that is played back.
            var player = new RapidSerialPort { PlayBackFilePath = Path.Combine(folder, "Serial.raw") };
            player.SetProcessSerialStringDataDelegate(line => { lock (played) played.Add(line); return null; });
            player.OpenPort(RapidSerialPort.Modes.FilePlayBack);
            player.StartReading();
            // In playback mode the port must close by itself once the file is done, which is how
            // the test knows that every line was delivered.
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
                // Recording starts before the first connect. After Close, LogDataNow must be
                // false, and a second connect must still read lines.
                port.StartRecording(folder);
                ConnectAndWaitForReading(port);
                port.Close();
                Assert.False(port.LogDataNow);
                port.SetProcessSerialStringDataDelegate(line => { lock (lines) lines.Add(line); return null; });
                ConnectAndWaitForReading(port);
                device.Send("A\nB\n");
                Assert.True(WaitFor(() => port.LinesRead == 2));
                port.Close();
                Assert.Equal(new[] { "A", "B" }, lines);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void StopReadingWhilePausedEndsTheReadThread()
        {
            using (var device = new PtyDevice())
            {
                var port = MakePort(device, new List<string>());
                ConnectAndWaitForReading(port);
                // The read thread is fetched before the pause so that it can be joined after
                // StopReading.
                var thread = (Thread)typeof(RapidSerialPort).GetField("_readThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(port);
                port.TogglePauseResume();
                Thread.Sleep(700);   // the loop's last read times out and it waits at the pause
                port.StopReading();
                // ended stays false if the thread is still held at the pause after 1 s.
                bool ended = thread.Join(1000);
                // Resuming releases a thread that may still be held at the pause, so Close can
                // finish whichever way the assertion goes.
                port.TogglePauseResume();
                port.Close();
                Assert.True(ended);
            }
        }

        [Fact]
        public void RemovedDeviceMadeAgainIsReconnectedAndItsNextLineArrives()
        {
            const string link = "/dev/ttyUSB97";
            var lines = new List<string>();
            SerialPortsMonitor.Ctx = new SynchronizationContext();
            RapidSerialPort port = null;
            try
            {
                using (var device = new PtyDevice())
                {
                    Assert.Equal(0, PtyDevice.symlink(device.Port, link));
                    // The port is opened by its link name only after the monitor lists that name,
                    // so the monitor knows the device that is removed later.
                    Assert.True(SpinWait.SpinUntil(() => SerialPortsMonitor.GetPortInfo(link) != null, 6000));
                    port = MakePort(device, lines);
                    port.CurrentSerialSettings.PortName = link;
                    ConnectAndWaitForReading(port);
                    // AutoReconnect is set after connecting. The link is then removed and the
                    // device closed, and the port must notice and close.
                    port.AutoReconnect = true;
                    PtyDevice.unlink(link);
                }
                Assert.True(WaitFor(() => !port.IsOpen));
                using (var device = new PtyDevice())
                {
                    Assert.Equal(0, PtyDevice.symlink(device.Port, link));
                    // A new pseudo-terminal behind the same link name must be reconnected exactly
                    // once within 8 s, and a line sent afterwards must arrive.
                    Assert.True(SpinWait.SpinUntil(() => port.ReconnectCount == 1, 8000));
                    device.Send("B\n");
                    Assert.True(WaitFor(() => { lock (lines) return lines.Contains("B"); }));
                }
            }
            finally
            {
                PtyDevice.unlink(link);
                port?.Close();
                // The next test that links this name needs the monitor to have seen it go.
                SpinWait.SpinUntil(() => SerialPortsMonitor.GetPortInfo(link) == null, 6000);
            }
        }

        /// <summary>A GPS on aDevice: NMEA sentences at its own rate (38400), noise at any other.</summary>
        private static Thread StartGps(PtyDevice aDevice, Func<bool> aRun)
        {
            // A background thread checks the slave's speed every 2 ms and sends the sentence only
            // while the speed is 15, the B38400 code. At every other speed it sends the noise
            // bytes, so only 38400 gives clean text.
            var sender = new Thread(() =>
            {
                byte[] gps = Encoding.ASCII.GetBytes("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n");
                byte[] noise = { 0x00, 0xFF, 0x80, 0x1B, 0xFE, 0x07 };
                for (; aRun(); Thread.Sleep(2))
                    aDevice.Send(aDevice.Speed == 15 ? gps : noise);
            }) { IsBackground = true };
            sender.Start();
            return sender;
        }

        [Fact]
        public void DetectValidBaudRateFindsTheRateWithOnlyGpsCharacters()
        {
            using (var device = new PtyDevice())
            {
                var port = new RapidSerialPort();
                port.CurrentSerialSettings.PortName = device.Port;
                bool run = true;
                var sender = StartGps(device, () => run);
                try
                {
                    // On a closed port, detection must return 38400 and leave the port closed.
                    Assert.Equal(38400, RapidSerialPort.DetectValidBaudRate(port));
                    Assert.False(port.IsOpen);
                }
                finally { run = false; sender.Join(); }
            }
        }

        [Fact]
        public void DetectValidBaudRateOnAReadingPortFindsTheRateAndReadsLinesAgainAtItsOwn()
        {
            var lines = new List<string>();
            using (var device = new PtyDevice())
            {
                var port = MakePort(device, lines);
                port.CurrentSerialSettings.BaudRate = 38400;
                bool run = true;
                var sender = StartGps(device, () => run);
                try
                {
                    ConnectAndWaitForReading(port);
                    // On a port already reading at 38400, detection must return the rate.
                    // Afterwards the port must read new lines again, with the slave set back to
                    // 38400.
                    Assert.Equal(38400, RapidSerialPort.DetectValidBaudRate(port));
                    int count;
                    lock (lines) count = lines.Count;
                    Assert.True(WaitFor(() => { lock (lines) return lines.Count > count; }));
                    Assert.Equal(15u, device.Speed);
                }
                finally { run = false; sender.Join(); port.Close(); }
            }
        }

        [Fact]
        public void StatusEventsInOrderOnConnectAndClose()
        {
            var events = new List<string>();
            using (var device = new PtyDevice())
            {
                var port = MakePort(device, new List<string>());
                // SerialEvents adds the event type name and StatusChanged adds the status and its
                // description. Each connect and close step must give an event followed by its
                // status change, in that order.
                port.SerialEvents += (s, a) => events.Add(a.TheEventType.ToString());
                port.StatusChanged += (s, a) => events.Add(a.DeviceStatus.Status + " " + a.DeviceStatus.Description);
                ConnectAndWaitForReading(port);
                port.Close();
                Assert.Equal(new[]
                {
                    "Connecting", "Amber Connecting", "Connected", "Green Connected",
                    "Disconnecting", "Amber Disconnecting", "Disconnected", "Red Disconnected"
                }, events);
                // After Close the latest status stays at Red.
                Assert.Equal(StatusIndicator.Red, port.LatestStatus.Status);
            }
        }
    }
}
