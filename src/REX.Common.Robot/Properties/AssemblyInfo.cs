using System.Reflection;
using REX.Common;

[assembly: AssemblyVersion(REXFileProperties.Version)]
[assembly: AssemblyFileVersion(REXFileProperties.Version)]
[assembly: AssemblyCompany(REXFileProperties.Company)]
[assembly: AssemblyCopyright(REXFileProperties.Copyright)]
[assembly: AssemblyTrademark(REXFileProperties.Trademark)]
