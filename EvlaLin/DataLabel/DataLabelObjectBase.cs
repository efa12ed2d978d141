using System.Linq;

namespace EvlaLin.DataLabel
{
    /// <summary>
    /// Base of a labelled record: it holds its own DataLabelList; the derived class gives the hash.
    /// </summary>
    public abstract class DataLabelObjectBase : IDataLabelObject
    {
        private readonly DataLabelList dataLabelList = new DataLabelList();

        public bool Selected { get; set; }

        public IDataLabelList DataLabelList => dataLabelList;

        public abstract string GetDataHash();

        /// <summary>
        /// Selected when one of its Or labels is selected and all of its And labels are, so a
        /// record with no Or label is never selected.
        /// </summary>
        public void UpdateSelected()
        {
            var labels = dataLabelList.DataLabels.Values.Cast<DataLabel>();
            Selected = labels.Any(l => l.TheType == DataLabel.Types.Or && l.IsSelected) && labels.All(l => l.TheType == DataLabel.Types.Or || l.IsSelected);
        }
    }
}
