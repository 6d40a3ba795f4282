using System;
using System.Reflection;
using Autodesk.REX.Framework;

namespace REX.Common
{
    public static class REXSharedAssemblies
    {
        static bool Initialized = false;

        /// <summary>Once a process: the REX engine resolves the assemblies that the loader can't find.</summary>
        public static void Initialize()
        {
            if (Initialized) return;
            Initialized = true;
            AppDomain.CurrentDomain.AssemblyResolve += (Sender, Args) => REXAssemblies.Resolve(Sender, Args, REXVersionControl.ENG_DedicatedVersionName, Assembly.GetExecutingAssembly());
        }
    }
}
