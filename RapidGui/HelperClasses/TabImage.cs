/*
 * Bundles a name with an IImageOwner and a TabPage.
 */
using System.Windows.Forms;

namespace RapidGui.HelperClasses
{
    public class TabImage
    {
        public string Name;
        public IImageOwner TheImageOwner;
        public TabPage TheTabPage;
    }
}
