/*
 * Shows an ArrayF from a worker thread and checks the resulting tabbed image window. The test
 * finds the window in FormHelper.StartedForms. The form runs on a thread other than the test's, so
 * OnFormThread marshals every read through Invoke. WaitFor polls conditions that become true
 * asynchronously.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EvlaLin.MathAndStats;
using RapidGui;
using RapidGui.Forms;
using RapidGui.HelperClasses;
using Xunit;

[Collection("WinForms")]
public class TabbedImageTests
{
    static T OnFormThread<T>(Form aForm, Func<T> aRead) => (T)aForm.Invoke(aRead);

    static void WaitFor(Func<bool> aCondition)
    {
        // Polls at most 250 times with 20 ms sleeps, about 5 s, and returns without error on
        // timeout, leaving the next assertion to fail.
        for (int i = 0; i < 250 && !aCondition(); i++)
            Thread.Sleep(20);
    }

    [Fact]
    public void ShowArrayFFromAWorkerOpensATabbedWindowAddImageTabAddsATabAndCloseAllStartedFormsClosesIt()
    {
        // A 3 by 2 grid whose only nonzero value, 10, is the sixth and last element.
        var worker = new Thread(() => DebugVisualizers.ShowArrayF(new ArrayF(3, 2, new float[] { 0, 0, 0, 0, 0, 10 }), "grid"));
        worker.Start();
        // ShowArrayF must return within 10 s, while the window it opened stays alive and reachable
        // through Invoke.
        Assert.True(worker.Join(10000));
        // Last picks the most recently started tabbed form.
        var form = FormHelper.StartedForms.OfType<RapidFormImageTabbed>().Last();
        var tabs = (TabControl)form.TheImageControl.Controls[0];
        WaitFor(() => OnFormThread(form, () => form.Image != null));
        // The grid's view was made on the form's own thread, whose message loop draws it.
        Assert.False(OnFormThread(form, () => form.BaseControlImage.InvokeRequired));

        Assert.Equal(1, OnFormThread(form, () => tabs.TabPages.Count));
        Assert.Equal("grid", OnFormThread(form, () => tabs.SelectedTab.Text));
        Assert.Equal(new Size(3, 2), OnFormThread(form, () => form.Image.Size));
        // In row-major order element 5 is x 2, y 1, the maximum 10, so it reads 255, while (0,0)
        // holds the minimum 0 and reads 0.
        Assert.Equal(new[] { 0, 255 }, OnFormThread(form, () => new int[] { form.Image.GetPixel(0, 0).R, form.Image.GetPixel(2, 1).R }));

        // The lambda returns 0 only so it fits Func<T>.
        OnFormThread(form, () => { form.TheImageControl.AddImageTab("second", new Bitmap(5, 5)); return 0; });
        Assert.Equal(2, OnFormThread(form, () => tabs.TabPages.Count));
        // Image now follows the newly added 5 by 5 tab.
        Assert.Equal(new Size(5, 5), OnFormThread(form, () => form.Image.Size));

        FormHelper.CloseAllStartedForms();
        // Closing completes on the form's thread, so removal from StartedForms is awaited.
        WaitFor(() => !FormHelper.StartedForms.Contains(form));
        Assert.DoesNotContain(form, FormHelper.StartedForms);
    }
}
