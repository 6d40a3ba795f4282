// Stand-in for RobotOM, the COM API of Autodesk Robot (the host program, which can't run here):
// only the members that the project calls, plus what a host sets up, kept in memory.
using System.Collections.Generic;

namespace RobotOM
{
    public enum IRobotObjectType { I_OT_ALL, I_OT_OBJECT }

    /// <summary>Language codes.</summary>
    public enum IRobotLanguage { I_L_ENGLISH_USA = 1033 }

    public class RobotApplication
    {
        public RobotProject? Project = new RobotProject();
        public RobotPreferences Preferences = new RobotPreferences();
        public RobotWindow Window = new RobotWindow();
    }

    public class RobotPreferences
    {
        /// <summary>The application's language code.</summary>
        public int Language = (int)IRobotLanguage.I_L_ENGLISH_USA;

        public int GetLanguage(IRobotLanguage Kind) { return Language; }
    }

    public class RobotWindow
    {
        public int Handle;
    }

    public class RobotProject
    {
        public RobotStructure Structure = new RobotStructure();
        public RobotProjectPreferences Preferences = new RobotProjectPreferences();
    }

    public class RobotProjectPreferences
    {
        public RobotUnits Units = new RobotUnits();
    }

    public class RobotUnits
    {
        public bool UseMetricAsDefault = true;
    }

    public class RobotStructure
    {
        public RobotSelections Selections = new RobotSelections();
        public IRobotParamServer ExtParams = new RobotParamServer();
    }

    public class RobotSelections
    {
        private readonly Dictionary<IRobotObjectType, RobotSelection> Selections = new Dictionary<IRobotObjectType, RobotSelection>();

        /// <summary>The selection of that type; I_OT_ALL: every selected object.</summary>
        public RobotSelection Get(IRobotObjectType Type)
        {
            RobotSelection Selection;
            if (Type == IRobotObjectType.I_OT_ALL)
            {
                Selection = new RobotSelection();
                foreach (RobotSelection Typed in Selections.Values) Selection.Objects.AddRange(Typed.Objects);
            }
            else if (!Selections.TryGetValue(Type, out Selection)) Selections[Type] = Selection = new RobotSelection();
            return Selection;
        }
    }

    public class RobotSelection
    {
        /// <summary>
        /// Callers of Get index this list from 0 here, while RobotOM's selection Get counts from 1
        /// up to Count.
        /// </summary>
        internal readonly List<int> Objects = new List<int>();

        public int Count { get { return Objects.Count; } }

        /// <summary>The object at that zero-based index.</summary>
        public int Get(int Index) { return Objects[Index]; }

        public void Add(int Object) { Objects.Add(Object); }
    }

    public interface IRobotParamServer
    {
        RobotParamSchemas Schemas { get; }
    }

    public class RobotParamServer : IRobotParamServer
    {
        public RobotParamSchemas Schemas { get; } = new RobotParamSchemas();
    }

    public class RobotParamSchemas
    {
        private readonly Dictionary<string, IRobotParamSchema> Schemas = new Dictionary<string, IRobotParamSchema>();

        /// <summary>The project's schema of that name, made the first time.</summary>
        public IRobotParamSchema Create(string Name)
        {
            if (!Schemas.TryGetValue(Name, out IRobotParamSchema Schema)) Schemas[Name] = Schema = new RobotParamSchema();
            return Schema;
        }
    }

    public interface IRobotParamSchema
    {
        void GetParam(int Object, string Name, out string Value);
        void SetParam(int Object, string Name, string Value);
    }

    public class RobotParamSchema : IRobotParamSchema
    {
        private readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        /// <summary>"" for a parameter never set.</summary>
        public void GetParam(int Object, string Name, out string Value)
        {
            if (!Values.TryGetValue(Object + "/" + Name, out Value)) Value = "";
        }

        public void SetParam(int Object, string Name, string Value) { Values[Object + "/" + Name] = Value; }
    }
}
