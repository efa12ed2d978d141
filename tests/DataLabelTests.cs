/*
 * Drives a DataLabelManager through its assign and filter tree views on a real shown form, and
 * checks label assignment, per-label counts, filtering, child labels, renaming, and saving and
 * loading the label structure. Filtering finishes asynchronously, so the handler added in Show
 * counts ManagerFilteredObjectsChanged events in filterRuns, and the helpers pump the message loop
 * until that count moves. Record links to labels through a hash built from its name alone. The
 * shared "WinForms" collection keeps these tests from running in parallel with the other form
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvlaLin.DataLabel;
using EvlaLin.IO;
using Xunit;

[Collection("WinForms")]
public class DataLabelTests
{
    /// <summary>
    /// GetDataHash returns only the name, so two Record instances with the same name stand for the
    /// same object across managers, which the load test relies on.
    /// </summary>
    class Record : DataLabelObjectBase
    {
        readonly string name;
        public Record(string aName) { name = aName; }
        public override string GetDataHash() => name;
        public string[] Labels => DataLabelList.DataLabels.Values.Select(l => l.Name).ToArray();
    }

    /// <summary>
    /// Finished filter runs; written with Interlocked and read with Volatile.Read, so each wait
    /// loop sees every increment.
    /// </summary>
    int filterRuns;

    // Both trees on a shown form, so ticks come from the keyboard as a user's would.
    DataLabelManager Show(Form aForm)
    {
        var manager = new DataLabelManager("test");
        manager.DataLabelManagerEvents += (s, e) => { if (e.TheEventType == DataLabelManagerEventArgs.EventTypes.ManagerFilteredObjectsChanged) Interlocked.Increment(ref filterRuns); };
        aForm.Controls.Add(manager.TheLabelAssignTreeView);
        aForm.Controls.Add(manager.TheLabelFilterTreeView);
        aForm.Show();
        return manager;
    }

    // The manager filters on a worker that invokes onto this thread: pump until that run is done.
    void RunAndWaitForFilter(Action anAction)
    {
        // The count is taken before the action so a run the action starts is noticed. After 5
        // seconds the loop gives up, and the asserts that follow judge whatever state was reached.
        int runs = filterRuns;
        anAction();
        var watch = Stopwatch.StartNew();
        while (Volatile.Read(ref filterRuns) == runs && watch.ElapsedMilliseconds < 5000) Application.DoEvents();
    }

    static void UserTick(TreeView aTree, string aName)
    {
        // Only top-level nodes are searched, by prefix, because filter-tree nodes carry a count
        // suffix such as "Fruit (2)". First throws if no node matches.
        aTree.SelectedNode = aTree.Nodes.Cast<TreeNode>().First(n => n.Text.StartsWith(aName));
        // The protected OnKeyDown is raised by reflection with Space, as a key press on the
        // selected node would be.
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(aTree, new object[] { new KeyEventArgs(Keys.Space) });
    }

    [Fact]
    public void LabelsCountAndFilterTheRecords()
    {
        using (var form = new Form())
        {
            var records = new[] { new Record("a"), new Record("b"), new Record("c") };
            var manager = Show(form);
            manager.AddDefaultLabelIfDoesntExit();
            // The returned int is the label id that AddObjectsToLabel takes.
            int fruit = manager.AddLabelIfDoesntExit("Fruit");
            RunAndWaitForFilter(() => manager.SetObjects(records));
            RunAndWaitForFilter(() => manager.AddObjectsToLabel(fruit, new List<IDataLabelObject> { records[0], records[1] }));
            // Getting Fruit takes the records off the default label, and the untouched third
            // record stays on "Unassigned".
            Assert.Equal(new[] { "Fruit" }, records[0].Labels);
            Assert.Equal(new[] { "Unassigned" }, records[2].Labels);
            Assert.Contains(manager.TheLabelFilterTreeView.Nodes.Cast<TreeNode>(), n => n.Text == "Fruit (2)");

            RunAndWaitForFilter(() => UserTick(manager.TheLabelFilterTreeView, "Unassigned"));
            // The filtered count falls from 3 to 2, the one Unassigned record, so this tick turns
            // that label's filter off.
            Assert.Equal(2, manager.ObjectCountFiltered);
            Assert.Equal(3, manager.ObjectCount);
        }
    }

    [Fact]
    public void EventsInQuickSuccessionLeaveEachRecordFilteredOnce()
    {
        using (var form = new Form())
        {
            // With twenty thousand records, eight selection-changed events are fired back to back.
            // The loop then waits for eight counted runs or 10 seconds, and every record must
            // still be counted exactly once in the filtered set.
            var records = Enumerable.Range(0, 20000).Select(i => new Record("r" + i)).ToArray();
            var manager = Show(form);
            manager.AddDefaultLabelIfDoesntExit();
            RunAndWaitForFilter(() => manager.SetObjects(records));
            int runs = filterRuns;
            for (int i = 0; i < 8; i++)
                manager.InvokeDataLabelManagerEvent(new DataLabelManagerEventArgs(DataLabelManagerEventArgs.EventTypes.ManagerLabelIsSelectedChanged));
            var watch = Stopwatch.StartNew();
            while (Volatile.Read(ref filterRuns) < runs + 8 && watch.ElapsedMilliseconds < 10000) Application.DoEvents();
            Assert.Equal(records.Length, manager.ObjectCountFiltered);
        }
    }

    [Fact]
    public void AssignTreeTicksOnlyCheckableLabels()
    {
        using (var form = new Form())
        {
            var record = new Record("a");
            var manager = Show(form);
            manager.AddDefaultLabelIfDoesntExit();
            manager.AddLabelIfDoesntExit("Fruit");
            manager.AddLabelIfDoesntExit("Fixed", anIsAssignCheckedEditable: false);
            RunAndWaitForFilter(() => manager.SetObjects(new[] { record }));
            // With a single record, SetObjects makes it the current object, which is the one the
            // assign tree edits.
            Assert.Same(record, manager.CurrentObject);

            // "Fixed" was added with anIsAssignCheckedEditable false, so its tick changes nothing
            // and no filter run is awaited.
            UserTick(manager.TheLabelAssignTreeView, "Fixed");
            Assert.Equal(new[] { "Unassigned" }, record.Labels);
            // The first tick on Fruit assigns it and the count appears in the filter tree; a
            // second tick removes it and the record falls back to "Unassigned".
            RunAndWaitForFilter(() => UserTick(manager.TheLabelAssignTreeView, "Fruit"));
            Assert.Equal(new[] { "Fruit" }, record.Labels);
            Assert.Contains(manager.TheLabelFilterTreeView.Nodes.Cast<TreeNode>(), n => n.Text == "Fruit (1)");
            RunAndWaitForFilter(() => UserTick(manager.TheLabelAssignTreeView, "Fruit"));
            Assert.Equal(new[] { "Unassigned" }, record.Labels);
        }
    }

    [Fact]
    public void AssignMenuAddsAChildLabel()
    {
        using (var form = new Form())
        {
            var manager = Show(form);
            manager.AddLabelIfDoesntExit("Fruit");
            TreeNode fruit = manager.TheLabelAssignTreeView.Nodes[1];
            // "Add Child" creates a child named "Unknown", and the filter tree mirrors it under
            // the node at the same index.
            fruit.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Add Child").PerformClick();
            Assert.Equal("Unknown", fruit.Nodes.Cast<TreeNode>().Single().Text);
            Assert.Equal("Unknown", manager.TheLabelFilterTreeView.Nodes[1].Nodes.Cast<TreeNode>().Single().Text);
        }
    }

    [Fact]
    public void RenamedLabelIsSavedUnderItsNewName()
    {
        string path = Path.Combine(Path.GetTempPath(), "labels_" + Guid.NewGuid().ToString("N") + ".xml");
        using (var form = new Form())
        {
            var manager = Show(form);
            manager.AddDefaultLabelIfDoesntExit();
            IDataLabel edited = null;
            manager.DataLabelManagerEvents += (s, e) => { if (e.TheEventType == DataLabelManagerEventArgs.EventTypes.LabelEditedFinished) edited = e.TheDataLabel; };
            TreeView tree = manager.TheLabelAssignTreeView;
            tree.Nodes[1].BeginEdit();
            // The edit on node 1 is refused, so IsEditing stays false.
            Assert.False(tree.Nodes[1].IsEditing);

            // OnAfterLabelEdit is raised by reflection with node 0 and the text "Fruit", as the
            // tree does when an edit ends. The manager then reports LabelEditedFinished and
            // updates the filter node to "Fruit (0)", with no records yet.
            typeof(TreeView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { new NodeLabelEditEventArgs(tree.Nodes[0], "Fruit") });
            Assert.Equal("Fruit", edited.Name);
            Assert.Equal("Fruit (0)", manager.TheLabelFilterTreeView.Nodes[0].Text);
            manager.SaveLabelStructure(path);
        }
        // The file is read back with RapidSerializer directly, so the assert sees the stored names
        // rather than the manager's view of them.
        var saved = (DataLabelXmlStructure)RapidSerializer.LoadFromXml(path, typeof(DataLabelXmlStructure));
        Assert.Equal(new[] { "Fruit", "Unassigned" }, saved.DataLabels.Select(l => l.Name));
        File.Delete(path);
    }

    [Fact]
    public void SavedStructureLoadsBackLabelsAndLinks()
    {
        string path = Path.Combine(Path.GetTempPath(), "labels_" + Guid.NewGuid().ToString("N") + ".xml");
        using (var form = new Form())
        {
            var records = new[] { new Record("a"), new Record("b") };
            var manager = Show(form);
            manager.AddDefaultLabelIfDoesntExit();
            // Passing Fruit's id as the second argument makes Apple its child.
            int apple = manager.AddLabelIfDoesntExit("Apple", manager.AddLabelIfDoesntExit("Fruit"));
            RunAndWaitForFilter(() => manager.SetObjects(records));
            RunAndWaitForFilter(() => manager.AddObjectsToLabel(apple, new List<IDataLabelObject> { records[0] }));
            manager.SaveLabelStructure(path);
            manager.Close();
        }
        using (var form = new Form())
        {
            // These are new Record instances; they get their labels back only because their names,
            // and so their hashes, match the saved links.
            var records = new[] { new Record("a"), new Record("b") };
            var manager = Show(form);
            manager.LoadLabelStructure(path);
            manager.AddDefaultLabelIfDoesntExit();
            RunAndWaitForFilter(() => manager.SetObjects(records));
            Assert.Equal(new[] { "Apple" }, records[0].Labels);
            Assert.Equal(new[] { "Unassigned" }, records[1].Labels);
            TreeNode fruit = manager.TheLabelFilterTreeView.Nodes.Cast<TreeNode>().Single(n => n.Text.StartsWith("Fruit"));
            // The loaded structure keeps Apple nested under Fruit, with its one linked record
            // counted.
            Assert.Equal("Apple (1)", fruit.Nodes.Cast<TreeNode>().Single().Text);
            // A label added after loading gets id 4, after the ids the loaded structure already
            // holds.
            Assert.Equal(4, manager.AddLabelIfDoesntExit("Pear"));
        }
        File.Delete(path);
    }
}
