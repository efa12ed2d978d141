using System.Collections.Generic;

namespace EvlaLin.DataLabel
{
    /// <summary>
    /// Saved form of one DataLabel, written by XmlSerializer.
    /// </summary>
    public class DataLabelXml
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public bool IsAssignEditable { get; set; }

        /// <summary>
        /// Indices of the child labels in DataLabelXmlStructure.GetDataLabelsIdxList().
        /// </summary>
        public List<int> Children { get; set; } = new List<int>();
    }
}
