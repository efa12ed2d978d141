using System.Collections.Generic;

namespace EvlaLin.DataLabel
{
    /// <summary>
    /// Saved labels of one record, found again by its hash (IDataLabelObject.GetDataHash).
    /// </summary>
    public class DataLabelObjectXml
    {
        public string HashCode { get; set; }
        public List<int> LabelIds { get; set; } = new List<int>();
    }
}
