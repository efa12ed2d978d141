/*
 * Feeds the trace history controls constant 100-sample traces and reads values back through
 * ReadoutAt. ReadoutAt subscribes to MouseMoveEvents and invokes OnMouseMove through
 * TrackBarTests.Raise. The tests cover scrolling past capacity, readouts outside the buffer,
 * redraws on scale changes and grey levels. The last test covers the master panel's slider, pause
 * box and menu.
 */
using System.Linq;
using System.Windows.Forms;
using RapidGui.Controls;
using RapidGui.Menu;
using Xunit;

[Collection("WinForms")]
public class TraceHistoryTests
{
    static float[] Trace(float aValue) => Enumerable.Repeat(aValue, 100).ToArray();

    static float ReadoutAt(RapidTraceHistoryImageControlHq aControl, int anX, int anY = 0)
    {
        float value = float.NaN;
        // Each call adds a fresh handler that is never removed; older handlers write only their
        // own captured variables. NaN stands for no event or no pixel info.
        aControl.MouseMoveEvents += (s, e) => value = e.ThePixelInfo?.Value ?? float.NaN;
        TrackBarTests.Raise(aControl, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, anX, anY, 0));
        return value;
    }

    [Fact]
    public void Hq_MoreTracesThanVisibleKeepTheNewestOnTheRightUnderTheReadout()
    {
        var history = new RapidTraceHistoryImageControlHq(120);
        // 250 traces into a history sized 120, so the oldest 130 have scrolled out.
        for (int k = 1; k <= 250; k++)
            history.AddTrace(Trace(k));
        // Two screen pixels per column: x 239 is the rightmost column, x 0 the leftmost.
        history.Transformation.Scale = 2;

        Assert.Equal(250f, ReadoutAt(history, 239));
        // With 120 visible columns and newest 250 at the right, the leftmost is 250 - 119 = 131.
        Assert.Equal(131f, ReadoutAt(history, 0));
    }

    [Fact]
    public void Hq_ReadoutOverALoadedImageLargerThanTheHistory()
    {
        var history = new RapidTraceHistoryImageControlHq(10) { Image = new System.Drawing.Bitmap(64, 480) };
        history.Transformation.Scale = 1;

        // The history buffer is 20 by 100; row 300 lies only in the loaded image.
        Assert.Equal(float.NaN, ReadoutAt(history, 5, 300));
    }

    [Fact]
    public void Hq_ScaleChangeRedrawsTheHistory()
    {
        var history = new RapidTraceHistoryImageControlHq(10);
        history.AddTrace(Trace(250));
        Assert.Equal(127, history.Image.GetPixel(1, 0).R);

        history.SetScaleRange(0, 1000);

        // 250 in 0..1000 is a quarter of the range: 250 / 1000 × 255 = 63.75, truncated to 63.
        Assert.Equal(63, history.Image.GetPixel(1, 0).R);
    }

    [Fact]
    public void Hq_ScaleChangeAfterTheImageWasSetToNull()
    {
        // After Image is cleared, a scale change must not recreate an image.
        var history = new RapidTraceHistoryImageControlHq(10) { Image = null };

        history.SetScaleRange(0, 1000);

        Assert.Null(history.Image);
    }

    [Fact]
    public void TraceHistory_AddsEachTraceAsTheRightColumnInTheGreyScale()
    {
        var history = new RapidTraceHistoryImageControl(10) { ScaleMin = 0, ScaleMax = 100 };
        // The 15th trace is 75, and in 0..100 that maps to 0.75 × 255 = 191.25, truncated to 191.
        for (int k = 1; k <= 15; k++)
            history.AddTrace(Trace(5 * k));

        // After 15 traces the newest is column 15, mirrored into column 5.
        Assert.Equal(191, history.Image.GetPixel(15, 0).R);
        Assert.Equal(191, history.Image.GetPixel(5, 0).R);
    }

    [Fact]
    public void Master_RangeSliderPauseAndToggleControls()
    {
        var master = new RapidTraceHistoryMaster(10);
        // The master builds its own Hq history control, found here through its control tree.
        var history = TrackBarTests.Find<RapidTraceHistoryImageControlHq>(master);

        TrackBarTests.Find<RapidRangeTrackBar>(master).ValueLower = 100;
        // Moving the lower thumb sets ScaleMin to 100 while ScaleMax keeps 3000.
        Assert.Equal((100f, 3000f), (master.ScaleMin, master.ScaleMax));

        var pause = TrackBarTests.Find<CheckBox>(master);
        // Clicking the pause box pauses the history and relabels the box "Resume".
        TrackBarTests.Raise(pause, "OnClick", System.EventArgs.Empty);
        Assert.Equal((true, "Resume"), (history.Pause, pause.Text));

        // The history's context menu item flips the master's CollapseControls.
        history.RapidImageControlContextMenu.GetMenuStrip().Items.OfType<RapidMenuItem>()
            .Single(i => i.Text == "Toggle Controls").PerformClick();
        Assert.True(master.CollapseControls);
    }
}
