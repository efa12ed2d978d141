/*
 * Plays logs written by RapidLogger back through RapidLogPlayer, then checks what the callback
 * receives and where the file position stands. WriteLog builds a log whose line times are known,
 * and EndOfLine gives the byte offset the player should hold after a given line. Next and
 * WaitStopped bound every wait, so a stalled player fails the test instead of hanging it. Most
 * tests turn RealTime off to play at full speed; one keeps it on to compare played gaps with
 * recorded ones. The form class drives the same playing through FormLogPlayer's button and track
 * bar.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvlaLin.Logger;
using Xunit;

public class LogPlayerTests
{
    /// <summary>Writes "line 0" … with RapidLogger, each at aStart plus its gap sum; returns the file path.</summary>
    internal static string WriteLog(DateTime aStart, params int[] someGapsMs)
    {
        string path = Path.Combine(ParameterTests.NewFolder(), "play.log");
        var logger = new RapidLogger(path, "test");
        for (int i = 0; i < someGapsMs.Length; i++)
            logger.LogMessage(aStart.AddMilliseconds(someGapsMs.Take(i + 1).Sum()), "line " + i);
        logger.Close();
        return path;
    }

    /// <summary>
    /// Equal 7 ms gaps, so line i is at 7 × (i + 1) ms.
    /// </summary>
    static int[] Gaps(int aCount) => Enumerable.Repeat(7, aCount).ToArray();

    /// <summary>Byte offset just after the line that holds aText (the log is ASCII).</summary>
    static long EndOfLine(string aPath, string aText)
    {
        string text = File.ReadAllText(aPath);
        return text.IndexOf('\n', text.IndexOf("] " + aText)) + 1;
    }

    /// <summary>The next played line, failing after 5 s instead of hanging.</summary>
    static string Next(BlockingCollection<string> aPlayed) => aPlayed.Take(new CancellationTokenSource(5000).Token);

    static void WaitStopped(RapidLogPlayer aPlayer)
    {
        // Gives the player up to 10 s to reach Stopped.
        Assert.True(SpinWait.SpinUntil(() => aPlayer.Status == RapidLogPlayer.Statuses.Stopped, 10000));
    }

    [Fact]
    public void PlaysEveryLineInOrderWithItsTimeAndPayload()
    {
        var start = new DateTime(2020, 1, 2, 3, 4, 5, 600);
        string path = WriteLog(start, Gaps(20));
        var played = new List<(DateTime, string)>();
        var player = new RapidLogPlayer(path, (t, s) => played.Add((t, s))) { RealTime = false };
        player.Start();
        WaitStopped(player);

        var expected = Enumerable.Range(0, 20).Select(i => (start.AddMilliseconds(7 * (i + 1)), "line " + i));
        // Only payloads starting with line are compared, as the log also holds other lines.
        Assert.Equal(expected, played.Where(p => p.Item2.StartsWith("line")));
        // At the end the position equals the file size, so every byte was read.
        Assert.Equal(player.FileSize, player.FilePosition);
    }

    [Fact]
    public void PauseHoldsAtThePlayedLineAndResumeGoesOn()
    {
        string path = WriteLog(DateTime.Now, Gaps(10));
        var played = new BlockingCollection<string>();
        RapidLogPlayer player = null;
        player = new RapidLogPlayer(path, (t, s) => { if (s == "line 2") player.Pause(); played.Add(s); }) { RealTime = false };
        player.Start();
        while (Next(played) != "line 2") { }
        // Gives any line wrongly played after the pause time to arrive before the emptiness check.
        Thread.Sleep(100);

        Assert.Empty(played);
        Assert.Equal(RapidLogPlayer.Statuses.Paused, player.Status);
        Assert.Equal(EndOfLine(path, "line 2"), player.FilePosition);
        player.Resume();
        WaitStopped(player);
        Assert.Equal(Enumerable.Range(3, 7).Select(i => "line " + i), played.Where(s => s.StartsWith("line")));
    }

    [Fact]
    public void SeekToTheMiddleGoesOnFromThere()
    {
        string path = WriteLog(DateTime.Now, Gaps(20));
        var played = new BlockingCollection<string>();
        RapidLogPlayer player = null;
        player = new RapidLogPlayer(path, (t, s) => { if (s == "line 0") player.Pause(); played.Add(s); }) { RealTime = false };
        player.Start();
        while (Next(played) != "line 0") { }

        player.FilePosition = EndOfLine(path, "line 9") - 3;
        Assert.Equal("line 10", Next(played));
        Assert.Equal(EndOfLine(path, "line 10"), player.FilePosition);
        player.Resume();
        WaitStopped(player);
        Assert.Equal(Enumerable.Range(11, 9).Select(i => "line " + i), played.Where(s => s.StartsWith("line")));
    }

    [Fact]
    public void RealTimeKeepsTheRecordedGaps()
    {
        // Lines at 0, 100 and 400 ms: recorded gaps of 100 and 300 ms, a ratio of 3.
        string path = WriteLog(DateTime.Now, 0, 100, 300);
        var clock = Stopwatch.StartNew();
        var times = new Dictionary<string, long>();
        var player = new RapidLogPlayer(path, (t, s) => times[s] = clock.ElapsedMilliseconds) { RealTime = true };
        player.Start();
        WaitStopped(player);

        double ratio = (double)(times["line 2"] - times["line 1"]) / (times["line 1"] - times["line 0"]);
        // The range around 3 allows for timer and scheduling jitter.
        Assert.InRange(ratio, 2.0, 4.5);
    }
}

[Collection("WinForms")]
public class LogPlayerFormTests
{
    /// <summary>Pumps messages until the condition holds or 5 s have passed.</summary>
    static bool WaitFor(Func<bool> aCondition)
    {
        // At most 500 rounds of 10 ms, about 5 s, pumping messages so the form's updates run on
        // this thread; the condition is checked once more at the end.
        for (int i = 0; i < 500 && !aCondition(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return aCondition();
    }

    [Fact]
    public void FormPlaysTheFileSeeksWithTheTrackBarAndShowsTheEnd()
    {
        string path = LogPlayerTests.WriteLog(DateTime.Now, Enumerable.Repeat(7, 200).ToArray());
        var played = new ConcurrentQueue<string>();
        using (var form = new FormLogPlayer(path, (t, s) => played.Enqueue(s)))
        {
            form.Show();
            form.Start();
            var control = form.TheUserControlLogPlayer;
            var button = TrackBarTests.Find<Button>(control);
            var trackBar = TrackBarTests.Find<TrackBar>(control);
            ((CheckBox)control.Controls.Find("checkBoxRealTime", true)[0]).Checked = false;
            // The button's text follows the state: Pause while playing, Resume while paused, and
            // Replay once the end is reached.
            button.PerformClick();
            Assert.True(WaitFor(() => button.Text == "Pause" && played.Contains("line 0")));
            button.PerformClick();
            Assert.True(WaitFor(() => button.Text == "Resume"));

            trackBar.Value = trackBar.Maximum / 2;
            // Setting Value does not raise Scroll, so the protected OnScroll is invoked to seek as
            // a user's drag would.
            typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(trackBar, new object[] { EventArgs.Empty });
            button.PerformClick();
            Assert.True(WaitFor(() => button.Text == "Replay"));

            // Substring(5) drops "line " and leaves the number.
            var lines = played.Where(s => s.StartsWith("line")).Select(s => int.Parse(s.Substring(5))).ToList();
            // Fewer than 150 of the 200 lines played shows that the seek skipped part of the file,
            // and the last line played is 199.
            Assert.True(lines.Count < 150 && lines.Last() == 199);
            Assert.True(WaitFor(() => control.Controls.Find("labelFileStatus", true)[0].Text.StartsWith("100.0%")));
        }
    }
}
