using System.Collections.Generic;
using System.Linq;

namespace EvlaLin.DataLabel
{
    /// <summary>
    /// Saved form of a DataLabelManager: its labels, their tree and the record-to-label links.
    /// Plain lists, because XmlSerializer cannot write a SortedList.
    /// </summary>
    public class DataLabelXmlStructure
    {
        public int IdCounter { get; set; }

        /// <summary>
        /// Every saved label; DataLabelXml.Children are indices into this list.
        /// </summary>
        public List<DataLabelXml> DataLabels { get; set; } = new List<DataLabelXml>();

        public List<DataLabelObjectXml> DataLabelObjects { get; set; } = new List<DataLabelObjectXml>();

        public DataLabelXmlStructure()
        {
        }

        /// <summary>
        /// Labels not marked SaveToFile are left out, and so are the links to them. The links of a
        /// listed record replace its loaded entry; loaded entries of records not listed now are
        /// kept.
        /// </summary>
        public DataLabelXmlStructure(SortedList<string, DataLabelObjectXml> aHashObjectsXml, SortedList<string, IDataLabelObject> aHashObjects, SortedList<int, DataLabel> anIdDataLabel, int anIdCounter)
        {
            IdCounter = anIdCounter;
            List<DataLabel> savedLabels = anIdDataLabel.Values.Where(l => l.SaveToFile).ToList();
            foreach (DataLabel dataLabel in savedLabels)
                DataLabels.Add(new DataLabelXml
                {
                    Id = dataLabel.Id,
                    ParentId = dataLabel.ParentId,
                    Name = dataLabel.Name,
                    // The text flag, which DataLabel(DataLabelXml) reads back.
                    IsAssignEditable = dataLabel.IsAssignTextEditable,
                    Children = savedLabels.FindAll(c => c.ParentId == dataLabel.Id).ConvertAll(c => savedLabels.IndexOf(c))
                });
            foreach (KeyValuePair<string, IDataLabelObject> hashObject in aHashObjects)
                DataLabelObjects.Add(new DataLabelObjectXml
                {
                    HashCode = hashObject.Key,
                    LabelIds = hashObject.Value.DataLabelList.DataLabels.Keys.Where(id => anIdDataLabel[id].SaveToFile).ToList()
                });
            DataLabelObjects.AddRange(aHashObjectsXml.Values.Where(x => !aHashObjects.ContainsKey(x.HashCode)));
        }

        public List<DataLabelXml> GetRootLabels()
        {
            return DataLabels.FindAll(l => l.ParentId == DataLabelManager.RootParentId);
        }

        /// <summary>
        /// When a hash repeats, the first entry wins.
        /// </summary>
        public SortedList<string, DataLabelObjectXml> GetHashObjects()
        {
            SortedList<string, DataLabelObjectXml> hashObjects = new SortedList<string, DataLabelObjectXml>();
            foreach (DataLabelObjectXml dataLabelObject in DataLabelObjects)
                if (!hashObjects.ContainsKey(dataLabelObject.HashCode))
                    hashObjects.Add(dataLabelObject.HashCode, dataLabelObject);
            return hashObjects;
        }

        public List<DataLabelXml> GetDataLabelsIdxList()
        {
            return DataLabels;
        }

        public override string ToString()
        {
            return "Labels: " + DataLabels.Count + " Objects: " + DataLabelObjects.Count + " IdCounter: " + IdCounter;
        }
    }
}
