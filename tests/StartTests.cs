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
        internal static T FindControl<T>(Control aParent) where T : Control
        {
            foreach (Control child in aParent.Controls)
            {
                if (child is T found) return found;
                var inner = FindControl<T>(child);
                if (inner != null) return inner;
            }
            return null;
        }

        [Fact]
        public void DeformationFormListsItsFourProcessors()
        {
            using (var form = new DeformationForm(true, false))
            {
                form.Show();
                Application.DoEvents();
                var manager = FindControl<UserControlImageProcessManager>(form);
                var combo = FindControl<ComboBox>(manager);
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
