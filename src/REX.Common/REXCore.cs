/*
 * Lists the contexts in which an extension's name can be asked for, with fixed numeric values.
 */
namespace REX.Common
{
    using REXSystem = REXVersionControl;

    public enum REXExtensionNameContext
    {
        Name = 0,
        DataSerialization = 1,
        Icon = 2,
        Level = 3,
        About = 4,
        Help = 5,
        FileName = 6,
        Description = 7,
        UniqueId = 8
    }
}
