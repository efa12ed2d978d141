/*
 * Checks RapidMessenger, the singleton that passes each message to its subscribers and to a log
 * file, along with the console window RapidFormMinimalMessage, its MinimalMessageControl, and
 * RapidLogger. Tests that subscribe to MessageEvents remove their handler in finally. They also
 * tag their messages with a fresh GUID, so lines from other tests in the shared log are ignored.
 * The window tests read the control's private line buffer by reflection and wait in bounded loops,
 * since lines reach the control on its own thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvlaLin;
using EvlaLin.Logger;
using RapidGui;
using RapidGui.Forms;
using Xunit;

namespace Tests
{
    [Collection("WinForms")]
    public class MessengerTests
    {
        /// <summary>
        /// Flushes first so the messages just raised are in the file; FileShare.ReadWrite lets the
        /// file be opened alongside any open writer.
        /// </summary>
        private static string[] ReadLog()
        {
            RapidMessenger.Instance.FlushLogger();
            using (var stream = new FileStream(RapidMessenger.Instance.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(stream).ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        [Fact]
        public void EachKindReachesSubscriberAndLogFileWithItsTime()
        {
            var received = new List<MessageEventsArgs>();
            // Adds under a lock, since the handler may be called from more than one thread.
            MessageEventHandler handler = (s, a) => { lock (received) received.Add(a); };
            RapidMessenger.Instance.MessageEvents += handler;
            string tag = Guid.NewGuid().ToString("N");
            // A snapshot of the error count, so errors from earlier tests do not matter.
            ulong errors = RapidMessenger.Instance.MessageTypeCountError;
            try
            {
                RapidMessenger.Debug("d" + tag);
                RapidMessenger.Info("i" + tag);
                RapidMessenger.Event("e" + tag);
                RapidMessenger.Warning("w" + tag);
                RapidMessenger.Error("r" + tag);
                RapidMessenger.Exception("x" + tag, new InvalidOperationException("boom"));
                RapidMessenger.Instance.RaiseMessage(RapidMessenger.EventTypes.UserInfo, "u" + tag);
            }
            finally
            {
                RapidMessenger.Instance.MessageEvents -= handler;
            }
            // Distinct keeps the order of first arrival, so the next check also proves the kinds
            // came in the order they were raised.
            var types = received.Where(a => a.TheMessage.Contains(tag)).Select(a => a.TheEventType).Distinct().ToArray();
            Assert.Equal(new[] { RapidMessenger.EventTypes.Debug, RapidMessenger.EventTypes.Info, RapidMessenger.EventTypes.Event,
                RapidMessenger.EventTypes.Warning, RapidMessenger.EventTypes.Error, RapidMessenger.EventTypes.Exception,
                RapidMessenger.EventTypes.UserInfo }, types);
            // Error and Exception were both raised, yet the count rises by one: Exception does not
            // add to this count.
            Assert.Equal(errors + 1, RapidMessenger.Instance.MessageTypeCountError);

            var lines = ReadLog().Where(l => l.Contains(tag)).ToList();
            // At least seven, as some kinds may log more than one line.
            Assert.True(lines.Count >= 7);
            foreach (var line in lines)
            {
                // Each line starts with a [yyyy.MM.dd HH:mm:ss:fff] stamp, with the milliseconds
                // after a colon.
                Assert.Matches(@"^\[\d{4}\.\d\d\.\d\d \d\d:\d\d:\d\d:\d{3}\]", line);
            }
            Assert.Contains(lines, l => l.Contains("[Warning]: w" + tag));
        }

        [Fact]
        public void ConsoleLineArrivesAsRedirectedFromConsol()
        {
            var received = new List<MessageEventsArgs>();
            MessageEventHandler handler = (s, a) => { lock (received) received.Add(a); };
            RapidMessenger.Instance.MessageEvents += handler;
            try
            {
                Console.WriteLine("console line");
            }
            finally
            {
                RapidMessenger.Instance.MessageEvents -= handler;
            }
            // Single requires the console line to arrive exactly once.
            var args = received.Single(a => a.TheMessage == "console line");
            Assert.Equal(RapidMessenger.EventTypes.RedirectedFromConsol, args.TheEventType);
        }

        [Fact]
        public void ConsoleWindowShowsMessagesAndCountsErrors()
        {
            RapidFormMinimalMessage form = RapidFormMinimalMessage.GetInstance();
            try
            {
                string tag = Guid.NewGuid().ToString("N");
                RapidMessenger.Error("error " + tag);
                var control = (MinimalMessageControl)form.Controls.Cast<Control>().First(c => c is MinimalMessageControl);
                var field = typeof(MinimalMessageControl).GetField("DisplayLineBuffer", BindingFlags.NonPublic | BindingFlags.Instance);
                var strip = (StatusStrip)form.Controls.Cast<Control>().First(c => c is StatusStrip);
                // Built after the error was raised, for example 3 Errors when this is the third.
                string expected = RapidMessenger.Instance.MessageTypeCountError + " Errors";
                bool shown = false, counted = false;
                // Up to 50 rounds of 100 ms; the buffer and the status strip are read inside
                // Invoke, on the form's own thread.
                for (int i = 0; i < 50 && !(shown && counted); i++)
                {
                    Thread.Sleep(100);
                    form.Invoke((Action)(() =>
                    {
                        var lines = (Array)field.GetValue(control);
                        // Each buffer entry is read through its public Str field, and empty slots
                        // are null.
                        shown = lines.Cast<object>().Any(l => l != null && l.GetType().GetField("Str").GetValue(l) is string s && s.Contains(tag));
                        counted = strip.Items.Cast<ToolStripItem>().Any(item => item.Text == expected);
                    }));
                }
                Assert.True(shown);
                Assert.True(counted);
            }
            finally
            {
                RapidFormMinimalMessage.SafeClose();
            }
        }

        [Fact]
        public void MessagesWhileTheConsoleClosesReachNoClosedWindow()
        {
            RapidFormMinimalMessage form = RapidFormMinimalMessage.GetInstance();
            // Info keeps being raised while the window closes; an exception from a message sent to
            // the closing window would fail the test before IsDisposed is seen.
            RapidFormMinimalMessage.SafeClose();
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!form.IsDisposed && watch.ElapsedMilliseconds < 5000)
                RapidMessenger.Info("closing");
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void TraceLineFromAnotherThreadIsAddedOnTheControlsThread()
        {
            using (var control = new MinimalMessageControl())
            {
                // Creates the handle on this thread, which makes it the control's thread.
                control.CreateControl();
                var field = typeof(MinimalMessageControl).GetField("DisplayLineBuffer", BindingFlags.NonPublic | BindingFlags.Instance);
                Func<bool> shown = () => ((Array)field.GetValue(control)).Cast<object>().Any(l => l.GetType().GetField("Str").GetValue(l) as string == "traced");
                var writer = new Thread(() => control.TraceListener.WriteLine("traced"));
                writer.Start();
                Assert.True(writer.Join(5000));
                // Right after the writer ends, the line is not yet in the buffer: it waits to be
                // run on the control's thread.
                Assert.False(shown());
                // Only pumping messages here lets the queued line be added, for up to 50 rounds of
                // 20 ms.
                for (int i = 0; i < 50 && !shown(); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.True(shown());
            }
        }

        [Fact]
        public void RapidLoggerWritesOneTimedLinePerMessage()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            var logger = new RapidLogger(path, "test");
            logger.LogMessage(new DateTime(2024, 1, 2, 3, 4, 5, 6), "first");
            logger.LogRawMessage("raw");
            logger.Close();
            var lines = File.ReadAllLines(path);
            // The time stamp pads milliseconds to three digits, and the raw line carries no stamp.
            Assert.Contains("[2024.01.02 03:04:05:006] first", lines);
            Assert.Contains("raw", lines);
            // The two messages plus six more lines written by the logger itself.
            Assert.Equal(8, lines.Length);
        }
    }
}
