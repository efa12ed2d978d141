/*
 * Drives the image view controls under xUnit and WinForms, mostly without real input. Mouse and
 * wheel events are raised by calling the protected handlers, and context-menu items are found by
 * their text and clicked. The zoom tests place a zoom control in a 120-pixel form through Shown,
 * then check the scale, the scroll position and the pixel info that MouseMoveEvents reports. The
 * file tests run Save and Load on a thread of their own while AnswerFileDialog, on a second
 * thread, fills in and confirms the modal dialog. The remaining tests cover the context menu, the
 * palette menu and the display options panel.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvlaLin.ImageProcessing;
using EvlaLin.ImageProcessing.RapidColor;
using EvlaLin.MathAndStats;
using RapidGui.Controls;
using RapidGui.Forms;
using RapidGui.HelperClasses;
using RapidGui.Overlays;
using Xunit;

/// <summary>
/// Belongs to the WinForms collection, so xUnit runs these tests one after another with the other
/// classes of that collection, never in parallel with them.
/// </summary>
[Collection("WinForms")]
public class ImageViewTests
{
    /// <summary>
    /// Exists only to reach the protected OnMouseWheel of the zoom control.
    /// </summary>
    class WheelZoom : RapidControlImageZoom
    {
        // The cursor at anAt; under Mono the wheel comes as a plain MouseEventArgs in the inner
        // control's coordinates, as here.
        public void Wheel(int aDelta, Point anAt)
        {
            Cursor.Position = PointToScreen(anAt);
            // The event position is made relative to the inner image control by subtracting its
            // Left and Top, which turn negative once the view is scrolled: a point (60, 50) with
            // the view at (-150, -100) becomes (210, 150).
            OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, anAt.X - BaseControlImage.Left, anAt.Y - BaseControlImage.Top, aDelta));
        }
    }

    /// <summary>
    /// Adds the control to the form and shows the form before setting the image, so the image is
    /// placed in a control that already has its size on screen.
    /// </summary>
    static WheelZoom Shown(Form aForm, Bitmap anImage)
    {
        var zoom = new WheelZoom();
        aForm.Controls.Add(zoom);
        aForm.Show();
        zoom.Image = anImage;
        return zoom;
    }

    /// <summary>
    /// Calls a protected Control handler, such as OnMouseMove, by its name through reflection, with
    /// no clicks and no wheel delta; the point is in aControl's own coordinates.
    /// </summary>
    static void Mouse(string aHandler, Control aControl, Point anAt, MouseButtons aButton = MouseButtons.None) =>
        typeof(Control).GetMethod(aHandler, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(aControl, new object[] { new MouseEventArgs(aButton, 0, anAt.X, anAt.Y, 0) });

    /// <summary>
    /// First throws if no item has exactly this text, so a renamed menu entry fails the test at
    /// this point.
    /// </summary>
    static ToolStripMenuItem Item(RapidControlImage aView, string aText) =>
        aView.RapidImageControlContextMenu.GetMenuStrip().Items.OfType<ToolStripMenuItem>().First(i => i.Text == aText);

    [Fact]
    public void WheelZoomKeepsThePointUnderTheCursorAndFitShowsAllWithPixelInfo()
    {
        using (var form = new Form { ClientSize = new Size(120, 120) })
        {
            var image = new Bitmap(200, 200, PixelFormat.Format24bppRgb);
            // A 3 by 3 red square covering pixels 49 to 51, so pixel (50, 50) is red with one
            // pixel of margin on each side.
            using (var g = Graphics.FromImage(image)) g.FillRectangle(Brushes.Red, 49, 49, 3, 3);
            var zoom = Shown(form, image);
            var view = zoom.BaseControlImage;
            PixelInfo info = null;
            // info is overwritten on every move, so the null check further down shows that the
            // event itself carried no pixel info.
            zoom.MouseMoveEvents += (s, a) => info = a.ThePixelInfo;

            Mouse("OnMouseMove", view, new Point(50, 50));
            Assert.Equal(new Point(50, 50), info.Location);
            Assert.Equal(Color.Red.ToArgb(), info.Color.ToArgb());

            zoom.Wheel(120, new Point(50, 50));
            Assert.Equal(1.25, zoom.CurrentZoom);
            Assert.Equal(1.25f, view.Transformation.Scale, 2);
            // Image pixel 50 is still shown under the cursor.
            var shown = view.ControlToImage().GetPixel(50 - view.Left, 50 - view.Top);
            // A threshold rather than an exact colour, so any blending at the edges of the
            // enlarged square does not fail the check.
            Assert.True(shown.R > 200 && shown.G < 50, shown.ToString());

            // A point to the right of the view's right edge is outside the image, and the event
            // then reports null pixel info.
            Mouse("OnMouseMove", view, new Point(view.Width + 5, 10));
            Assert.Null(info);

            Item(view, "Fit Zoom").PerformClick();
            // Lets the layout queued by the click run before the view's bounds are read.
            Application.DoEvents();
            Assert.True(view.Right <= zoom.ClientSize.Width && view.Bottom <= zoom.ClientSize.Height);
            // The scale the view paints with must follow the fitted zoom, compared as a float to
            // two decimal places.
            Assert.Equal((float)zoom.CurrentZoom, view.Transformation.Scale, 2);
        }
    }

    [Fact]
    public void PixelInfoNamesOddPixelsAtZoomOneAndTheWheelKeepsThePointOnAScrolledView()
    {
        using (var form = new Form { ClientSize = new Size(120, 120) })
        {
            var zoom = Shown(form, new Bitmap(48, 36, PixelFormat.Format24bppRgb));
            var view = zoom.BaseControlImage;
            PixelInfo info = null;
            zoom.MouseMoveEvents += (s, a) => info = a.ThePixelInfo;
            while (zoom.CurrentZoom < 1) zoom.IncreaseZoom();
            // Once the stepping reaches zoom 1, a control point maps to the image pixel with the
            // same coordinates, odd ones included.
            Mouse("OnMouseMove", view, new Point(5, 7));
            Assert.Equal(new Point(5, 7), info.Location);

            while (zoom.CurrentZoom < 20) zoom.IncreaseZoom();
            // Scrolls 150 pixels right and 100 down; the setter takes positive values, although
            // the getter returns negative ones.
            zoom.AutoScrollPosition = new Point(150, 100);
            // Subtracting the view's Left and Top turns the zoom client point (60, 50) into view
            // coordinates, the same point the wheel is given next.
            Mouse("OnMouseMove", view, new Point(60 - view.Left, 50 - view.Top));
            Point before = info.Location;
            // One notch backwards from zoom 20 goes one step down, to 15, and the view must be
            // moved so that the image point recorded before still lies under client point (60,
            // 50).
            zoom.Wheel(-120, new Point(60, 50));
            Assert.Equal(15, zoom.CurrentZoom);
            Assert.Equal(before, view.Transformation.InvScalePoint(new Point(60 - view.Left, 50 - view.Top)));
        }
    }

    [Fact]
    public void FitAfterZoomingIntoAScrolledViewShowsTheImageAtTheTopLeftWithNoScrollbar()
    {
        using (var form = new Form { ClientSize = new Size(120, 120) })
        {
            var zoom = Shown(form, new Bitmap(48, 36, PixelFormat.Format24bppRgb));
            var view = zoom.BaseControlImage;
            while (zoom.CurrentZoom < 20) zoom.IncreaseZoom();
            // At zoom 20 the 48 by 36 image is about 960 by 720 pixels, so this scroll moves the
            // view well away from the top-left corner.
            zoom.AutoScrollPosition = new Point(200, 200);
            zoom.FitZoom();
            Application.DoEvents();
            // Fitting must undo the scroll as well as the zoom: the view is back at (0, 0) and
            // neither scrollbar is left visible.
            Assert.Equal(Point.Empty, view.Location);
            Assert.False(zoom.HorizontalScroll.Visible || zoom.VerticalScroll.Visible);
        }
    }

    // Answers the next file dialog (under Mono a form of its own) with aFile, from another thread,
    // once the dialog has had time to make the thumbnails of the images in its folder: Mono's
    // dialog hangs when it is closed while it is still making them.
    static void AnswerFileDialog(string aFile) => new Thread(() =>
    {
        Form dialog = null;
        var watch = Stopwatch.StartNew();
        // Polls every 100 ms, for up to 20 s, for a form titled Save As or Open.
        while (dialog == null && watch.ElapsedMilliseconds < 20000)
        {
            Thread.Sleep(100);
            try { dialog = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Text == "Save As" || f.Text == "Open"); }
            catch (InvalidOperationException) { } // the list changed while read
        }
        // With no dialog the thread just ends, and the caller's own timeout then reports the
        // failure.
        if (dialog == null) return;
        Thread.Sleep(1000);
        // Invoke runs the filling in on the dialog's own thread, where its controls belong.
        dialog.Invoke((Action)(() =>
        {
            // Flattens two levels of controls, each top-level control followed by its children.
            var controls = dialog.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<Control>().Prepend(c)).ToList();
            // The exact ComboBox type with an editable DropDown style is taken as the file name
            // field; subclasses are skipped.
            controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = aFile;
            controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
        }));
    }) { IsBackground = true }.Start();

    [Fact]
    public void SaveAndLoadRoundTripTheImageThroughAFile()
    {
        // The dialogs open in a new empty folder, not in the one Mono's dialog remembers, which
        // is put back at the end.
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "proofs-" + Guid.NewGuid().ToString("N"))).FullName;
        // MWFConfig is looked up by name in the WinForms assembly, and its static GetValue and
        // SetValue are called through reflection.
        Type config = typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig");
        object remembered = config.GetMethod("GetValue").Invoke(null, new object[] { "FileDialog", "LastFolder" });
        config.GetMethod("SetValue").Invoke(null, new object[] { "FileDialog", "LastFolder", folder });
        string file = Path.Combine(folder, "round-trip.png");
        Bitmap loaded = null;
        // On a thread of its own, so that a dialog that never comes or never closes fails the test.
        var run = new Thread(() =>
        {
            var view = new RapidControlImage { Image = new Bitmap(30, 20, PixelFormat.Format24bppRgb) };
            view.Image.SetPixel(3, 2, Color.Blue);
            // The answering thread starts before the click, because PerformClick does not return
            // until the modal dialog closes.
            AnswerFileDialog(file);
            Item(view, "Save").PerformClick();
            // A 5 by 5 image is put in between, so a 30 by 20 result can only come from the load.
            view.Image = new Bitmap(5, 5);
            AnswerFileDialog(file);
            Item(view, "Load").PerformClick();
            loaded = view.Image;
        }) { IsBackground = true };
        run.Start();
        // Join returns false after 60 s instead of waiting on a dialog that never closes.
        bool done = run.Join(60000);
        // The remembered folder is put back before any assertion can throw, using the temp folder
        // when none was remembered.
        config.GetMethod("SetValue").Invoke(null, new object[] { "FileDialog", "LastFolder", remembered ?? Path.GetTempPath() });
        Assert.True(done, "the file dialogs did not come and go");
        Assert.True(File.Exists(file));
        Assert.Equal(new Size(30, 20), loaded.Size);
        Assert.Equal(Color.Blue.ToArgb(), loaded.GetPixel(3, 2).ToArgb());
        Directory.Delete(folder, true);
    }

    [Fact]
    public void SaveWithNoImageAsksForNoFile()
    {
        // Clicking Save on a view with no image must return without a dialog, so the thread ends
        // within 5 s.
        var run = new Thread(() => Item(new RapidControlImage(), "Save").PerformClick()) { IsBackground = true };
        run.Start();
        bool done = run.Join(5000);
        // A dialog that came is cancelled, so that it cannot answer or block a later test.
        foreach (var dialog in done ? new Form[0] : Application.OpenForms.OfType<Form>().Where(f => f.Text == "Save As").ToArray())
            dialog.Invoke((Action)dialog.Close);
        Assert.True(done, "Save asked for a file with no image to save");
    }

    [Fact]
    public void ShowingAMenuWhoseItemsAreOnAFormsStripKeepsThemThere()
    {
        using (var form = new Form())
        {
            // The item is placed on a form's strip; Show must leave it owned by that strip rather
            // than moving it elsewhere.
            var menu = new RapidGui.Menu.RapidMenu();
            var load = new ToolStripMenuItem("Load");
            menu.Add(load);
            form.Controls.Add(menu.GetMenuStrip());
            form.Show();
            menu.Show();
            Assert.Same(form, load.Owner.FindForm());
        }
    }

    [Fact]
    public void TheContextMenuShowsItsItemsEachTimeItOpens()
    {
        var view = new RapidControlImage { Image = new Bitmap(8, 8) };
        var save = Item(view, "Save");
        // Two rounds, so the second opening also shows the item after the first one was hidden.
        for (int i = 0; i < 2; i++)
        {
            Mouse("OnMouseDown", view, new Point(2, 2), MouseButtons.Right);
            Assert.True(save.Visible);
            // Hides the drop-down that holds the item before the next right-click.
            save.GetCurrentParent().Hide();
        }
    }

    [Fact]
    public void OpenInNewFormCarriesTheImageAndOverlays()
    {
        var view = new RapidControlImage { Image = new Bitmap(30, 20, PixelFormat.Format24bppRgb) };
        view.Image.SetPixel(3, 2, Color.Blue);
        view.AddOverlay(new OverlayCircle(new PointF(5, 5), 2));
        Item(view, "Open in new Form").PerformClick();
        // The newest RapidFormImage among the open forms is taken as the one the click opened; it
        // is closed in finally even if a check fails.
        var opened = Application.OpenForms.OfType<RapidFormImage>().Last();
        try
        {
            Assert.Equal(Color.Blue.ToArgb(), opened.Image.GetPixel(3, 2).ToArgb());
            // Assert.Equal compares the two overlay collections element by element.
            Assert.Equal(view.Overlays, opened.Overlays);
        }
        finally { opened.Close(); }
    }

    [Fact]
    public void PaletteItemSetsThePaletteAndItsCheckMarkInTheClickedMenuOnly()
    {
        // Entry 200 of the palette is read below, so the grayscale image must have at least 201
        // palette entries.
        var view = new RapidControlImage { Image = ImageTools.CreateGrayscaleImage(4, 4) };
        var laterView = new RapidControlImage();
        var palettes = Item(view, "Change Color Palettes");
        var jet = palettes.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == "Jet");
        jet.PerformClick();
        Assert.Equal(RapidColorPaletts.JetPalette[200].ToArgb(), view.Image.Palette.Entries[200].ToArgb());
        // Only the clicked entry is checked in this menu.
        Assert.Equal(new[] { jet }, palettes.DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Checked));
        // Another view's menu still shows its first palette entry checked, so the check mark lives
        // in each view's own menu.
        Assert.True(((ToolStripMenuItem)Item(laterView, "Change Color Palettes").DropDownItems[0]).Checked);
    }

    [Fact]
    public void DisplayOptionsRescaleTheImageFAndTheSliderKeepsLowerAtOrBelowUpper()
    {
        var view = new RapidControlImage { ImageF = new ArrayF(2, 1, new float[] { 500, 1000 }) };
        var options = new UserControlDisplayProperties();
        options.SetImageControl(view);
        var autoScale = (CheckBox)options.Controls.Find("checkBoxAutoScale", true)[0];
        Assert.True(autoScale.Checked);
        // With auto scale on, the range 500..1000 is stretched to 0..255, so the minimum maps to 0
        // and the maximum to 255.
        Assert.Equal(new[] { 0, 255 }, new[] { view.Image.GetPixel(0, 0).R, view.Image.GetPixel(1, 0).R }.Select(v => (int)v));

        autoScale.Checked = false; // the slider's 0..4095
        // 1000 * 255 / 4095 in integer arithmetic is 255000 / 4095 = 62.
        Assert.Equal(1000 * 255 / 4095, view.Image.GetPixel(1, 0).R);

        var slider = options.Controls[0].Controls.OfType<RapidRangeTrackBar>().Single();
        ((NumericUpDown)slider.Controls.Find("numericUpDownValueUpper", true)[0]).Value = 2000;
        ((NumericUpDown)slider.Controls.Find("numericUpDownValueLower", true)[0]).Value = 3000;
        // Raising the lower bound to 3000, above the upper bound of 2000, leaves both at 2000: the
        // lower bound is held at or below the upper one.
        Assert.Equal(2000m, slider.ValueLower);
        Assert.Equal(2000m, slider.ValueUpper);
    }
}
