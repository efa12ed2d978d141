/*
 * Opens the deformation form with two generated images, then checks four things: each deform
 * model's processor writes the expected size and pixel into the result view, a parameter change
 * reruns processing, a replaced bitmap is disposed, and a failed load leaves the buttons enabled.
 * It also checks that Trans and InvTrans undo each other. Controls are found by walking the form's
 * control tree with Tree, and protected members are reached by reflection. Because the files are
 * named by width only, every test reuses and overwrites the same two temp images.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvlaLin.ImageProcessing.Processors;
using EvlaLin.Parameter;
using ImageProcessing.DeformationFilter;
using ImageProcessing.DeformModels;
using OpenTK;
using RapidGui.Controls;
using RapidGui.Forms;
using Xunit;

[Collection("WinForms")]
public class DeformTests
{
    // The form with a 60 x 50 image and a 120 x 100 one opened, each pixel coloured (x, y, 7);
    // its manager and its source and result views.
    static (DeformationForm, ImageProcessorManager, RapidControlImageZoom, RapidControlImageZoom) OpenForm()
    {
        var form = new DeformationForm();
        var all = form.Controls.Cast<Control>().SelectMany(Tree).ToList();
        // The image split container is the one whose first panel holds an image zoom control;
        // Panel1 gives the source view and Panel2 the result view.
        var images = all.OfType<SplitContainer>().Single(s => s.Panel1.Controls.OfType<RapidControlImageZoom>().Any());
        var manager = all.OfType<UserControlImageProcessManager>().Single().TheImageProcessorManager;
        var files = new[] { new Size(60, 50), new Size(120, 100) }.Select(size =>
        {
            var file = Path.Combine(Path.GetTempPath(), "deform_test_" + size.Width + ".png");
            using (var image = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb))
            {
                for (int y = 0; y < size.Height; y++)
                    for (int x = 0; x < size.Width; x++)
                        image.SetPixel(x, y, Color.FromArgb(x, y, 7));
                image.Save(file, ImageFormat.Png);
            }
            return file;
        }).ToArray();
        // SetFileNames loads the first file at once, as the 60 x 50 source size checked next
        // shows.
        manager.SetFileNames(files);
        return (form, manager, (RapidControlImageZoom)images.Panel1.Controls[0], (RapidControlImageZoom)images.Panel2.Controls[0]);
    }

    static System.Collections.Generic.IEnumerable<Control> Tree(Control aControl) =>
        new[] { aControl }.Concat(aControl.Controls.Cast<Control>().SelectMany(Tree));

    // Pumps the posted parameter events until aDone holds.
    static void WaitFor(Func<bool> aDone)
    {
        for (int i = 0; i < 300 && !aDone(); i++) { Application.DoEvents(); Thread.Sleep(10); }
    }

    [Fact]
    public void OpenedImageIsProcessedByEachModelIntoTheResultView()
    {
        var (form, manager, srcView, dstView) = OpenForm();
        using (form)
        {
            Assert.Equal(new Size(60, 50), srcView.Image.Size);
            // Perspective, bilinear (fixed 200 x 300 target), k1k2 lens, abc lens.
            var sizes = new[] { new Size(120, 100), new Size(200, 300), new Size(120, 100), new Size(120, 100) };
            for (int i = 0; i < 4; i++)
            {
                // The processor index follows the order of the sizes array, and ProcessFiles
                // writes the result of the selected model into dstView.
                manager.SetCurrentProcessor(i);
                manager.ProcessFiles();
                Assert.Equal(sizes[i], dstView.Image.Size);
                // Fitted, not shown 1:1 as a new image of the size shown before would be.
                Assert.NotEqual(sizes[i], dstView.TheControlImage.Size);
                // Pixel (100, 80) lies inside both corner quads; it takes the source pixel Trans
                // maps it to, which the colour (x, y, 7) names.
                var model = ((ImageProcessorDeform)manager.CurrentImageProcessor).TheDeformModel;
                var p = model.Trans(new Vector2d(100, 80), new Vector2d(120, 100));
                // Adding 0.5 before the int cast rounds the mapped point; for example (83.4, 66.6)
                // would name colour (83, 67, 7).
                Assert.Equal(Color.FromArgb((int)(p.X + 0.5), (int)(p.Y + 0.5), 7), dstView.Image.GetPixel(100, 80));
            }
        }
    }

    [Fact]
    public void PickingTheLensModelShowsItsResultAndChangingAParameterRerunsIt()
    {
        var (form, manager, srcView, dstView) = OpenForm();
        using (form)
        {
            manager.SetCurrentProcessor(3);
            var before = dstView.Image.GetPixel(10, 10);
            // Parameter A is changed on the lens processor picked just before; WaitFor then pumps
            // for at most 300 rounds of 10 ms, about 3 seconds.
            manager.CurrentImageProcessor.ParameterList.GetParameterByName("A").ValueDouble = 0.5;
            WaitFor(() => dstView.Image.GetPixel(10, 10) != before);
            Assert.NotEqual(before, dstView.Image.GetPixel(10, 10));
        }
    }

    [Fact]
    public void LoadingTheNextFileDisposesTheBitmapItReplaces()
    {
        var (form, manager, srcView, _) = OpenForm();
        using (form)
        {
            var first = manager.CurrentBitmap;
            manager.ProcessFiles();
            // Reading Width from a disposed Bitmap throws ArgumentException, so this shows the
            // first bitmap was disposed when the 120 x 100 file replaced it.
            Assert.Throws<ArgumentException>(() => first.Width);
            Assert.Equal(new Size(120, 100), srcView.Image.Size);
        }
    }

    [Fact]
    public void AFileThatCannotBeLoadedEndsTheRunWithTheButtonsFree()
    {
        var (form, manager, _, _) = OpenForm();
        using (form)
        {
            var control = Tree(form).OfType<UserControlImageProcessManager>().Single();
            // The second name points at a file that is never created, so loading it fails partway
            // through the run.
            manager.SetFileNames(new[] { Path.Combine(Path.GetTempPath(), "deform_test_60.png"), Path.Combine(Path.GetTempPath(), "deform_test_missing.png") });
            // As the Process button does, but on this thread.
            typeof(UserControlImageProcessManager).GetMethod("BusyProcessing", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { true });
            typeof(UserControlImageProcessManager).GetMethod("ProcessFiles", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, null);
            Assert.True(Tree(control).OfType<Button>().All(b => b.Enabled));
        }
    }

    [Fact]
    public void PickingAProcessorWithoutParametersRemovesTheShownParameters()
    {
        var (form, manager, _, _) = OpenForm();
        using (form)
        {
            var control = Tree(form).OfType<UserControlImageProcessManager>().Single();
            // The added base processor has no parameters and takes index 4, after the four deform
            // processors.
            control.AddProcessor(new ImageProcessorBase());
            var combo = Tree(control).OfType<ComboBox>().Single();
            combo.SelectedIndex = 3;
            Assert.Single(Tree(control).OfType<UserControlParameters>());
            combo.SelectedIndex = 4;
            Assert.Empty(Tree(control).OfType<UserControlParameters>());
        }
    }

    [Fact]
    public void TransAndInvTransMapAPointAndBack()
    {
        var size = new Vector2d(640, 480);
        // The lens centre is set to the image middle, (320, 240); the perspective model keeps its
        // defaults.
        foreach (DeformModelBase model in new DeformModelBase[] { new FourCornerModelPerspective(), new LensAbcModel { LensCenter = size * 0.5 } })
        {
            var back = model.InvTrans(model.Trans(new Vector2d(300, 100), size), size);
            // The round trip must return the point to 6 decimal places.
            Assert.Equal(300, back.X, 6);
            Assert.Equal(100, back.Y, 6);
        }
    }
}
