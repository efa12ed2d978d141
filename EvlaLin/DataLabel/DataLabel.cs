/*
 * Represents a named label with an id and parent id that groups a set of objects and mirrors
 * itself in two tree nodes, one for filtering and one for assigning, each tagged with the id. Its
 * And/Or type is fixed at construction from the save and checked-editable flags. Setting
 * IsSelected passes the change on to the held objects, and UpdateCountsAndChecked then writes the
 * object count and selection into the filter node's text and check box.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace EvlaLin.DataLabel
{
    public class DataLabel : IDataLabel
    {
        private int                                                id;
        private int                                                parentId;
        private TreeNode                                           theAssignNode;
        private TreeNode                                           theFilterNode;
        /// <summary>
        /// Kept free of duplicates by AddObject, but TheObjects exposes the list itself, so callers
        /// that add to it directly skip that check.
        /// </summary>
        private readonly List<IDataLabelObject>                    theObjects = new List<IDataLabelObject>();
        private bool                                               isAssignTextEditable     = true;
        private bool                                               isAssignCheckedEditable  = true;
        private bool                                               saveToFile               = true;
        private bool                                               isSelected               = true;
        /// <summary>
        /// Defaults to Or; only the full constructor can switch it to And.
        /// </summary>
        private Types                                              theType                  = Types.Or;

        /// <summary>
        /// Leaves Name and both tree nodes null, so UpdateCountsAndChecked throws a
        /// NullReferenceException on a label built this way.
        /// </summary>
        public DataLabel()
        {
        }

        public DataLabel(int anId, string aName, int aParentId, bool anIsAssignTextEditable = true,
            bool anIsAssignCheckedEditable = true, bool aSaveToFile = true)
        {
            id = anId;
            parentId = aParentId;
            isAssignTextEditable = anIsAssignTextEditable;
            isAssignCheckedEditable = anIsAssignCheckedEditable;
            saveToFile = aSaveToFile;
            // A label that is neither saved nor check-editable becomes And; for example,
            // aSaveToFile false with anIsAssignCheckedEditable false gives And, while either flag
            // being true keeps Or.
            if(!saveToFile && !isAssignCheckedEditable)
                theType = Types.And;
            // Name has to be set before the nodes are created, because each node takes its initial
            // text from it.
            Name = aName;
            theFilterNode = new TreeNode(Name) {Tag = id };
            theAssignNode = new TreeNode(Name) {Tag = id };
        }

        /// <summary>
        /// Copies only the id, parent, name and text-editable flag; checked-editable, save-to-file
        /// and selection stay true, and the type stays Or.
        /// </summary>
        public DataLabel(DataLabelXml aRootLabel)
        {
            id = aRootLabel.Id;
            parentId = aRootLabel.ParentId;
            Name = aRootLabel.Name;
            isAssignTextEditable = aRootLabel.IsAssignEditable;
            theFilterNode = new TreeNode(Name) { Tag = id };
            theAssignNode = new TreeNode(Name) { Tag = id };
        }

        public TreeNode TheAssignNode => theAssignNode;
        public TreeNode TheFilterNode => theFilterNode;
        public Types TheType => theType;
        public bool   IsAssignTextEditable       => isAssignTextEditable;
        public bool   IsAssignCheckedEditable      => isAssignCheckedEditable;
        public bool   SaveToFile                 => saveToFile;

        public enum Types
        {
            And,
            Or
        }

        public int ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }

        /// <summary>
        /// Setting Name changes neither node's text until UpdateCountsAndChecked refreshes the
        /// filter node.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Changing Id does not update the Tag of either tree node, which still holds the id from
        /// construction.
        /// </summary>
        public int Id { 
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// Alias of IsAssignTextEditable that also allows writing it.
        /// </summary>
        public bool IsAssignEditable
        {
            get { return isAssignTextEditable; }
            set { isAssignTextEditable = value; }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                // Selecting forces every held object to selected, while deselecting calls
                // UpdateSelected on each object instead of clearing it directly.
                if (isSelected)
                {
                    foreach (var obj in theObjects)
                    {
                        obj.Selected = true;
                    }
                }
                else
                {
                    foreach (var obj in theObjects)
                    {
                        obj.UpdateSelected();
                    }
                }
            }
        }

        public List<IDataLabelObject> TheObjects => theObjects;

        /// <summary>
        /// Duplicates are detected through Contains, that is by the object's Equals, so adding an
        /// equal object twice keeps one entry.
        /// </summary>
        public void AddObject(IDataLabelObject anObject)
        {
            if (!theObjects.Contains(anObject))
                theObjects.Add(anObject);
        }

        public void RemoveObject(IDataLabelObject anObject)
        {
            if (theObjects.Contains(anObject))
                theObjects.Remove(anObject);
        }

        /// <summary>
        /// For example, Name "Root", id 3 and parent 0 give "Root [3] ParentId: 0".
        /// </summary>
        public override string ToString()
        {
            string res = "";
            res += Name + " [" + id.ToString() + "]";
            res += " ParentId: " + ParentId.ToString();
            return res;
        }

        /// <summary>
        /// Only the filter node is refreshed; the assign node keeps the text it had when the label
        /// was built or last edited.
        /// </summary>
        public void UpdateCountsAndChecked()
        {
            // With Name "Root" and two objects, the text becomes "Root (2)".
            TheFilterNode.Text = this.Name + " (" + this.TheObjects.Count.ToString() + ")";
            TheFilterNode.Checked = IsSelected;
        }
    }
}
