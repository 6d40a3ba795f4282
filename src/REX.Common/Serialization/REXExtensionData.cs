/*
 * Holds the modes that select where extension data is saved.
 */
using Autodesk.REX.Framework;

namespace REX.Common
{
    public class REXExtensionData
    {
        public enum DataMode { ModeNone, ModeFile, ModeObject, ModeProject };
    }


}
