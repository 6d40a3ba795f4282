using System.Resources;

namespace REX.Common
{
    class REXFileProperties
    {
        //General Information relative to the Product that the file belongs to
        public const string Major = "2027";   
        public const string Minor = "0";      
        public const string Patch = "0";      
        /// <summary>
        /// Version is a literal and must be kept equal to Major.Minor.Patch.Compilation joined by
        /// dots.
        /// </summary>
        public const string Compilation = "5402";
        //The Version string is built from the major, minor, patch, compilation values and Product strings
        public const string Version = "2027.0.0.5402";

        //Information relative to linking product
        public const string Company = "Example Software Ltd.";
        public const string Copyright = "© 2026 Example Software Ltd. All rights reserved.";
        public const string Trademark = "Example Software Ltd.";
    }
}
