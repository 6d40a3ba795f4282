/*
 * Each test runs the Robot entry points against an engine folder made for it in the temp
 * directory. The constructor creates that folder with three modules and points REX_ENGINE_PATH at
 * it. It also routes Console output and errors into a StringWriter, so the test can read what the
 * stub manager printed. Dispose undoes both and deletes the folder. xUnit builds a new instance
 * for each test, so every test gets its own RobotApplication, folder and output. These steps
 * change process-wide state, which is why the assembly attribute in ParametersTests.cs turns off
 * parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.REX.Framework;
using RobotOM;
using Xunit;

namespace REX.Tests
{
    /// <summary>The entry points as Robot calls them, on an engine whose modules are Beam, Column and Footing.</summary>
    public class EntryPointsTests : IDisposable
    {
        readonly RobotApplication Robot = new RobotApplication();
        /// <summary>
        /// A random name under the temp path, so a folder left behind by another run cannot collide
        /// with this one.
        /// </summary>
        readonly string Engine = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly StringWriter Output = new StringWriter();
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the real writers from
        /// before SetOut and SetError replace them.
        /// </summary>
        readonly TextWriter SavedOut = Console.Out, SavedError = Console.Error;

        public EntryPointsTests()
        {
            foreach (string Module in new[] { "Beam", "Column", "Footing" }) Directory.CreateDirectory(Path.Combine(Engine, "Modules", Module));
            // Only Column gets this settings file, marking it manager="false". The tests expect
            // Column left out of the manager's list, yet still run by Modifier and Remover.
            File.WriteAllText(Path.Combine(Engine, "Modules", "Column", "settings.xml"),
                "<ROXML><settings><control><context name=\"ROBOT\" manager=\"false\"/></control></settings></ROXML>");
            // The stub's EnginePath reads this variable first, so the module folders are found
            // under Engine.
            Environment.SetEnvironmentVariable("REX_ENGINE_PATH", Engine);
            Console.SetOut(Output);
            Console.SetError(Output);
        }

        public void Dispose()
        {
            Console.SetOut(SavedOut);
            Console.SetError(SavedError);
            // Clearing the variable makes later code fall back to the stub assembly's own folder
            // instead of a deleted path.
            Environment.SetEnvironmentVariable("REX_ENGINE_PATH", null);
            Directory.Delete(Engine, true);
        }

        void Select(int Object, string? Extension)
        {
            // A null extension selects the object without saving any data on it.
            if (Extension != null) new Extension(Robot, Extension).Save(Object, "data");
            Robot.Project!.Structure.Selections.Get(IRobotObjectType.I_OT_OBJECT).Add(Object);
        }

        [Fact]
        public void ManagerExecuteHandsRobotsContextToTheManager()
        {
            // 1036 gives the culture name fr-FR through CultureInfo, UseMetricAsDefault false is
            // expected to show as IMPERIAL, and the window handle 77 is expected as the parent.
            Robot.Preferences.Language = 1036;
            Robot.Project!.Preferences.Units.UseMetricAsDefault = false;
            Robot.Window.Handle = 77;
            Assert.Equal(REXResultType.ResultSuccess, new AREXRobotMngr.Manager().Execute(Robot));
            Assert.Contains("ROBOT 2027.0 (version 2027), units IMPERIAL, culture fr-FR, parent 77", Output.ToString());
        }

        [Fact]
        public void ManagerExtensionsLeavesOutThoseNotForTheManager()
        {
            object? Context = null;
            List<IREXExtensionModule>? Modules = new AREXRobotMngr.Manager().Extensions(Robot, ref Context);
            // Installed sorts the folder names, so the order is alphabetical, with Column dropped.
            Assert.Equal(new[] { "Beam", "Footing" }, Modules!.Select(Module => Module.Name));
            // The ref argument comes back filled with the REXContext that was built.
            Assert.IsType<REXContext>(Context);
        }

        [Fact]
        public void ManagerLogsWhatIsNotARobotApplication()
        {
            object? Context = null;
            // A plain string instead of a RobotApplication makes Execute fail and Extensions
            // return null. Each of the two calls is expected to log one critical line.
            Assert.Equal(REXResultType.ResultFailure, new AREXRobotMngr.Manager().Execute("Robot"));
            Assert.Null(new AREXRobotMngr.Manager().Extensions("Robot", ref Context));
            Assert.Equal(2, Output.ToString().Split('\n').Count(Line => Line.StartsWith("REX ERROR CRITICAL: Manager exception")));
        }

        [Fact]
        public void ModifierRunsTheExtensionsOfTheSelection()
        {
            Select(1, "Footing");
            Select(2, "Beam");
            Select(3, null);
            Assert.Equal(REXResultType.ResultSuccess, new AREXRobotMngr.Modifier().Execute(Robot));
            // The modules run in selection order, not alphabetical order. Object 3 carries no data
            // and adds nothing.
            Assert.Equal("Modifying Footing\nModifying Beam\n", Output.ToString());
        }

        [Fact]
        public void ModifierRunsEveryModuleWhenNothingIsSelected()
        {
            // Data is saved on object 1, but nothing is selected, so every installed module runs
            // in sorted order, Column included.
            new Extension(Robot, "Footing").Save(1, "data");
            Assert.Equal(REXResultType.ResultSuccess, new AREXRobotMngr.Modifier().Execute(Robot));
            Assert.Equal("Modifying Beam\nModifying Column\nModifying Footing\n", Output.ToString());
        }

        [Fact]
        public void ModifierRunsNoModuleForASelectionWithoutData()
        {
            Select(1, null);
            // Only an object without extension data is selected, so no module name is found and
            // the result is a failure with no line printed.
            Assert.Equal(REXResultType.ResultFailure, new AREXRobotMngr.Modifier().Execute(Robot));
            Assert.DoesNotContain("Modifying ", Output.ToString());
        }

        [Fact]
        public void RemoverRunsTheExtensionsOfTheSelection()
        {
            // Column's manager="false" does not keep the Remover from running it.
            Select(1, "Column");
            Assert.Equal(REXResultType.ResultSuccess, new AREXRobotMngr.Remover().Execute(Robot));
            Assert.Equal("Removing Column\n", Output.ToString());
        }
    }
}
