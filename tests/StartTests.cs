/*
 * Checks the deformation form by reaching its processor manager and combo box through
 * TrackBarTests.Find. The first test reads the combo's entries. The second adds a processor that
 * marks its result with a circle overlay, selects it and runs processing twice on one blank
 * bitmap. It then counts the overlays on the result viewer.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvlaLin.ImageProcessing.Processors;
using EvlaLin.Interfaces;
using ImageProcessing.DeformationFilter;
using ImageProcessing.DeformModels;
using RapidGui.Controls;
using RapidGui.Forms;
using RapidGui.Overlays;
using Xunit;

namespace Tests
{
    [Collection("WinForms")]
    public class StartTests
    {
        [Fact]
        public void DeformationFormListsItsFourProcessors()
        {
            using (var form = new DeformationForm(true, false))
            {
                form.Show();
                // Pumps pending window messages so the shown form has handled its queued work
                // before its controls are read.
                Application.DoEvents();
                var manager = TrackBarTests.Find<UserControlImageProcessManager>(form);
                var combo = TrackBarTests.Find<ComboBox>(manager);
                // GetItemText yields the text the combo displays for each item, which is what the
                // substring checks below match against.
                var names = combo.Items.Cast<object>().Select(combo.GetItemText).ToList();
                Assert.Equal(4, names.Count);
                Assert.Contains(names, n => n.Contains("Perspective"));
                Assert.Contains(names, n => n.Contains("Bilinear"));
                Assert.Contains(names, n => n.Contains("K1K2"));
                Assert.Contains(names, n => n.Contains("Abc"));
            }
        }

        /// <summary>
        /// Runs the base deformation with a K1K2 lens model, then gives its result a single circle
        /// overlay.
        /// </summary>
        class MarkingDeform : ImageProcessorDeform
        {
            public MarkingDeform() : base(new LensK1K2Model()) { }
            public override void Process(Bitmap aBitmap)
            {
                base.Process(aBitmap);
                // Assigned after base.Process, so it replaces whatever overlay list the base run
                // left on the result.
                result.Overlays = new List<IOverlay> { new OverlayCircle(new PointF(5, 5), 2f) };
            }
        }

        [Fact]
        public void DeformationFormShowsOnlyTheLatestResultsOverlays()
        {
            using (var form = new DeformationForm(true, false))
            using (var bitmap = new Bitmap(40, 30))
            {
                form.Show();
                var manager = TrackBarTests.Find<UserControlImageProcessManager>(form);
                manager.AddProcessor(new MarkingDeform());
                // Index 4 is the entry after the four built-in ones counted by the first test.
                TrackBarTests.Find<ComboBox>(manager).SelectedIndex = 4;
                manager.TheImageProcessorManager.StartProcessing(bitmap);
                // A second run on the same bitmap lets overlays from the first run build up if the
                // viewer kept them.
                manager.TheImageProcessorManager.StartProcessing(bitmap);
                var source = TrackBarTests.Find<RapidControlImageZoom>(form);
                // Find on the form would return the source viewer first, so the result viewer is
                // searched in Panel2 of the SplitContainer two levels above it.
                var result = TrackBarTests.Find<RapidControlImageZoom>(((SplitContainer)source.Parent.Parent).Panel2);

                Assert.Equal(2, result.Overlays.Count);
            }
        }
    }
}
