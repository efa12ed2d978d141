/*
 * Keeps a tree of labels and a set of labelled objects, and shows the labels in two tree views: in
 * one the checkboxes assign labels to the current object, and in the other they choose which
 * labels filter the objects. Labels are stored by integer id, and each label owns one node in each
 * tree whose Tag holds that id. Objects are keyed by their data hash. Changes to objects,
 * assignments or filter choices raise events that the manager handles itself by rebuilding the
 * filtered list in UpDateFilter, which then refreshes the current object. The label structure and
 * per-object label ids are saved to XML and loaded back; loaded object entries wait in
 * theHashObjectsXml until SetObjects meets an object with the same hash. An optional default label
 * is kept on any object left with no Or-type label.
 */
using CodeToast;
using EvlaLin.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace EvlaLin.DataLabel
{
    public class DataLabelManager
    {
        /// <summary>
        /// Parent id of a top-level label. Such labels' nodes sit directly in the tree views' Nodes
        /// collections rather than under a parent node.
        /// </summary>
        public const int RootParentId = -1;
        private const string DefaultLabelName = "Unknown";

        /// <summary>
        /// Stays null until AddDefaultLabelIfDoesntExit runs. While it is null, none of the add or
        /// remove steps add or remove a default label.
        /// </summary>
        private DataLabel defaultUnassignedLabel;
        private DataLabel rootLabel;

        /// <summary>
        /// Replaced by the constructor argument, so this initial value is never what Name returns.
        /// </summary>
        private readonly string name = "LabelSturcture";

        private ExTreeView theLabelAssignTreeView;
        private ExTreeView theLabelFilterTreeView; //ExTreeView derived from Tree View

        /// <summary>
        /// Every label by id. Tree node Tags are looked up here with the indexer, so a label must
        /// stay in this list for as long as its nodes are in either tree. Enumerating Values yields
        /// the labels in ascending id order.
        /// </summary>
        internal readonly SortedList<int, DataLabel> theIdDataLabel = new SortedList<int, DataLabel>();

        /// <summary>
        /// Next id handed out by GetNewLabel. LoadLabelStructure restores it from file, so labels
        /// created after a load get ids above the loaded ones.
        /// </summary>
        private int idCounter;
        /// <summary>
        /// Set to true by AddLabel, RemoveLabel and InsertParentLabel whenever the label tree
        /// changes shape.
        /// </summary>
        internal bool labelTreeDirty = false;

        private IComparer<IDataLabelObject> theObjectSorter = null;
        /// <summary>
        /// theObjects holds every accepted object in the order it was added. theFilteredObjects is
        /// the subset left after UpDateFilter, and CurrentObjectIdx indexes into it. theHashObjects
        /// rejects a second object with the same hash. theHashObjectsXml holds the label ids read
        /// from file for each hash.
        /// </summary>
        private readonly List<IDataLabelObject> theObjects = new List<IDataLabelObject>();
        private readonly List<IDataLabelObject> theFilteredObjects = new List<IDataLabelObject>();
        private readonly SortedList<string, IDataLabelObject> theHashObjects = new SortedList<string, IDataLabelObject>();
        private readonly SortedList<string, DataLabelObjectXml> theHashObjectsXml = new SortedList<string, DataLabelObjectXml>();
        // Guards theObjects and theFilteredObjects, which the filter task rebuilds off the UI thread.
        private readonly object objectsLock = new object();

        /// <summary>
        /// Subscribes to its own event first, so the events raised later lead to UpDateFilter. The
        /// trees are built before the Root label is added because AddLabel puts the label's nodes
        /// straight into them.
        /// </summary>
        public DataLabelManager(string aName)
        {
            DataLabelManagerEvents += DataLabelManager_DataManagerEvents;
            this.name = aName;

            SetupTreeViews();
            rootLabel = AddLabel(RootParentId, "Root", true, true, true);
        }

        public TreeView TheLabelAssignTreeView => theLabelAssignTreeView;
        public TreeView TheLabelFilterTreeView => theLabelFilterTreeView;

        public string Name { get { return name; } }

        /// <summary>
        /// In the assign tree users may check nodes and edit their text. The filter tree allows
        /// checking only, and its handler turns checks into label selection.
        /// </summary>
        private void SetupTreeViews()
        {
            theLabelAssignTreeView = new ExTreeView()
            {
                Dock = DockStyle.Fill,
                CheckBoxes = true,
                LabelEdit = true,
            };

            theLabelAssignTreeView.AfterCheck += TheLabelAssignTreeView_AfterCheck;
            theLabelAssignTreeView.BeforeCheck += TheLabelAssignTreeView_BeforeCheck;
            theLabelAssignTreeView.BeforeLabelEdit += TheLabelAssignTreeView_BeforeLabelEdit;
            theLabelAssignTreeView.AfterLabelEdit += TheLabelAssignTreeView_AfterLabelEdit;

            theLabelFilterTreeView = new ExTreeView()
            {
                Dock = DockStyle.Fill,
                CheckBoxes = true,
                LabelEdit = false,
            };

            theLabelFilterTreeView.AfterCheck += TheLabelFilterTreeView_AfterCheck;
        }

        /// <summary>
        /// Collects the top-level labels, those whose ParentId is RootParentId, in ascending id
        /// order.
        /// </summary>
        private List<DataLabel> GetRootLabels()
        {
            List<DataLabel> rootLabels = new List<DataLabel>();
            foreach (DataLabel dataLable in theIdDataLabel.Values)
            {
                if (dataLable.ParentId == RootParentId) rootLabels.Add(dataLable);
            }
            return rootLabels;
        }

        /// <summary>
        /// Empties all object collections, then asks the UI thread of the assign tree to drop every
        /// label not marked SaveToFile.
        /// </summary>
        public void ClearObjects()
        {
            theHashObjects.Clear();
            lock (objectsLock)
            {
                theObjects.Clear();
                theFilteredObjects.Clear();
            }
            Async.UI(()=>
            {
                ClearNonSavedLabels();
            }, theLabelAssignTreeView);
        }
        /// <summary>
        /// Labels are collected first and removed in a second loop, because RemoveLabel deletes
        /// from theIdDataLabel, which cannot change while it is being enumerated.
        /// </summary>
        private void ClearNonSavedLabels()
        {
            List<DataLabel> labelsToDelete = new List<DataLabel>();
            foreach (DataLabel dataLabel in theIdDataLabel.Values)
            {
                if (!dataLabel.SaveToFile)
                {
                    labelsToDelete.Add(dataLabel);
                }
            }
            foreach (DataLabel dataLabel in labelsToDelete)
            {
                RemoveLabel(dataLabel);
            }
        }

        /// <summary>
        /// Resets the trees, labels, objects and loaded per-hash entries. idCounter is left as it
        /// is; LoadLabelStructure sets it right after calling this.
        /// </summary>
        private void Clear()
        {
            theLabelAssignTreeView.Nodes.Clear();
            theLabelFilterTreeView.Nodes.Clear();
            theIdDataLabel.Clear();
            ClearObjects();
            theHashObjectsXml.Clear();
        }

        public void Close()
        {
            Clear();
        }

        public override string ToString()
        {
            string text = "";
            text += name;
            return text;
        }

        private IDataLabelObject currentObject;
        public IDataLabelObject CurrentObject { get { return currentObject; } }

        /// <summary>
        /// Starts at -1 before any object is chosen.
        /// </summary>
        private int currentObjectIdx = -1;
        public int CurrentObjectIdx
        {
            get
            {
                return currentObjectIdx;
            }
            // An in-range value moves the index and picks the object. Any other value clears the
            // current object but leaves the index as it was. For example, with 3 filtered objects,
            // setting 5 gives a null object and the index keeps its old value. The assign tree is
            // refreshed and an event is raised when the object changes, or whenever it is null.
            set
            {
                // The previous object is kept so the change test after the lock can compare by
                // reference.
                IDataLabelObject temp = currentObject;
                lock (objectsLock)
                {
                    if (value >= 0 && value < theFilteredObjects.Count)
                    {
                        currentObjectIdx = value;
                        currentObject = theFilteredObjects[currentObjectIdx];
                    }
                    else
                    {
                        currentObject = null;
                    }
                }
                if (!ReferenceEquals(temp, currentObject) || currentObject == null)
                {
                    Async.UI(() =>
                     {
                         ShowObjectLabels(currentObject);
                     }, theLabelAssignTreeView);
                    InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerCurrentObjectChanged));
                }
            }
        }

        public int ObjectCount { get => theObjects?.Count ?? 0; }
        public int ObjectCountFiltered { get => theFilteredObjects?.Count ?? 0; }

        /// <summary>
        /// For each object, first applies the labels saved for its hash, then accepts it only if
        /// its hash is new. An accepted object that still has no labels gets the default label.
        /// Every label the object carries that exists in theIdDataLabel then records the object.
        /// The closing event leads to UpDateFilter.
        /// </summary>
        public void SetObjects(IEnumerable<IDataLabelObject> anObjects)
        {
            InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerObjectsSetStarted));
            foreach (IDataLabelObject dataLabelObject in anObjects)
            {
                string hash = dataLabelObject.GetDataHash();
                AssignSavedLabels(hash, dataLabelObject);
                if (theHashObjects.ContainsKey(hash))
                {
                    RapidMessenger.Warning("SetObjects: already in list: " + dataLabelObject?.ToString());
                }
                else
                {
                    theHashObjects.Add(hash, dataLabelObject);
                    lock (objectsLock) theObjects.Add(dataLabelObject);

                    // Adds the default label only on the object side; the loop below then records
                    // the object with that label as well.
                    if (dataLabelObject.DataLabelList.DataLabels.Count == 0 && defaultUnassignedLabel != null)
                        dataLabelObject.DataLabelList.AddLabel(defaultUnassignedLabel);
                }
                // Runs for every object, including ones whose hash was already present.
                foreach (var item in dataLabelObject.DataLabelList.DataLabels)
                {
                    if (theIdDataLabel.ContainsKey(item.Key))
                    {
                        item.Value.AddObject(dataLabelObject);
                    }
                }
            }
            // Label counts and filter check states are refreshed on the filter tree's UI thread
            // once all objects are in.
            Async.UI(() =>
            {
                FilterLabelsUpdateContAndChecked();
            }, theLabelFilterTreeView);
            InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerObjectsSetFinished));
        }
        /// <summary>
        /// Asks every label to recount its objects and to update its check state.
        /// </summary>
        private void FilterLabelsUpdateContAndChecked()
        {
            foreach (DataLabel filterNode in theIdDataLabel.Values)
            {
                filterNode.UpdateCountsAndChecked();
            }
        }

        /// <summary>
        /// Does nothing when no entry was loaded for this hash. Saved ids with no matching label
        /// are reported as warnings and skipped.
        /// </summary>
        private void AssignSavedLabels(string hash, IDataLabelObject aDataLabelObject)
        {
            if (theHashObjectsXml.ContainsKey(hash))
            {
                DataLabelObjectXml dataLabelObjectXml = theHashObjectsXml[hash];
                foreach (int labelId in dataLabelObjectXml.LabelIds)
                {
                    if (theIdDataLabel.ContainsKey(labelId))
                        aDataLabelObject.DataLabelList.AddLabel(theIdDataLabel[labelId]);
                    else
                    {
                        RapidMessenger.Warning("SetObjects: label id: " + labelId + " not in list for " + aDataLabelObject);
                    }
                }
            }
        }

        /// <summary>
        /// Adds every top-level label to every object's label list. The labels themselves do not
        /// record the objects here.
        /// </summary>
        private void AssignAllObjectsToRootLabels()
        {
            List<DataLabel> rootLabels = GetRootLabels();
            foreach (IDataLabelObject dataLablObject in theObjects)
            {
                foreach (DataLabel rootLabel in rootLabels)
                    dataLablObject.DataLabelList.AddLabel(rootLabel);
            }
        }

        /// <summary>
        /// Unchecks every assign node, then checks the nodes of the object's labels. A null object
        /// leaves the whole tree unchecked. These checks are made by code, so they arrive with
        /// TreeViewAction.Unknown, which the AfterCheck handler ignores.
        /// </summary>
        private void ShowObjectLabels(IDataLabelObject aDataLabelObject)
        {
            SetCheckAllNodes(theLabelAssignTreeView, false);
            if (aDataLabelObject != null)
            {
                foreach (DataLabel dataLabel in aDataLabelObject.DataLabelList.DataLabels.Values)
                    dataLabel.TheAssignNode.Checked = true;
            }
        }

        public void ObjectFirst()
        {
            CurrentObjectIdx = 0;
        }

        /// <summary>
        /// Does nothing at the first object.
        /// </summary>
        public void ObjectPrevious()

        {
            if (currentObjectIdx > 0)
                CurrentObjectIdx = currentObjectIdx - 1;
        }

        /// <summary>
        /// Does nothing at the last filtered object.
        /// </summary>
        public void ObjectNext()
        {
            if (currentObjectIdx < theFilteredObjects.Count - 1)
                CurrentObjectIdx = currentObjectIdx + 1;
        }

        /// <summary>
        /// With an empty filtered list this sets -1, which the setter treats as out of range and so
        /// clears the current object.
        /// </summary>
        public void ObjectLast()
        {
            CurrentObjectIdx = theFilteredObjects.Count - 1;
        }

        /// <summary>
        /// Walks the whole tree depth first and sets the same check state on every node.
        /// </summary>
        private void SetCheckAllNodes(TreeView aTreeView, bool aChecked)
        {
            foreach (TreeNode aNode in aTreeView.Nodes)
            {
                aNode.Checked = aChecked;
                SetCheckAllChildren(aNode, aChecked);
            }
        }

        private void SetCheckAllChildren(TreeNode aTreeNode, bool aChecked)
        {
            foreach (TreeNode aNode in aTreeNode.Nodes)
            {
                aNode.Checked = aChecked;
                SetCheckAllChildren(aNode, aChecked);
            }
        }

        /// <summary>
        /// Writes both the entries read from file and the live objects, together with idCounter, so
        /// a later load carries on numbering from the same point.
        /// </summary>
        public void SaveLabelStructure(string aFilePath)
        {
            DataLabelXmlStructure dataLabelSturcture = new DataLabelXmlStructure(theHashObjectsXml, theHashObjects, theIdDataLabel, idCounter);
            RapidSerializer.SaveToXml(aFilePath, dataLabelSturcture);
            RapidMessenger.Debug("Saved DataLabelManager to: " + aFilePath + " " + dataLabelSturcture + " : " + this);
        }

        /// <summary>
        /// The XML object entries are stored by hash, and the first entry wins when a hash repeats.
        /// Labels are rebuilt from each root downward, so a parent is always in theIdDataLabel
        /// before AddLabel looks it up for a child. Objects pick up their saved labels only in a
        /// later SetObjects call.
        /// </summary>
        public void LoadLabelStructure(string aFilePath)
        {
            Clear();
            DataLabelXmlStructure dataLabelSturcture = (DataLabelXmlStructure)RapidSerializer.LoadFromXml(aFilePath, typeof(DataLabelXmlStructure));
            idCounter = dataLabelSturcture.IdCounter;

            List<DataLabelXml> rootLabels = dataLabelSturcture.GetRootLabels();
            SortedList<string, DataLabelObjectXml> dataLabelObjects = dataLabelSturcture.GetHashObjects();
            foreach (DataLabelObjectXml dataLabelObjectXml in dataLabelObjects.Values)
                if (!theHashObjectsXml.ContainsKey(dataLabelObjectXml.HashCode))
                    theHashObjectsXml.Add(dataLabelObjectXml.HashCode, dataLabelObjectXml);
            foreach (DataLabelXml rootLabel in rootLabels)
                RecursivelyAddChildren(rootLabel, dataLabelSturcture);
            RapidMessenger.Debug("Loaded DataLabelManager from: " + aFilePath + " " + dataLabelSturcture);
        }

        /// <summary>
        /// Children holds indexes into GetDataLabelsIdxList, not label ids. Adding the parent
        /// before recursing is what lets AddLabel find it.
        /// </summary>
        private void RecursivelyAddChildren(DataLabelXml aLabel, DataLabelXmlStructure aDataLabelXmlStructure)
        {
            AddLabel(new DataLabel(aLabel));
            foreach (int childIdx in aLabel.Children)
            {
                RecursivelyAddChildren(aDataLabelXmlStructure.GetDataLabelsIdxList()[childIdx], aDataLabelXmlStructure);
            }
        }

        /// <summary>
        /// Only user clicks are handled here. Checks made by code arrive with
        /// TreeViewAction.Unknown, which is why SetCheckAllNodesFilter sets IsSelected itself.
        /// </summary>
        private void TheLabelFilterTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Action != TreeViewAction.Unknown)
            {
                TreeNode checkedNode = e.Node;
                DataLabel clickedNode = theIdDataLabel[(int)checkedNode.Tag];
                clickedNode.IsSelected = checkedNode.Checked;
                InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerLabelIsSelectedChanged));
            }
        }

        /// <summary>
        /// Runs through Async.Do from the event handler. Each object recomputes Selected from its
        /// labels, and the selected ones form the new filtered list. The index is then clamped into
        /// the new range and passed back through the setter so the current object and assign tree
        /// follow the new list. For example, index 4 with 3 objects left becomes 2.
        /// </summary>
        private void UpDateFilter()
        {
            lock (objectsLock)
            {
                theFilteredObjects.Clear();
                foreach (IDataLabelObject dataLabelObject in theObjects)
                {
                    dataLabelObject.UpdateSelected();
                    if (dataLabelObject.Selected) theFilteredObjects.Add(dataLabelObject);
                }
            }
            CurrentObjectIdx = currentObjectIdx.Clamp(0, ObjectCountFiltered - 1);
            InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerFilteredObjectsChanged));
        }

        /// <summary>
        /// Cancels user checks on labels whose check state may not be edited, before the checkbox
        /// changes.
        /// </summary>
        private void TheLabelAssignTreeView_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Action != TreeViewAction.Unknown)
            {
                TreeNode checkedNode = e.Node;
                DataLabel clickedNode = theIdDataLabel[(int)checkedNode.Tag];
                if (!clickedNode.IsAssignCheckedEditable)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Blocks text editing for labels that are not text-editable, such as Root.
        /// </summary>
        private void TheLabelAssignTreeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (!theIdDataLabel[(int)e.Node.Tag].IsAssignTextEditable)
                e.CancelEdit = true;
        }

        /// <summary>
        /// Label is null when the edit was left without a new text.
        /// </summary>
        private void TheLabelAssignTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Label == null)
                return;
            // The node's Tag holds the label id, so the rename goes to that label and its counts
            // and check state are refreshed.
            DataLabel editedLabel = theIdDataLabel[(int)e.Node.Tag];
            editedLabel.Name = e.Label;
            editedLabel.UpdateCountsAndChecked();
            InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.LabelEditedFinished) { TheDataLabel = editedLabel });
        }

        /// <summary>
        /// Applies a user's check or uncheck in the assign tree to the current object. With no
        /// current object the data is left alone. The closing event leads to a new filter pass.
        /// </summary>
        private void TheLabelAssignTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (currentObject != null)
            {
                if (e.Action != TreeViewAction.Unknown)
                {
                    TreeNode checkedNode = e.Node;
                    DataLabel clickedNode = theIdDataLabel[(int)checkedNode.Tag];
                    if (clickedNode.IsAssignCheckedEditable)
                    {
                        if (clickedNode.TheAssignNode.Checked)
                            ObjectAddLabel(currentObject, clickedNode, false);
                        else
                            ObjectRemoveLabel(currentObject, clickedNode, false);
                        currentObject.UpdateSelected();
                        FilterLabelsUpdateContAndChecked();
                        InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerAssigneLabelChanged));
                    }
                }
            }
        }

        /// <summary>
        /// Links object and label both ways. Adding an Or-type label other than the default removes
        /// the default label. For example, {Unassigned} plus Or label Cat becomes {Cat}, and the
        /// default's node is unchecked because setCheck is true. This cannot bounce back and forth,
        /// because the default label itself never triggers the removal.
        /// </summary>
        private void ObjectAddLabel(IDataLabelObject aObject, DataLabel aLabel, bool setCheck)
        {
            aObject.DataLabelList.AddLabel(aLabel);
            aLabel.AddObject(aObject);
            if (setCheck) aLabel.TheAssignNode.Checked = true;

            if (defaultUnassignedLabel != null) //remove default Unassigned-Labels
            {
                if (aLabel.TheType == DataLabel.Types.Or && !ReferenceEquals(aLabel, defaultUnassignedLabel))
                {
                    if (aObject.DataLabelList.DataLabels.ContainsKey(defaultUnassignedLabel.Id))
                        ObjectRemoveLabel(aObject, defaultUnassignedLabel, true);
                }
            }
        }

        /// <summary>
        /// Unlinks both ways. When this leaves the object with no Or labels, the default label is
        /// added back and its node checked. The ReferenceEquals test stops removing the default
        /// label itself from re-adding it.
        /// </summary>
        private void ObjectRemoveLabel(IDataLabelObject aObject, DataLabel aLabel, bool setCheck)
        {
            aObject.DataLabelList.RemoveLabel(aLabel);
            aLabel.RemoveObject(aObject);
            if (setCheck) aLabel.TheAssignNode.Checked = false;
            if (defaultUnassignedLabel != null) //add default Unassigned-Labels
            {
                if (!ReferenceEquals(aLabel, defaultUnassignedLabel))
                {
                    if (((DataLabelList)aObject.DataLabelList).CountOrLabels == 0)
                        ObjectAddLabel(aObject, defaultUnassignedLabel, true);
                }
            }
        }

        /// <summary>
        /// Builds the filter tree's context menu for one label. Each item sets the check state and
        /// IsSelected on the whole tree or on that label's descendants only, then raises the event
        /// that reruns the filter.
        /// </summary>
        internal ContextMenuStrip GetNodeFilterContextMenu(DataLabel aDataLabel)
        {
            ContextMenuStrip theMenu = new ContextMenuStrip();
            theMenu.Items.Add("Select All", null, (sender, e) =>
            {
                SetCheckAllNodesFilter(true);
                InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerLabelIsSelectedChanged));
            });
            theMenu.Items.Add("Deselect All", null, (sender, e) =>
            {
                SetCheckAllNodesFilter(false);
                InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerLabelIsSelectedChanged));
            });
            theMenu.Items.Add("Select All Children", null, (sender, e) =>
            {
                SetCheckAllChildrenFilter(aDataLabel.TheFilterNode, true);
                InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerLabelIsSelectedChanged));
            });
            theMenu.Items.Add("Deselect All Children", null, (sender, e) =>
            {
                SetCheckAllChildrenFilter(aDataLabel.TheFilterNode, false);
                InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerLabelIsSelectedChanged));
            });
            return theMenu;
        }

        /// <summary>
        /// Sets IsSelected alongside Checked because the AfterCheck handler ignores checks made by
        /// code.
        /// </summary>
        private void SetCheckAllNodesFilter(bool aChecked)
        {
            foreach (TreeNode aNode in theLabelFilterTreeView.Nodes)
            {
                aNode.Checked = aChecked;
                theIdDataLabel[(int)aNode.Tag].IsSelected = aChecked;
                SetCheckAllChildrenFilter(aNode, aChecked);
            }
        }

        private void SetCheckAllChildrenFilter(TreeNode aTreeNode, bool aChecked)
        {
            foreach (TreeNode aNode in aTreeNode.Nodes)
            {
                aNode.Checked = aChecked;
                theIdDataLabel[(int)aNode.Tag].IsSelected = aChecked;
                SetCheckAllChildrenFilter(aNode, aChecked);
            }
        }

        /// <summary>
        /// Builds the assign tree's context menu for one label. Add Child starts text editing on
        /// the new node at once.
        /// </summary>
        internal ContextMenuStrip GetNodeAssignContextMenu(DataLabel aDataLabel)
        {
            ContextMenuStrip theMenu = new ContextMenuStrip();
            theMenu.Items.Add("Add Child", null, (sender, e) =>
            {
                DataLabel label = AddChildLabel(aDataLabel);
                label.TheAssignNode.BeginEdit();
            });
            theMenu.Items.Add("Add Sibling", null, (sender, e) => AddSiblingLabel(aDataLabel));
            theMenu.Items.Add("Insert Parent", null, (sender, e) => InsertParentLabel(aDataLabel));
            theMenu.Items.Add("Remove Label", null, (sender, e) => RemoveLabel(aDataLabel));
            theMenu.Items.Add(new ToolStripSeparator());
            return theMenu;
        }

        /// <summary>
        /// A sibling of a top-level label gets RootParentId and so is top-level too.
        /// </summary>
        private DataLabel AddSiblingLabel(DataLabel aDataLabel)
        {
            return AddLabel(aDataLabel.ParentId, DefaultLabelName, true);
        }

        private DataLabel AddChildLabel(DataLabel aDataLabel)
        {
            return AddLabel(aDataLabel.Id, DefaultLabelName, true);
        }

        /// <summary>
        /// Children of the removed label move up one level, under its parent or to the top level,
        /// and their ParentId is updated to match. The label leaves theIdDataLabel before its
        /// objects are unlinked, and each of those objects may get the default label back.
        /// </summary>
        private void RemoveLabel(DataLabel aDataLabel)
        {
            // For a non-root parent, the parent must still be in theIdDataLabel or the indexer
            // throws.
            int parentId = aDataLabel.ParentId;
            DataLabel dataLabelParent = null;
            if (parentId != RootParentId)
                dataLabelParent = theIdDataLabel[aDataLabel.ParentId];

            TreeNodeCollection childTreeNodeCollevtion = aDataLabel.TheAssignNode.Nodes;
            if (parentId == RootParentId)
            {
                theLabelAssignTreeView.Nodes.Remove(aDataLabel.TheAssignNode);
                theLabelFilterTreeView.Nodes.Remove(aDataLabel.TheFilterNode);

                foreach (TreeNode childNode in childTreeNodeCollevtion)
                {
                    DataLabel childLabel = theIdDataLabel[(int)childNode.Tag];
                    theLabelAssignTreeView.Nodes.Add(childNode);
                    theLabelFilterTreeView.Nodes.Add(childLabel.TheFilterNode);
                    childLabel.ParentId = RootParentId;
                }
            }
            else
            {
                dataLabelParent.TheAssignNode.Nodes.Remove(aDataLabel.TheAssignNode);
                dataLabelParent.TheFilterNode.Nodes.Remove(aDataLabel.TheFilterNode);

                foreach (TreeNode childNode in childTreeNodeCollevtion)
                {
                    DataLabel childLabel = theIdDataLabel[(int)childNode.Tag];
                    dataLabelParent.TheAssignNode.Nodes.Add(childNode);
                    dataLabelParent.TheFilterNode.Nodes.Add(childLabel.TheFilterNode);
                    childLabel.ParentId = dataLabelParent.Id;
                }
            }

            theIdDataLabel.Remove(aDataLabel.Id);
            InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.LabelRemovedFinished));
            // The object list is copied because ObjectRemoveLabel calls RemoveObject, which
            // changes the label's own list during the loop.
            List<IDataLabelObject> temp = new List<IDataLabelObject>(aDataLabel.TheObjects);
            foreach (IDataLabelObject dataLabelObject in temp)
            {
                ObjectRemoveLabel(dataLabelObject, aDataLabel, false);
            }
            InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerAssigneLabelChanged));
            labelTreeDirty = true;
        }

        /// <summary>
        /// Puts a new label in place of the given one and makes the given one its only child. For
        /// example, A (id 2) under P (id 0) gets a new parent N (id 5) with parent 0, so the tree
        /// reads P, N, A. The new node is appended to the end of P's nodes, so it can land in a
        /// different position than A had. AddLabel is not used because the nodes must be swapped
        /// rather than simply added.
        /// </summary>
        private DataLabel InsertParentLabel(DataLabel aDataLabel)
        {
            int parenId = aDataLabel.ParentId;
            DataLabel newParent = GetNewLabel(parenId, DefaultLabelName, true, true, true);
            int newId = newParent.Id;
            theIdDataLabel.Add(newId, newParent);
            newParent.TheAssignNode.ContextMenuStrip = GetNodeAssignContextMenu(newParent);
            newParent.TheFilterNode.ContextMenuStrip = GetNodeFilterContextMenu(newParent);
            aDataLabel.ParentId = newId;

            if (parenId == RootParentId)
            {
                theLabelAssignTreeView.Nodes.Remove(aDataLabel.TheAssignNode);
                theLabelAssignTreeView.Nodes.Add(newParent.TheAssignNode);
                theLabelFilterTreeView.Nodes.Remove(aDataLabel.TheFilterNode);
                theLabelFilterTreeView.Nodes.Add(newParent.TheFilterNode);
            }
            else
            {
                theIdDataLabel[parenId].TheAssignNode.Nodes.Remove(aDataLabel.TheAssignNode);
                theIdDataLabel[parenId].TheAssignNode.Nodes.Add(newParent.TheAssignNode);
                theIdDataLabel[parenId].TheFilterNode.Nodes.Remove(aDataLabel.TheFilterNode);
                theIdDataLabel[parenId].TheFilterNode.Nodes.Add(newParent.TheFilterNode);
            }
            newParent.TheAssignNode.Nodes.Add(aDataLabel.TheAssignNode);
            newParent.TheAssignNode.Expand();

            newParent.TheFilterNode.Nodes.Add(aDataLabel.TheFilterNode);
            newParent.TheFilterNode.Expand();
            labelTreeDirty = true;
            return newParent;
        }

        /// <summary>
        /// Draws a fresh id from idCounter, then attaches the label.
        /// </summary>
        private DataLabel AddLabel(int aParentId, string aName, bool isAssignTextEditable = true, bool anIsAssignCheckedEditable = true, bool aSaveToFile = true)
        {
            DataLabel newLabel = GetNewLabel(aParentId, aName, isAssignTextEditable, anIsAssignCheckedEditable, aSaveToFile);
            return AddLabel(newLabel);
        }

        /// <summary>
        /// A non-root parent must already be in theIdDataLabel, and a duplicate id makes
        /// SortedList.Add throw. Both parent nodes are expanded so the new child is visible, and
        /// every label gets its own pair of context menus.
        /// </summary>
        private DataLabel AddLabel(DataLabel aDataLabel)
        {
            int parentId = aDataLabel.ParentId;
            int id = aDataLabel.Id;
            if (parentId != RootParentId)
            {
                DataLabel parent = theIdDataLabel[parentId];
                parent.TheAssignNode.Nodes.Add(aDataLabel.TheAssignNode);
                parent.TheAssignNode.Expand();
                parent.TheFilterNode.Nodes.Add(aDataLabel.TheFilterNode);
                parent.TheFilterNode.Expand();
            }
            theIdDataLabel.Add(id, aDataLabel);
            aDataLabel.TheAssignNode.ContextMenuStrip = GetNodeAssignContextMenu(aDataLabel);
            aDataLabel.TheFilterNode.ContextMenuStrip = GetNodeFilterContextMenu(aDataLabel);
            if (parentId == RootParentId)
            {
                theLabelAssignTreeView.Nodes.Add(aDataLabel.TheAssignNode);
                theLabelFilterTreeView.Nodes.Add(aDataLabel.TheFilterNode);
            }
            labelTreeDirty = true;

            return aDataLabel;
        }

        /// <summary>
        /// Reuses a top-level label with this name or creates one whose text can't be edited.
        /// Either way it is marked not editable and becomes the default label. From then on,
        /// SetObjects gives it to objects without labels, and CorrectUnassignedLabel fixes objects
        /// that are already present.
        /// </summary>
        public void AddDefaultLabelIfDoesntExit(string aName = "Unassigned")
        {
            DataLabel tempLabel = FindDataLabel(aName, RootParentId);
            if (tempLabel == null)
            {
                RapidMessenger.Debug("Creating default unassigned Label: " + aName);
                Async.UI(() =>
                {
                    tempLabel = AddLabel(RootParentId, aName, false);
                }, theLabelAssignTreeView);
                RapidMessenger.Debug("Created default unassigned Label: " + tempLabel);
            }
            tempLabel.IsAssignEditable = false;
            RapidMessenger.Debug("Default unassigned Label: " + tempLabel);
            defaultUnassignedLabel = tempLabel;
        }

        /// <summary>
        /// Returns the id of an existing label with the same name under the same parent, or creates
        /// one. Either way, the label's text is marked not editable.
        /// </summary>
        public int AddLabelIfDoesntExit(string aName, int aParentId = RootParentId, bool isAssignTextEditable = true, bool anIsAssignCheckedEditable = true, bool aSaveToFile = true)
        {
            // FindDataLabel matches name and parent exactly and returns the first match in
            // ascending id order.
            DataLabel tempLabel = FindDataLabel(aName, aParentId);
            // A local copy is what the UI lambda below captures.
            int parentId = aParentId;
            if (tempLabel == null)
            {
                RapidMessenger.Debug("Creating Label: " + aName);
                Async.UI(() =>
                {
                    tempLabel = AddLabel(parentId, aName, isAssignTextEditable, anIsAssignCheckedEditable, aSaveToFile);
                }, theLabelAssignTreeView);
                RapidMessenger.Debug("Created Label: " + tempLabel);
            }
            tempLabel.IsAssignEditable = false;
            return tempLabel.Id;
        }

        /// <summary>
        /// Links each object to the label on the assign tree's UI thread, then has the object
        /// recompute Selected. After the loop the default label is corrected on all objects. Counts
        /// and the current object's checkboxes are then refreshed, and the closing event triggers a
        /// new filter pass.
        /// </summary>
        public void AddObjectsToLabel(int aLabelId, List<IDataLabelObject> anObjects)
        {
            DataLabel aLabel = theIdDataLabel[aLabelId];
            foreach (IDataLabelObject aDataLabelObject in anObjects)
            {
                Async.UI(() =>
                 {
                     ObjectAddLabel(aDataLabelObject, aLabel, false);
                 }, theLabelAssignTreeView);
                aDataLabelObject.UpdateSelected();
            }
            CorrectUnassignedLabel();

            Async.UI(() =>
            {
                aLabel.UpdateCountsAndChecked();
                ShowObjectLabels(currentObject);
            }, theLabelAssignTreeView, true);
            InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerAssigneLabelChanged));
        }

        /// <summary>
        /// Walks every accepted object. The default label is dropped where the object has more than
        /// one Or label, and added where it has none. Each object must be a DataLabelObjectBase or
        /// the cast throws. Checkboxes are not touched here; AddObjectsToLabel refreshes the
        /// current object's afterwards.
        /// </summary>
        private void CorrectUnassignedLabel()
        {
            if (defaultUnassignedLabel != null)
            {
                foreach (DataLabelObjectBase dataLabelObject in theHashObjects.Values)
                {
                    if (dataLabelObject.DataLabelList.CountOrLabels > 1)
                    {
                        if (dataLabelObject.DataLabelList.DataLabels.ContainsKey(defaultUnassignedLabel.Id))
                        {
                            dataLabelObject.DataLabelList.RemoveLabel(defaultUnassignedLabel);
                            defaultUnassignedLabel.RemoveObject(dataLabelObject);
                        }
                    }
                    if (dataLabelObject.DataLabelList.CountOrLabels == 0)
                    {
                        dataLabelObject.DataLabelList.AddLabel(defaultUnassignedLabel);
                        defaultUnassignedLabel.AddObject(dataLabelObject);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the lowest-id label with this exact name and parent, or null when none matches.
        /// </summary>
        private DataLabel FindDataLabel(string aName, int aParentId)
        {
            DataLabel foundLabel = null;
            foreach (DataLabel dataLable in theIdDataLabel.Values)
            {
                if (dataLable.ParentId == aParentId && dataLable.Name == aName)
                {
                    foundLabel = dataLable;
                    break;
                }
            }
            return foundLabel;
        }

        /// <summary>
        /// Uses the current counter as the id, then increments it. With idCounter 3, the label gets
        /// id 3 and the counter becomes 4.
        /// </summary>
        private DataLabel GetNewLabel(int aParentId, string aName, bool isAssignTextEditable = true, bool anIsAssignCheckedEditable = true, bool aSaveToFile = true)
        {
            DataLabel newLabel = new DataLabel(idCounter, aName, aParentId, isAssignTextEditable, anIsAssignCheckedEditable, aSaveToFile);
            ++idCounter;
            return newLabel;
        }

        /// <summary>
        /// Logs every event. Finishing SetObjects, changing filter selection and changing an
        /// assignment each start UpDateFilter through Async.Do. The remaining types only reach the
        /// log.
        /// </summary>
        private void DataLabelManager_DataManagerEvents(object sender, DataLabelManagerEventArgs args)
        {
            RapidMessenger.Event("DataLabelManagerEvent: " + args);
            switch (args.TheEventType)
            {
                case DataLabelManagerEventArgs.EventTypes.Unknown:
                    break;
                case DataLabelManagerEventArgs.EventTypes.ManagerCurrentObjectChanged:
                    break;
                case DataLabelManagerEventArgs.EventTypes.ManagerObjectsSetStarted:
                    break;
                case DataLabelManagerEventArgs.EventTypes.ManagerObjectsSetFinished:
                case DataLabelManagerEventArgs.EventTypes.ManagerLabelIsSelectedChanged:
                case DataLabelManagerEventArgs.EventTypes.ManagerAssigneLabelChanged:
                    Async.Do(() =>
                    {
                        UpDateFilter();
                    });
                    break;

                case DataLabelManagerEventArgs.EventTypes.LabelEditedFinished:
                    break;

                case DataLabelManagerEventArgs.EventTypes.LabelRemovedFinished:
                    break;
            }
        }

        public delegate void DataLabelManagerEventHandler(object sender, DataLabelManagerEventArgs args);
        /// <summary>
        /// Backing delegate for the event, with changes to it guarded by eventLock.
        /// </summary>
        private DataLabelManagerEventHandler dataLabelManagerEvents;
        private readonly object eventLock = new object();

        /// <summary>
        /// Allows you to register for DataLabelManager events
        /// </summary>
        public event DataLabelManagerEventHandler DataLabelManagerEvents
        {
            // Removing before adding means a handler added twice is still called only once per
            // event.
            add
            {
                lock (eventLock)
                {
                    dataLabelManagerEvents -= value; //to remove double register
                    dataLabelManagerEvents += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    dataLabelManagerEvents -= value;
                }
            }
        }

        /// <summary>
        /// Calls handlers on the caller's thread. The manager's own handler was added first in the
        /// constructor, so it runs before handlers added later.
        /// </summary>
        public void InvokeDataLabelManagerEvent(DataLabelManagerEventArgs args)
        {
            dataLabelManagerEvents?.Invoke(this, args);
        }


        /// <summary>
        /// Resumes drawing of both trees. Each call should follow a matching BeginUpdate.
        /// </summary>
        public void EndUpdate()
        {
            Async.UI(() =>
            {
                theLabelFilterTreeView.EndUpdate();
            }, theLabelFilterTreeView);
            Async.UI(() =>
            {
                theLabelAssignTreeView.EndUpdate();
            }, theLabelAssignTreeView);
        }

        /// <summary>
        /// Suspends drawing of both trees on their UI threads so that large label changes can be
        /// made without a redraw each time.
        /// </summary>
        public void BeginUpdate()
        {
            Async.UI(() =>
            {
                theLabelFilterTreeView.BeginUpdate();
            }, theLabelFilterTreeView);
            Async.UI(() =>
            {
                theLabelAssignTreeView.BeginUpdate();
            }, theLabelAssignTreeView);
        }
    }
}
