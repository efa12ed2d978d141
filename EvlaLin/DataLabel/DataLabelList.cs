/*
 * Holds labels in a SortedList keyed by Id, so enumeration follows ascending id, and counts how
 * many of them are Or labels.
 */
using System.Collections.Generic;

namespace EvlaLin.DataLabel
{
    public class DataLabelList : IDataLabelList
    {
        private readonly SortedList<int, IDataLabel> dataLabels = new SortedList<int, IDataLabel>();

        public DataLabelList()
        {
        }

        public SortedList<int, IDataLabel> DataLabels => dataLabels;

        public int Count => dataLabels.Count;

        public int CountOrLabels
        {
            get
            {
                int count = 0;
                // Each value is cast to DataLabel, so any other IDataLabel implementation in the
                // list makes this throw an InvalidCastException.
                foreach (DataLabel label in dataLabels.Values)
                {
                    if (label.TheType == DataLabel.Types.Or)
                        count++;
                }
                return count;
            }
        }

        public void AddLabel(IDataLabel aDataLabel)
        {
            // A second label with an existing Id is ignored, and the first one is kept.
            if (!DataLabels.ContainsKey(aDataLabel.Id))
                DataLabels.Add(aDataLabel.Id, aDataLabel);
        }

        public void RemoveLabel(IDataLabel aDataLabel)
        {
            // Removal goes by Id alone, so it also removes a different label instance that shares
            // the same id.
            if (DataLabels.ContainsKey(aDataLabel.Id))
                DataLabels.Remove(aDataLabel.Id);
        }
    }
}
