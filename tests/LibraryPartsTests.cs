/*
 * Checks small library parts, each test standing on its own: the start-up registry entry, the
 * short unit strings, a binding list that raises its changes through a synchronization context,
 * the adding of results together with their errors, and the UTF-8 XML serializer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EvlaLin;
using EvlaLin.IO;
using EvlaLin.ResultAndError;
using Microsoft.Win32;
using Xunit;

public class LibraryPartsTests
{
    [Fact]
    public void RunAtStartUpWritesAndRemovesTheRunValue()
    {
        // Mono keeps the registry in files under the home folder it read at start up: point its
        // user store at a temporary folder before the first registry access, and make the Run
        // key that Windows always has.
        typeof(RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler").GetField("user_store", BindingFlags.NonPublic | BindingFlags.Static)
            .SetValue(null, Path.Combine(Path.GetTempPath(), "registry_" + Guid.NewGuid().ToString("N")));
        // The Run key is created under that store, and a stale value is set so the test can see it
        // replaced.
        RegistryKey run = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
        run.SetValue("LibraryPartsTests", "stale path");

        RunAtStartUp.SetRunAtStartUp(true, "LibraryPartsTests");
        string path = (string)run.GetValue("LibraryPartsTests");
        Assert.NotEqual("stale path", path);
        // The written value must be a path to a file that exists, not merely some changed string.
        Assert.True(File.Exists(path));
        RunAtStartUp.SetRunAtStartUp(false, "LibraryPartsTests");
        Assert.Null(run.GetValue("LibraryPartsTests"));
    }

    [Fact]
    public void NiceUnitsGiveShortStrings()
    {
        // Invariant culture fixes the decimal point, so 1.5 is not written with a comma.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal("1023B", RapidNiceUnits.GetNiceByteString(1023L));
        // 1536 bytes is 1.5 times 1024, and 2L << 30 is 2 times 1024³.
        Assert.Equal("1.5kB", RapidNiceUnits.GetNiceByteString(1536L));
        Assert.Equal("2GB", RapidNiceUnits.GetNiceByteString(2L << 30));
        // Distances are in metres: 0.015 is 15 mm and 2500 is 2.5 km, each shown with two
        // decimals.
        Assert.Equal("15.00mm", RapidNiceUnits.GetNiceDistanceString(0.015));
        Assert.Equal("2.50km", RapidNiceUnits.GetNiceDistanceString(2500));
        // 90061 s is one day plus 3661 s, shown as days then hours:minutes; 3725.5 s is 1 h 2 min
        // 5.5 s.
        Assert.Equal("1d 01:01", RapidNiceUnits.GetNiceTime(90061.0));
        Assert.Equal("01:02:05.5", RapidNiceUnits.GetNiceTime(3725.5));
        Assert.Equal("250.0ms", RapidNiceUnits.GetNiceTimeFromMs(250));
        Assert.Equal("non", RapidNiceUnits.GetNiceTime((double?)null));
    }

    /// <summary>
    /// Records whether a callback runs inside Send: Inside is true only while the call lasts.
    /// </summary>
    class MarkingContext : SynchronizationContext
    {
        public bool Inside;
        public override void Send(SendOrPostCallback d, object state) { Inside = true; d(state); Inside = false; }
    }

    [Fact]
    public void ThreadedBindingListRaisesChangesOnItsContext()
    {
        var context = new MarkingContext();
        var list = new ThreadedBindingList<int> { SynchronizationContext = context };
        var onContext = new List<bool>();
        list.ListChanged += (s, e) => onContext.Add(context.Inside);
        list.Add(3); list.Add(1); list.Add(2);
        list.Sort();
        Assert.Equal(new[] { 1, 2, 3 }, list);
        list.Sort((x, y) => y.CompareTo(x));
        Assert.Equal(new[] { 3, 2, 1 }, list);
        list.Clear();
        // Three adds, two sorts and one clear raise six changes, each of them from within Send.
        Assert.Equal(6, onContext.Count);
        Assert.All(onContext, Assert.True);
    }

    [Fact]
    public void AddedResultsKeepBothErrorLists()
    {
        var a = new ResultsWithValue<int>(ProcessOutcome.Succeeded, 2);
        a.Errors.Add(new Error(ErrorCategory.Warning, 1, "a", null));
        var b = new ResultsWithValue<int>(ProcessOutcome.Failed, 3);
        b.Errors.Add(new Error(ErrorCategory.Transient, 2, "b", null));
        ResultsWithValue<int> sum = a + b;
        Assert.Equal(5, sum.Value);
        // A failed part makes the sum fail; the values add to 5, and the errors keep the order a,
        // b.
        Assert.Equal(ProcessOutcome.Failed, sum.Outcome);
        Assert.Equal(new[] { "a", "b" }, sum.Errors.Select(e => e.Message));
        Assert.Contains("[Transient 2] b", sum.ToString());

        // A value type without + gives its default value and an InvalidInput error.
        var versions = new ResultsWithValue<Version>(ProcessOutcome.Succeeded, new Version(1, 0)) + new ResultsWithValue<Version>(ProcessOutcome.Succeeded, new Version(2, 0));
        Assert.Null(versions.Value);
        // Single also shows that no other error was added.
        Assert.Equal(ErrorCategory.InvalidInput, versions.Errors.Single().Category);
    }

    [Fact]
    public void Utf8XmlStringStartsWithTheDeclaration()
    {
        // Ordinal comparison, so the culture cannot affect the prefix match.
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", RapidSerializer.SerializeObjectToXmlUTF8(new List<int> { 1 }), StringComparison.Ordinal);
    }
}
