using Autodesk.REX.Framework;

namespace REX.Common
{
    public class REXSystem
    {
        public enum DataOperationType { Data, Results, All};

    }
}
