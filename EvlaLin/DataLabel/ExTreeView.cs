using System.Windows.Forms;

namespace EvlaLin.DataLabel
{
    /// <summary>
    /// The check-box TreeView that DataLabelManager shows for assigning and for filtering labels.
    /// </summary>
    public class ExTreeView : TreeView
    {
    }
}
