using Autodesk.REX.Framework;

namespace REX.Common
{
    public class REXSystem
    {
        /// <summary>
        /// Selects which part of the data a save or load covers. The helpers pass it unchanged to
        /// OnSave and OnLoad.
        /// </summary>
        public enum DataOperationType { Data, Results, All};

    }

    /// <summary>REXSystem under the name that goes with the version it serves.</summary>
    public class REXVersionControl : REXSystem
    {
        /// <summary>The product's major version (REXFileProperties.Major), with no dot: stored data is read back split on '.'.</summary>
        public const string ENG_DedicatedVersionName = "2027";
    }
}
