using System.Linq;
using System.Windows.Forms;
using EvlaLin.ImageProcessing.Processors;
using RapidGui.Forms;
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
                Application.DoEvents();
                var manager = TrackBarTests.Find<UserControlImageProcessManager>(form);
                var combo = TrackBarTests.Find<ComboBox>(manager);
                var names = combo.Items.Cast<object>().Select(combo.GetItemText).ToList();
                Assert.Equal(4, names.Count);
                Assert.Contains(names, n => n.Contains("Perspective"));
                Assert.Contains(names, n => n.Contains("Bilinear"));
                Assert.Contains(names, n => n.Contains("K1K2"));
                Assert.Contains(names, n => n.Contains("Abc"));
            }
        }
    }
}
