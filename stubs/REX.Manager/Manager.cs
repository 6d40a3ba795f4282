// Stand-in for the REX extensions manager (REX.Manager): the installed extensions are the folders
// under the engine's Modules folder, and running one prints what it would do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.REX.Framework;

namespace REX.Manager
{
    public class Manager
    {
        private class Module : IREXExtensionModule
        {
            public string Name { get; set; } = "";
        }

        internal static List<string> Installed(REXContext Context)
        {
            string Modules = new REXEnvironment(Context.Product.VersionName).GetModulePath(REXEnvironment.PathType.Directory, "");
            if (!Directory.Exists(Modules)) return new List<string>();
            return Directory.GetDirectories(Modules).Select(Path.GetFileName).OrderBy(Name => Name).ToList();
        }

        public List<IREXExtensionModule> Extensions(REXContext Context)
        {
            return Installed(Context).Select(Name => (IREXExtensionModule)new Module { Name = Name }).ToList();
        }

        public REXResultType Run(REXContext Context)
        {
            Context.Product.Data.TryGetValue("ProductVersion", out string Version);
            Context.Control.References.TryGetValue("REX_Parent", out object Parent);
            Console.WriteLine("REX manager: {0} {1} (version {2}), units {3}, culture {4}, parent {5}", Context.Product.Type, Version,
                Context.Product.VersionName, Context.Control.UnitsSystem, Context.Control.CultureInfoName, Parent);
            Console.WriteLine("Extensions: " + string.Join(", ", Installed(Context)));
            return REXResultType.ResultSuccess;
        }

        /// <summary>Runs each module ("": every installed one); fails when none is to run or one is not installed.</summary>
        internal static REXResultType Run(REXContext Context, List<string>? Modules, string Action)
        {
            List<string> Installed = Manager.Installed(Context);
            List<string> ToRun = Modules == null ? new List<string>() : Modules.Contains("") ? Installed : Modules;
            string? Missing = ToRun.FirstOrDefault(Name => !Installed.Contains(Name));
            if (ToRun.Count == 0 || Missing != null)
            {
                Console.WriteLine(Action + ": " + (Missing == null ? "no extension to run" : Missing + " is not installed"));
                return REXResultType.ResultFailure;
            }
            foreach (string Name in ToRun) Console.WriteLine(Action + " " + Name);
            return REXResultType.ResultSuccess;
        }
    }

    public class Modifier
    {
        public List<string>? Modules;

        public REXResultType Run(REXContext Context) { return Manager.Run(Context, Modules, "Modifying"); }
    }

    public class Remover
    {
        public List<string>? Modules;

        public REXResultType Run(REXContext Context) { return Manager.Run(Context, Modules, "Removing"); }
    }
}
