/*
 * Provides Find and Raise, which the other test classes reuse to reach nested controls and to fake
 * user input on them. The tests cover dragging past the ends, release-only updates, menu zoom and
 * a modal maximum dialog, non-crossing range thumbs, SetValues, and limits that pull values in.
 * They also cover TrackBarWin through ITrackBar and NumericTextBox parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RapidGui.Controls;
using Xunit;

[Collection("WinForms")]
public class TrackBarTests
{
    internal static T Find<T>(Control aParent) where T : Control
    {
        foreach (Control c in aParent.Controls)
        {
            // Depth-first: a child is tested before its descendants and before later siblings.
            // aParent itself is never matched, and null means no match.
            if (c is T t) return t;
            var found = Find<T>(c);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>Calls a protected On... method as the user's input would.</summary>
    internal static void Raise(Control aControl, string anOnMethod, EventArgs anArgs)
    {
        // The method is looked up on Control, so only On methods declared there are found, while
        // virtual dispatch still runs a subclass override. An unknown name gives null and a
        // NullReferenceException.
        typeof(Control).GetMethod(anOnMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(aControl, new object[] { anArgs });
    }

    static MouseEventArgs Mouse(int anX) => new MouseEventArgs(MouseButtons.Left, 1, anX, 5, 0);

    [Fact]
    public void RapidTrackBar_DraggingPastTheEndsStopsAtMinAndMaxAndRaisesTheValue()
    {
        var bar = new RapidTrackBar();
        var values = new List<decimal>();
        bar.ValueChangedEvents += (s, e) => values.Add(e.Value);
        var slider = Find<RapidColorTrackBar>(bar);

        // An x far beyond either end clamps to Max 100, then to Min 0, each raising one event.
        Raise(slider, "OnMouseDown", Mouse(100000));
        Raise(slider, "OnMouseDown", Mouse(-100000));

        Assert.Equal(new[] { 100m, 0m }, values);
        Assert.Equal(0m, bar.Value);
    }

    [Fact]
    public void RapidDecimalTrackBar_OnlyOnMouseUpWaitsForTheRelease()
    {
        var bar = new RapidDecimalTrackBar { OnlyOnMouseUp = true };
        var values = new List<decimal>();
        bar.ValueChangedEvents += (s, e) => values.Add(e.Value);
        var slider = Find<RapidColorTrackBar>(bar);

        // With OnlyOnMouseUp the press alone raises nothing; the release delivers the value.
        Raise(slider, "OnMouseDown", Mouse(100000));
        Assert.Empty(values);
        Raise(slider, "OnMouseUp", Mouse(100000));

        Assert.Equal(new[] { 100m }, values);
    }

    [Fact]
    public void RapidDecimalTrackBar_ZoomAndChangeMaxFromTheMenu()
    {
        var bar = new RapidDecimalTrackBar();
        // The first menu item zooms to 50..70 and a second click restores 0..100.
        bar.ContextMenuStrip.Items[0].PerformClick();
        Assert.Equal((50m, 70m), (bar.Min, bar.Max));
        bar.ContextMenuStrip.Items[0].PerformClick();
        Assert.Equal((0m, 100m), (bar.Min, bar.Max));

        // The dialog is modal: a timer answers it from inside its message loop.
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // The dialog is found by its title; until it opens the tick returns and the timer
            // keeps running.
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Set new maximum value");
            if (dialog == null) return;
            // Stopped before answering so the dialog is answered once.
            timer.Stop();
            Find<NumericUpDown>(dialog).Value = 80;
            ((Button)dialog.AcceptButton).PerformClick();
        };
        timer.Start();
        // PerformClick blocks in the modal dialog until the timer's accept click closes it.
        bar.ContextMenuStrip.Items[2].PerformClick();

        Assert.Equal(80m, bar.Max);
        Assert.Equal(60m, bar.Value);
    }

    [Fact]
    public void RapidRangeTrackBar_ThumbsDoNotCrossAndReversedBoundsAreSwapped()
    {
        var bar = new RapidRangeTrackBar();
        // Bounds given as 100, 0 are stored swapped as Min 0, Max 100.
        bar.SetValues(100, 0, 20, 80);
        Assert.Equal((0m, 100m, 20m, 80m), (bar.Min, bar.Max, bar.ValueLower, bar.ValueUpper));

        ValueRangeEvent last = null;
        bar.ValueChangedEvents += (s, e) => last = e;
        var slider = Find<RapidColorRangeTrackBar>(bar);
        Raise(slider, "OnMouseDown", Mouse(-100000));
        Assert.Equal((0m, 80m), (last.ValueLower, last.ValueUpper));
        // Dragging the lower thumb far right stops at the upper value 80 instead of crossing it.
        Raise(slider, "OnMouseMove", Mouse(100000));

        Assert.Equal((80m, 80m), (last.ValueLower, last.ValueUpper));
    }

    [Fact]
    public void SetValuesToARangeAboveTheOldOneTakesItWhole()
    {
        var range = new RapidRangeTrackBar();
        range.SetValues(0, 100, 20, 80);
        // Limits 100..500 lie wholly above the old range; the new values 200 and 400 are taken as
        // given.
        range.SetValues(500, 100, 200, 400);
        Assert.Equal((100m, 500m, 200m, 400m), (range.Min, range.Max, range.ValueLower, range.ValueUpper));

        var bar = new RapidDecimalTrackBar();
        int changes = 0;
        bar.ValueChangedEvents += (s, e) => changes++;
        // SetValues raises no ValueChangedEvents, so changes stays 0.
        bar.SetValues(200, 300, 250);
        Assert.Equal((200m, 300m, 250m, 0), (bar.Min, bar.Max, bar.Value, changes));
    }

    [Fact]
    public void MinSetToMaxPinsTheValuesThere()
    {
        // Raising Min to 100 leaves Max at 100 and pulls Value up to it; the range and plain bars
        // pin likewise.
        var bar = new RapidDecimalTrackBar { Min = 100 };
        Assert.Equal((100m, 100m), (bar.Max, bar.Value));
        var range = new RapidRangeTrackBar { Min = 100 };
        Assert.Equal((100m, 100m), (range.ValueLower, range.ValueUpper));
        Assert.Equal(100m, new RapidTrackBar { Min = 100 }.Value);
    }

    [Fact]
    public void RapidRangeTrackBar_LimitsPastTheValuesPullThemIn()
    {
        var bar = new RapidRangeTrackBar();
        // Limits 100..150 lie above 30 and 60, so both values are pulled up to 100.
        bar.SetValues(150, 100, 30, 60);
        Assert.Equal((100m, 150m, 100m, 100m), (bar.Min, bar.Max, bar.ValueLower, bar.ValueUpper));
        var lowered = new RapidRangeTrackBar { Max = 20 };
        Assert.Equal((20m, 20m), (lowered.ValueLower, lowered.ValueUpper));
    }

    [Fact]
    public void TrackBarWin_WorksThroughITrackBar()
    {
        ITrackBar bar = new TrackBarWin();
        int changes = 0;
        bar.ValueChanged += (s, e) => changes++;
        // Setting Maximum raises no ValueChanged; only Value = 7 does, giving one change.
        bar.Maximum = 10;
        bar.Value = 7;

        Assert.Equal((7, 1), (((TrackBar)bar).Value, changes));
    }

    [Fact]
    public void NumericTextBox_ParsesTheTextAndResetsWhatIsNoNumber()
    {
        var box = new NumericTextBox { Text = "42" };
        Assert.Equal(42, box.Value);
        // "4-2" does not parse, so Value resets to 0 and the text to "0".
        box.Text = "4-2";
        Assert.Equal((0, "0"), (box.Value, box.Text));
    }
}
