/*
 * These tests check REXParameters through a small Extension subclass whose whole payload is one
 * string. OnSave writes that string and OnLoad reads it back, while the string forms delegate to
 * the Ex helpers. Every Extension built on the same RobotApplication shares that application's
 * project and parameter store. The tests cover how data saved by different extensions on one
 * object is kept apart, how a failed save behaves, removal, project-level data, host ids, queries
 * on the selection, parameter state, data in the compatible format and string serialization. The
 * assembly attribute turns off parallel runs because EntryPointsTests changes the process-wide
 * environment variable and Console writers.
 */
using System.Collections.Generic;
using System.IO;
using REX.Common;
using REX.Common.Robot.Parameters;
using RobotOM;
using Xunit;
using Op = REX.Common.REXSystem.DataOperationType;
using State = REX.Common.REXParameter.ParameterState;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace REX.Tests
{
    /// <summary>An extension as one uses REXParameters: its data is a string, written through OnSave.</summary>
    public class Extension : REXParameters
    {
        public string Data = "";
        /// <summary>
        /// When set, OnSave still writes Data but reports failure.
        /// </summary>
        public bool SaveFails;

        /// <summary>
        /// The lambda ignores its context and always gives Name, which serves as the extension's
        /// id.
        /// </summary>
        public Extension(RobotApplication Robot, string Name) { Setup(Robot, Context => Name); }

        /// <summary>
        /// The bytes are written before false is returned, so a failing save has already produced
        /// output. FailedSaveKeepsTheDataSavedBefore checks that earlier data survives this.
        /// </summary>
        public override bool OnSave(ref BinaryWriter Writer, Op Operation, REXExtensionData.DataMode Mode) { Writer.Write(Data); return !SaveFails; }
        public override bool OnLoad(ref BinaryReader Reader, Op Operation, REXExtensionData.DataMode Mode) { Data = Reader.ReadString(); return true; }
        public override bool OnSaveToString(ref string[] Strings, Op Operation, REXExtensionData.DataMode Mode) { return SaveToStringEx(ref Strings, Operation, Mode); }
        public override bool OnLoadFromString(ref string[] Strings, Op Operation, REXExtensionData.DataMode Mode) { return LoadFromStringEx(ref Strings, Operation, Mode); }

        public bool Save(long Element, string Value) { Data = Value; return SaveToHost(Element, Op.All); }
        /// <summary>
        /// Data is cleared first, so a failed load cannot hand back a stale value; failure gives
        /// null.
        /// </summary>
        public string? Load(long Element) { Data = ""; return LoadFromHost(Element, Op.All) ? Data : null; }

        /// <summary>Saves as a former version did, under the compatible names.</summary>
        public void SaveCompatible(long Element, string Value, bool Buffer)
        {
            Data = Value;
            // Switches to the compatible parameter names until UseParameters() restores the
            // default names at the end.
            UseParameters(true);
            if (Buffer) SaveToElement(Element, Op.All, REXExtensionData.DataMode.ModeObject);
            else
            {
                // SaveToString fills this array, and only its first string is stored below.
                string[] Strings = new string[0];
                SaveToString(ref Strings, Op.All);
                string Name = ExtensionName;
                // In the string form, the extension name goes under the Extension parameter and
                // the data string under data index 0.
                SetValue(Element, REXParameter.ParameterType.Extension, ref Name);
                SetValueData(Element, ref Strings[0], 0);
            }
            UseParameters();
        }
    }

    /// <summary>The same extension in a Robot whose objects have no Extensions parameter.</summary>
    public class PreviousExtension : Extension
    {
        public PreviousExtension(RobotApplication Robot, string Name) : base(Robot, Name) { }

        /// <summary>
        /// Reports every parameter as invalid, so any fallback for a Robot without the Extensions
        /// parameter gets exercised; SetHostId and GetHostId must still round-trip.
        /// </summary>
        public override bool ValidParameter(long Element, REXParameter.ParameterType Type) { return false; }
    }

    public class ParametersTests
    {
        readonly RobotApplication Robot = new RobotApplication();

        void Select(params int[] Objects)
        {
            // Get(I_OT_OBJECT) hands back the same stored selection each time, and the objects
            // keep the order they were added in.
            foreach (int Object in Objects) Robot.Project!.Structure.Selections.Get(IRobotObjectType.I_OT_OBJECT).Add(Object);
        }

        [Fact]
        public void TwoExtensionsOnOneObjectKeepEachItsData()
        {
            Extension A = new Extension(Robot, "A"), B = new Extension(Robot, "B");
            Assert.True(A.Save(1, "alpha"));
            Assert.True(B.Save(1, "beta"));
            // The longer second payload checks that rewriting A's data does not damage B's data on
            // the same object.
            Assert.True(A.Save(1, "alpha, saved again longer"));
            Assert.Equal("beta", B.Load(1));
            Assert.Equal("alpha, saved again longer", A.Load(1));
            // C never saved anything on object 1, so its load fails and gives null.
            Assert.Null(new Extension(Robot, "C").Load(1));
        }

        [Fact]
        public void FailedSaveKeepsTheDataSavedBefore()
        {
            Extension A = new Extension(Robot, "A");
            A.Save(1, "kept");
            A.SaveFails = true;
            Assert.False(A.Save(1, "lost"));
            Assert.Equal("kept", A.Load(1));
        }

        [Fact]
        public void RemoveFromHostTakesOnlyThatExtensionsData()
        {
            Extension A = new Extension(Robot, "A"), B = new Extension(Robot, "B");
            A.Save(1, "alpha");
            B.Save(1, "beta");
            // A named entry, kept apart from the extension data: RemoveFromHost(1) leaves it, and
            // only RemoveFromHost(1, "Settings") clears it.
            A.SaveToHost(1, "Settings", (object)"named");
            Assert.True(A.RemoveFromHost(1));
            Assert.Null(A.Load(1));
            Assert.Equal("beta", B.Load(1));
            Assert.Equal("named", A.LoadFromHost(1, "Settings"));
            Assert.True(A.RemoveFromHost(1, "Settings"));
            Assert.Null(A.LoadFromHost(1, "Settings"));
            Assert.Equal("beta", B.Load(1));
        }

        [Fact]
        public void ProjectKeepsDataUntilRemoved()
        {
            Extension A = new Extension(Robot, "A") { Data = "project" };
            Assert.True(A.SaveToProject(Op.All));
            A.Data = "";
            Assert.True(A.LoadFromProject(Op.All));
            Assert.Equal("project", A.Data);
            Assert.True(A.RemoveFromProject(Op.All));
            // After removal the project holds no data for A, so loading fails.
            Assert.False(A.LoadFromProject(Op.All));
        }

        [Fact]
        public void HostIdIsKeptForTheExtension()
        {
            Extension A = new Extension(Robot, "A");
            A.Save(2, "hosted");
            // The second argument is the element and the first is the host id, as GetHostId(2)
            // returning 1 shows. B saved nothing, so it gets -1.
            Assert.True(A.SetHostId(1, 2));
            Assert.Equal(1, A.GetHostId(2));
            Assert.Equal(-1, new Extension(Robot, "B").GetHostId(2));
            // 5000000000 is above int.MaxValue (2147483647), so this checks that the long is
            // stored whole.
            Assert.True(A.SetHostId(5000000000, 2));
            Assert.Equal(5000000000, A.GetHostId(2));
            PreviousExtension P = new PreviousExtension(Robot, "P");
            Assert.True(P.SetHostId(1, 3));
            Assert.Equal(1, P.GetHostId(3));
        }

        [Fact]
        public void SelectionGivesTheExtensionsItsObjectsCarry()
        {
            Extension A = new Extension(Robot, "A"), B = new Extension(Robot, "B");
            Assert.True(A.NoSelection());
            Assert.Null(A.GetExtensionsIdFromSelection());
            A.Save(1, "a");
            B.Save(2, "b");
            // Object 3 has no data, so the ids come from objects 2 and 1 in that order: B, then A.
            Select(3, 2, 1);
            Assert.False(A.NoSelection());
            Assert.True(A.Multiselection());
            Assert.Equal(new[] { "B", "A" }, A.GetExtensionsIdFromSelection());
            // Passing a null host list still gives the ids.
            List<long> NoHosts = null!;
            Assert.Equal(new[] { "B", "A" }, A.GetExtensionsListIdFromSelection(ref NoHosts));
            Assert.Equal("B", A.GetExtensionIdFromSelection());
            long Host = -1;
            Assert.Equal("B", A.GetExtensionIdFromSelection(ref Host));
            // Host comes back as 2, the object carrying B's data.
            Assert.Equal(2, Host);
        }

        [Fact]
        public void SelectionOfObjectsWithoutDataGivesNoId()
        {
            Select(1);
            Extension A = new Extension(Robot, "A");
            // A single selected object is not a multiselection, and with no data the list query
            // gives null while the single query gives "".
            Assert.False(A.Multiselection());
            Assert.Null(A.GetExtensionsIdFromSelection());
            Assert.Equal("", A.GetExtensionIdFromSelection());
        }

        [Fact]
        public void StateTellsWhoseDataAnObjectCarries()
        {
            Extension A = new Extension(Robot, "A"), B = new Extension(Robot, "B");
            Assert.Equal(State.Missing, A.State(1));
            A.Save(1, "a");
            Assert.Equal(State.Ok, A.State(1));
            Assert.Equal(State.Other, B.State(1));
            // With true, B reports Ok for data that belongs to A; without it, the result is Other.
            Assert.Equal(State.Ok, B.State(1, true));
            // Copying every parameter type from object 1 to object 2 makes the data show as
            // Copied, yet it still loads.
            foreach (REXParameter.ParameterType Type in System.Enum.GetValues(typeof(REXParameter.ParameterType)))
            {
                string Value = A.GetValue(1, Type);
                A.SetValue(2, Type, ref Value);
            }
            Assert.Equal(State.Copied, A.State(2));
            Assert.Equal("a", A.Load(2));
            // With no project, the parameters can't be reached at all.
            Robot.Project = null;
            Assert.Equal(State.ParameterError, new Extension(Robot, "A").State(1));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CompatibleDataLoadsAndMovesOnSave(bool Buffer)
        {
            Extension A = new Extension(Robot, "A");
            // Runs once with the buffer form and once with the string form of the compatible
            // format.
            A.SaveCompatible(1, "old", Buffer);
            List<long> Hosts = new List<long>();
            Assert.Equal(new[] { "A" }, A.GetExtensionsIdFromElement(1, ref Hosts));
            Assert.Equal("old", A.Load(1));
            // Saving writes under the current names and clears the compatible ones, which the
            // lookups under UseParameters(true) then show empty.
            Assert.True(A.Save(1, "new"));
            A.UseParameters(true);
            Assert.Equal("", A.GetValue(1, REXParameter.ParameterType.Extension));
            Assert.Null(A.GetExtensionModule(1, "A"));
            A.UseParameters();
            Assert.Equal("new", A.Load(1));
        }

        [Fact]
        public void TestSaveLoadRunsOnANewProject()
        {
            REXParameters Parameters = new REXParameters();
            Parameters.Setup(Robot, Context => "A");
            // A bare REXParameters with no overrides; this test only requires that no exception is
            // thrown.
            Parameters.TestSaveLoad();
        }

        [Fact]
        public void SerializationHelperGivesBackWhatOnSaveWrote()
        {
            Extension A = new Extension(Robot, "A") { Data = "written" };
            string[] Plain = new string[0], Ex = new string[0], None = new string[0];
            Assert.True(A.SaveToString(ref Plain, Op.All));
            Assert.True(A.SaveToStringEx(ref Ex, Op.All));
            A.Data = "";
            Assert.True(A.LoadFromString(ref Plain, Op.All));
            Assert.Equal("written", A.Data);
            A.Data = "";
            Assert.True(A.LoadFromStringEx(ref Ex, Op.All));
            Assert.Equal("written", A.Data);
            // An empty array holds nothing to load, so LoadFromStringEx fails.
            Assert.False(A.LoadFromStringEx(ref None, Op.All));
        }
    }
}
