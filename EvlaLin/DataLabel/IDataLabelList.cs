using System.Collections.Generic;

namespace EvlaLin.DataLabel
{
    /// <summary>
    /// Interface for describing a data label list which groups and organise
    /// DataLabels
    /// </summary>
    public interface IDataLabelList
    {
        /// <summary>
        /// List of the data labels for our label list
        /// </summary>
        SortedList<int, IDataLabel> DataLabels { get; }

        /// <summary>
        /// The count of high level labels (labels that don't have parents)
        /// </summary>
        int Count { get; }

        /// <summary>
        /// The count of all Datalabels in this list
        /// </summary>
        int CountOrLabels { get; }

        /// <summary>
        /// Add a label to this list
        /// </summary>
        /// <param name="aDataLabel">Data label to add to this list</param>
        void AddLabel(IDataLabel aDataLabel);

        /// <summary>
        /// Remove a label from this list
        /// </summary>
        /// <param name="aDataLabel">Data label to remove from this list</param>
        void RemoveLabel(IDataLabel aDataLabel);
    }
}
