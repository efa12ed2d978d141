/*
 * Tests for parameter lists, for saving and loading them as XML, and for the events a change
 * raises, plus a WinForms test of the parameter editing control. MakeList builds a list with one
 * settable parameter per type, and adds a string-set parameter from a save list. The round-trip
 * test sets a value on each parameter, saves the list to XML and loads it back. It then checks
 * that copying the values into a fresh list, and adding the saved list to an empty one, both
 * restore every value. Other tests cover compressed files, defaults written when no file exists,
 * and the events raised when a value changes or a parameter is made settable.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EvlaLin.IO;
using EvlaLin.Parameter;
using EvlaLin.Parameter.SaveObjects;
using EvlaLin.Settings;
using Xunit;

public class ParameterTests
{
    /// <summary>
    /// Each call makes a new folder under the temp path with a GUID in its name, so tests do not
    /// see each other's files.
    /// </summary>
    internal static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "params_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>One settable parameter of each type; the string set comes in through a save list.</summary>
    static RapidParameterList MakeList()
    {
        var list = new RapidParameterList("all types");
        // Each range holds the value the round trip sets: 2.5 lies in -1..10, -3 in -5..5, and
        // 2^40 in 0..long.MaxValue. The button is the only parameter not made settable.
        list.AddRange(new List<RapidParameter>
        {
            new RapidParameter("d", "D", RapidParameter.Types.Double) { IsSettable = true, RangeDouble = new Range<double>(-1, 10) },
            new RapidParameter("i", "I", RapidParameter.Types.Int32) { IsSettable = true, RangeInt32 = new Range<int>(-5, 5) },
            new RapidParameter("l", "L", RapidParameter.Types.Int64) { IsSettable = true, RangeInt64 = new Range<long>(0, long.MaxValue) },
            new RapidParameter("e", "E", RapidParameter.Types.Enum) { IsSettable = true },
            new RapidParameter("s", "S", RapidParameter.Types.String) { IsSettable = true },
            new RapidParameter("b", "B", RapidParameter.Types.Bool) { IsSettable = true },
            new RapidParameter("btn", "Btn", RapidParameter.Types.Button),
        });
        // The string-set parameter exists here only as a save object named "set" with the choices
        // a, b and c; the index 2 set later picks "c".
        list.AddParameterSaveList(new ParameterSaveList
        {
            Parameters = new List<ParameterSaveBase> { new ParameterSaveStringSet { PropertyName = "set", RangeStringSet = new List<string> { "a", "b", "c" } } }
        });
        return list;
    }

    [Fact]
    public void SavedListLoadsIntoAnotherListWithEachTypesValue()
    {
        var source = MakeList();
        source.GetParameterByName("d").ValueDouble = 2.5;
        source.GetParameterByName("i").ValueInt32 = -3;
        // 1L << 40 is 1,099,511,627,776, which does not fit in an Int32, so any narrowing on the
        // way would show.
        source.GetParameterByName("l").ValueInt64 = 1L << 40;
        source.GetParameterByName("e").ValueEnum = DayOfWeek.Friday;
        source.GetParameterByName("s").ValueString = "text";
        source.GetParameterByName("b").ValueBool = true;
        source.GetParameterByName("set").ValueStringSetIndex = 2;

        // The load uses the path that SaveToXml returns, not the one passed in.
        string file = RapidSerializer.SaveToXml(Path.Combine(NewFolder(), "list"), source.ToParameterSaveList());
        var saved = RapidSerializer.LoadFromXml<ParameterSaveList>(file);
        var target = MakeList();
        // Values are restored in two ways: copied into a list that already has the parameters, or
        // used to build an empty list from the save list alone.
        target.SetValueFromParameterSaveList(saved);
        var added = new RapidParameterList("added");
        added.AddParameterSaveList(saved);

        foreach (var list in new[] { target, added })
        {
            Assert.Equal(2.5, list.GetParameterByName("d").ValueDouble);
            // The upper bound is checked as well, so the saved list must carry ranges and not only
            // values.
            Assert.Equal(10.0, list.GetParameterByName("d").RangeDouble.UpperBound);
            Assert.Equal(-3, list.GetParameterByName("i").ValueInt32);
            Assert.Equal(1L << 40, list.GetParameterByName("l").ValueInt64);
            Assert.Equal(DayOfWeek.Friday, (DayOfWeek)list.GetParameterByName("e").ValueEnum);
            Assert.Equal("text", list.GetParameterByName("s").ValueString);
            Assert.True(list.GetParameterByName("b").ValueBool);
            Assert.Equal(2, list.GetParameterByName("set").ValueStringSetIndex);
            // The button holds no value, so only its type is checked.
            Assert.Equal(RapidParameter.Types.Button, list.GetParameterByName("btn").Type);
        }
    }

    [Fact]
    public void CompressedSaveLoadsBackAndIsNotReplacedByTheDefaults()
    {
        // The path has no extension. The list is saved with compression on, then read back by this
        // bare path, by the returned file name and through LoadFromXmlIfExists.
        string path = Path.Combine(NewFolder(), "settings");
        var saved = new ParameterSaveList { Name = "compressed", Parameters = new List<ParameterSaveBase>() };
        string file = RapidSerializer.SaveToXml(path, saved, true);

        Assert.Equal("compressed", RapidSerializer.LoadFromXml<ParameterSaveList>(path, true).Name);
        Assert.Equal("compressed", ((ParameterSaveList)RapidSerializer.LoadFromXml(file, typeof(ParameterSaveList), true)).Name);
        // The defaults here have a different name, so getting "compressed" shows that an existing
        // file wins over the defaults.
        Assert.Equal("compressed", ((ParameterSaveList)RapidSerializer.LoadFromXmlIfExists(path, new ParameterSaveList { Name = "defaults" }, true)).Name);
        // Serializing without compression and reading back with the generic Deserializer must also
        // keep the name.
        Assert.Equal("compressed", Deserializer<ParameterSaveList>.Deserialize(RapidSerializer.SerializeObjectToXml(saved)).Name);
    }

    [Fact]
    public void LoadFromXmlIfExistsWritesTheDefaultsOnceThenReadsTheChangedFile()
    {
        string folder = NewFolder();
        var defaults = new ParameterSaveList { Name = "defaults" };
        // The new folder has no file, so the defaults come back. The next steps show that they
        // were also written, under the name GetFileName gives for the type.
        Assert.Equal("defaults", ((ParameterSaveList)RapidSerializer.LoadFromXmlIfExists(defaults, false, folder)).Name);

        string file = Path.Combine(folder, RapidSerializer.GetFileName(typeof(ParameterSaveList)));
        // Editing the file's text shows that the second call reads the file instead of returning
        // the defaults again.
        File.WriteAllText(file, File.ReadAllText(file).Replace("defaults", "changed"));
        Assert.Equal("changed", ((ParameterSaveList)RapidSerializer.LoadFromXmlIfExists(defaults, false, folder)).Name);
    }

    [Fact]
    public void ValueChangeRaisesPropertyChangedWithTheSourceAndNames()
    {
        var parameter = new RapidParameter("exposure", "Exposure", RapidParameter.Types.Int64);
        // A BlockingCollection with a 5 s TryTake lets the test wait for events, whichever thread
        // raises them.
        var raised = new BlockingCollection<PropertyChangedSourceEventArgs>();
        parameter.PropertyChanged += (s, e) => raised.Add((PropertyChangedSourceEventArgs)e);

        // ChangeValueInt64 tags the change with the source it is given. Assigning ValueInt64
        // directly is reported as Sources.UI, as the second check shows.
        parameter.ChangeValueInt64(5, Sources.Device);
        Assert.True(raised.TryTake(out var args, 5000));
        Assert.Equal((Sources.Device, "exposure", "ValueInt64"), (args.Source, args.ParameterName, args.PropertyName));

        parameter.ValueInt64 = 7;
        Assert.True(raised.TryTake(out args, 5000));
        Assert.Equal((Sources.UI, "exposure", "ValueInt64"), (args.Source, args.ParameterName, args.PropertyName));
    }

    [Fact]
    public void MakingItSettableAlsoRaisesNotBusyRequestingValueChange()
    {
        var parameter = new RapidParameter("gain", "Gain", RapidParameter.Types.Double);
        var raised = new BlockingCollection<string>();
        parameter.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

        parameter.IsSettable = true;
        var names = new List<string>();
        // Up to two events are collected, each waited for up to 5 s; the loop stops early if an
        // event does not come in time.
        while (names.Count < 2 && raised.TryTake(out var name, 5000))
            names.Add(name);
        Assert.Contains("NotBusyRequestingValueChange", names);
        Assert.True(parameter.NotBusyRequestingValueChange);
    }
}

/// <summary>
/// Shows UserControlParameters for an owner with four parameters and checks its table. There must
/// be one label per parameter except the one with ShowControl false, and a disabled check box for
/// the bool that is not settable. The numeric boxes must write their edits back into the
/// parameters.
/// </summary>
[Collection("WinForms")]
public class ParameterControlTests
{
    /// <summary>
    /// A minimal owner; the control reads the parameters from its ParameterList.
    /// </summary>
    class Owner : IParametersOwner
    {
        public RapidParameterList ParameterList { get; } = new RapidParameterList("owner");
    }

    [Fact]
    public void ControlShowsARowPerShownParameterAndWritesAnEditBack()
    {
        var owner = new Owner();
        var gain = new RapidParameter("gain", "Gain", RapidParameter.Types.Double) { IsSettable = true, RangeDouble = new Range<double>(0, 10) };
        var count = new RapidParameter("count", "Count", RapidParameter.Types.Int64) { IsSettable = true, RangeInt64 = new Range<long>(0, 100) };
        var locked = new RapidParameter("locked", "Locked", RapidParameter.Types.Bool);
        var hidden = new RapidParameter("hidden", "Hidden", RapidParameter.Types.String) { ShowControl = false };
        owner.ParameterList.AddRange(new List<RapidParameter> { gain, count, locked, hidden });

        using (var form = new Form())
        {
            var control = new UserControlParameters(owner);
            form.Controls.Add(control);
            form.Show();
            var table = TrackBarTests.Find<TableLayoutPanel>(control);
            var boxes = table.Controls.OfType<NumericUpDown>().ToList();

            Assert.Equal("Parameters", TrackBarTests.Find<GroupBox>(control).Text);
            Assert.Equal(new[] { "Gain", "Count", "Locked" }, table.Controls.OfType<Label>().Select(l => l.Text));
            Assert.False(table.Controls.OfType<CheckBox>().Single().Enabled);
            // The numeric boxes come in table order, gain then count. Setting Value in code must
            // be enough to update the parameters.
            boxes[0].Value = 4.5m;
            boxes[1].Value = 42;
            Assert.Equal(4.5, gain.ValueDouble);
            Assert.Equal(42L, count.ValueInt64);
        }
    }
}
